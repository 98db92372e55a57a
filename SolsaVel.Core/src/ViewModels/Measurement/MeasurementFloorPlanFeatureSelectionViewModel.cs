/*
 * Lets the user pick a floor plan feature in two steps. Choosing a category, identified by its
 * model type (wall, door, window or stair opening), fills Options with that category's variants.
 * Choosing a variant closes the screen and returns that variant as the result.
 */
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.Services;
using SolsaVel.Core.ViewModels.Dialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using SytaRia.Model.Outputs.Walls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DoorsType = SytaRia.Model.Outputs.Walls.Door;
using StairsType = SytaRia.Model.Outputs.Walls.StairOpening;
using WindowsType = SytaRia.Model.Outputs.Walls.Window;
using WallsType = SytaRia.Model.Outputs.Walls.Wall;

namespace SolsaVel.Core.ViewModels.Measurement
{
    public class MeasurementFloorPlanFeatureSelectionViewModel : BaseViewModelReturn<FloorPlanFeatureType>
    {
        /// <summary>
        /// FeatureType is null until a category is chosen, and Options starts as an empty list to
        /// match.
        /// </summary>
        private Type _featureType = null;
        public Type FeatureType 
        { 
            get => _featureType;
            private set => SetProperty(ref _featureType, value);
        }

        private List<FloorPlanFeatureType> _options = new List<FloorPlanFeatureType>();
        public List<FloorPlanFeatureType> Options
        {
            get => _options;
            private set => SetProperty(ref _options, value);
        }

        private IMvxAsyncCommand<FloorPlanFeatureType> _onSelectedCommand;
        public IMvxAsyncCommand<FloorPlanFeatureType> OnSelectedCommand => _onSelectedCommand ?? (_onSelectedCommand = new MvxAsyncCommand<FloorPlanFeatureType>(SelectType));
        
        private IMvxAsyncCommand<Type> _onCategoryCommand;
        public IMvxAsyncCommand<Type> OnCategoryCommand => _onCategoryCommand ?? (_onCategoryCommand = new MvxAsyncCommand<Type>(SelectCategory));
        
        public MeasurementFloorPlanFeatureSelectionViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }

        /// <summary>
        /// The tapped variant becomes this screen's return value and the screen closes.
        /// </summary>
        private Task SelectType(FloorPlanFeatureType type) => CloseWithResult(type);

        private Task SelectCategory(Type type)
        {
            // Re-selecting the current category does nothing, so Options keeps its list instance
            // and no change notification is raised.
            if (FeatureType == type) return Task.CompletedTask;
            FeatureType = type;
            // Each category maps to a fixed list: the door type yields six variants, while walls,
            // windows and stairs yield one each. Any other type gives an empty list. A new list is
            // built each time, so the setter raises a change notification.
            Options = FeatureType switch
            {
                var t when t == typeof(WallsType) => new List<FloorPlanFeatureType> { FloorPlanFeatureType.Wall_Default },
                var t when t == typeof(DoorsType) => new List<FloorPlanFeatureType>
                {
                    FloorPlanFeatureType.Door_Single,
                    FloorPlanFeatureType.Door_Double,
                    FloorPlanFeatureType.Door_TwoThird,
                    FloorPlanFeatureType.Door_French,
                    FloorPlanFeatureType.Door_Patio,
                    FloorPlanFeatureType.Door_Open
                },
                var t when t == typeof(WindowsType) => new List<FloorPlanFeatureType>
                {
                    FloorPlanFeatureType.Window_DoubleOpening
                },
                var t when t == typeof(StairsType) => new List<FloorPlanFeatureType> { FloorPlanFeatureType.Stairs_Default },
                _ => new List<FloorPlanFeatureType>()
            };
            return Task.CompletedTask;
        }
    }
}
