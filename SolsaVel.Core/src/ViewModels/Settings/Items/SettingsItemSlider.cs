/*
 * A segmented slider row: Segments holds the labels, SelectedPosition picks one, and
 * OnValueChanged runs when the selection changes.
 */
using MvvmCross.Commands;

namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public class SettingsItemSlider : BaseSettingsItem
    {
        private string _title;
        private string _hint;
        private int _selectedPosition = 0;
        private string[] _segments;

        public IMvxCommand OnValueChanged;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }
        public string Hint
        {
            get => _hint;
            set => SetProperty(ref _hint, value);
        }
        public int SelectedPosition
        {
            get => _selectedPosition;
            set
            {
                var isSuccess = SetProperty(ref _selectedPosition, value);
                // SetProperty returns false when the value is unchanged, so reassigning the
                // current position does not run the command.
                if(isSuccess) OnValueChanged?.Execute();
            }
        }

        public string[] Segments
        {
            get => _segments;
            set => SetProperty(ref _segments, value);
        }

        /// <summary>
        /// Rows are keyed by their hint text, not their title.
        /// </summary>
        public override string Key => Hint;

        public SettingsItemSlider(SettingsPosition position, string title, string hint, string[] segments, IMvxCommand onValueChanged, int selected = 0, bool isEnabled = true) : base(position, isEnabled)
        {
            Title = title;
            Hint = hint;
            Segments = segments;
            SelectedPosition = selected;
            // This is assigned after SelectedPosition, so setting the initial selection in the
            // constructor never runs the command.
            OnValueChanged = onValueChanged;
        }
    }
}
