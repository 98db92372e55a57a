// The panel under a drawing that names the selected element and lists its data, with arrows to step to the previous
// or next element; it refreshes whenever the screen asks the drawing to redraw.
using System;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using SolsaVel.Core.ViewModels;

namespace SolsaVel.Droid.Controls
{
    [Register("SolsaVel.Droid.Controls.SkiaSelectedElementControl")]
    public class SkiaSelectedElementControl : FrameLayout
    {
        readonly TextView _title;
        readonly TextView _data;
        ISkiaSelectableViewModel _viewModel;
        bool _redraw;

        public SkiaSelectedElementControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var root = Inflate(context, Resource.Layout.control_selected_element, this);
            _title = root.FindViewById<TextView>(Resource.Id.selected_title);
            _data = root.FindViewById<TextView>(Resource.Id.selected_data);
            root.FindViewById(Resource.Id.selected_previous).Click += (s, e) => OnLeftArrowCommand?.Execute(null);
            root.FindViewById(Resource.Id.selected_next).Click += (s, e) => OnRightArrowCommand?.Execute(null);
        }

        public ICommand OnLeftArrowCommand { get; set; }

        public ICommand OnRightArrowCommand { get; set; }

        public ISkiaSelectableViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                ShowSelection();
            }
        }

        public bool Redraw
        {
            get => _redraw;
            set
            {
                _redraw = value;
                ShowSelection();
            }
        }

        void ShowSelection()
        {
            var title = ViewModel?.GetSelectedTitle();
            _title.Text = title;
            _data.Text = string.Join(Environment.NewLine, (ViewModel?.GetSelectedData() ?? Array.Empty<string>()).Where(x => !string.IsNullOrEmpty(x)));
            Visibility = string.IsNullOrEmpty(title) ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
