/*
 * Describes a unit of length whose Multiplier scales meters into it, with a selection flag exposed
 * as display text for data binding. SetSelected stores the flag and raises PropertyChanged for
 * IsSelected, so bound views re-read the marker. ConvertToMeters reverses the multiplier.
 */
using System.ComponentModel;

namespace ZalleVik
{
    public partial class Unit : INotifyPropertyChanged
    {
        private bool _selected;

        public int LowerPrecisionId { get; set; } = -1;
        public int Id { get; set; }
        public bool IsImperial { get; set; }
        public bool IsMetric { get; set; }
        public bool ListForBothImperialAndMetric { get; set; }
        public bool IsHighPrecision { get; set; }
        /// <summary>
        /// Value in meters
        /// </summary>
        public double MinimumValue { get; set; }
        public string UserList { get; set; }
        public string Display { get; set; }
        /// <summary>
        /// Eg: meters is 1, miles is 0.0006213712f, inch is 39.3700787402f
        /// </summary>
        public float Multiplier { get; set; }
        public int Digits { get; set; }
        public float Rounding { get; set; }


        /// <summary>
        /// Yields the shared SelectedMarker when selected and an empty string otherwise.
        /// </summary>
        public string IsSelected
        {
            get
            {
                if (_selected)
                {
                    return SelectedMarker;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void SetSelected(bool selected)
        {
            bool isChanged = !(_selected == selected);
            _selected = selected;

            // Setting the same state again raises no event.
            if(isChanged)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public double ConvertToMeters(double value)
        {
            // Example: miles' multiplier 0.0006213712 turns 1 mile into about 1609.34 meters. A
            // zero Multiplier gives infinity or NaN instead of throwing.
            double result = value / this.Multiplier;

            return result;
        }
    }
}
