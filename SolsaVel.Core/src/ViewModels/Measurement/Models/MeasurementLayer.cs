/*
 * Wraps a MeasurementResultLayer for binding. The visibility, name and colour setters write
 * through to the wrapped Data object when one is present and then raise change notifications. The
 * selection, index, result, base and background flags live only on the wrapper. The constructor
 * copies the initial values from Data so the wrapper and model start in step.
 */
using SolsaVel.Core.GarneRio.Models;
using MvvmCross.ViewModels;

namespace SolsaVel.Core.ViewModels.Measurement.Models
{
    public class MeasurementLayer : MvxNotifyPropertyChanged
    {
        private bool _isBase = false;
        public bool IsBase
        {
            get => _isBase;
            set => SetProperty(ref _isBase, value);
        }

        private bool _isVisible = true;
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                // Data is updated before SetProperty, so change handlers already see the new value
                // on the model; with no Data, only the wrapper changes.
                if(Data != null)
                    Data.Visible = value;

                SetProperty(ref _isVisible, value);
            }
        }

        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                if(Data != null)
                    Data.Name = value;

                SetProperty(ref _name, value);
            }
        }

        private string _result;
        public string Result
        {
            get => _result;
            set => SetProperty(ref _result, value);
        }

        private int _index;
        public int Index
        {
            get => _index;
            set => SetProperty(ref _index, value);
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        private bool _isBackground = false;
        public bool IsBackground
        {
            get => _isBackground;
            set => SetProperty(ref _isBackground, value);
        }

        private string _layerColour;
        public string LayerColour
        {
            get => _layerColour;
            set
            {
                if (Data != null)
                    Data.LayerColour = value;

                SetProperty(ref _layerColour, value);
            }
        }

        public MeasurementResultLayer Data { get; set; }

        public MeasurementLayer(MeasurementResultLayer layerData)
        {
            // Data must be assigned first, because the property setters below write back into it.
            Data = layerData;
            LayerColour = Data?.LayerColour;
            // A null layer makes IsVisible false, overriding the field default of true; with a
            // layer, each setter writes the value it just read back into Data.
            IsVisible = Data?.Visible ?? false;
            Name = Data?.Name;
        }
    }
}
