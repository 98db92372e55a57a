/*
 * Bindable row model for a layers calculator list: each property raises change notification
 * through SetProperty, so a bound view updates whenever any value is set.
 */
using MvvmCross.ViewModels;

namespace SolsaVel.Core.Models.Layers
{
    public class LayersCalculatorItemModel : MvxNotifyPropertyChanged, IDraggableItem
    {
        private bool _isHeader;
        public bool IsHeader
        {
            get { return _isHeader; }
            set { SetProperty(ref _isHeader, value); }
        }

        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private double _itemArea;
        public double ItemArea
        {
            get => _itemArea;
            set => SetProperty(ref _itemArea, value);
        }

        private double _headerValue;
        public double HeaderValue
        {
            get => _headerValue;
            set => SetProperty(ref _headerValue, value);
        }

        private bool _hidden;

        public bool Hidden
        {
            get => _hidden;
            set => SetProperty(ref _hidden, value);
        }

        private bool _isPositiveLayer;
        public bool IsPositiveLayer
        {
            get => _isPositiveLayer;
            set => SetProperty(ref _isPositiveLayer, value);
        }

        /// <summary>
        /// Header rows report false, so only ordinary layer rows can be dragged; the value is
        /// recomputed from IsHeader on each read and raises no change notification of its own.
        /// </summary>
        public bool CanDrag => !IsHeader;
    }
}
