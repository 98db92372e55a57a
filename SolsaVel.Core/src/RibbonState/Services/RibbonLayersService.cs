/*
 * Opens the measurement layers screen for a result and tells it about the background when the
 * renderer can draw one.
 */
using System.Threading.Tasks;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.ViewModels.Measurement.Layers;
using MvvmCross.Navigation;

namespace SolsaVel.Core.RibbonState.Services
{
    public class RibbonLayersService : IRibbonLayersService
    {
        private readonly IMvxNavigationService _navigationService;

        public RibbonLayersService(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public Task OnShowLayers(MeasurementResult currentResult, ISkiaRenderer renderer)
        {
            // A null result means no navigation; an already completed task is returned.
            if (currentResult == null) return Task.CompletedTask;

            var viewModelParameter = new MeasurementLayersViewModelParameter
            {
                MeasurementResult = currentResult
            };

            // Other renderer types leave HasBackground and BackgroundVisible at their default
            // values.
            if (renderer is ISkiaBackgroundRenderer backgroundRenderer)
            {
                // HasBackground is true only when a background image is loaded. BackgroundVisible
                // is false when there is no background.
                viewModelParameter.HasBackground = backgroundRenderer.Background?.Image != null;
                viewModelParameter.BackgroundVisible = backgroundRenderer.Background?.Visible ?? false;
            }

            return _navigationService.Navigate<MeasurementLayersViewModel, MeasurementLayersViewModelParameter>(viewModelParameter);
        }
    }
}
