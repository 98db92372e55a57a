// The logo editor's screen: a Skia canvas hosting the core's image editor on the screen's image, with the view model's
// edit mode, crop modes and orientation; the editor's crop goes back to the view model as the image Apply saves.
using Android.Views;
using MvvmCross.Binding.BindingContext;
using SkiaSharp;
using SkiaSharp.Views.Android;
using SolsaVel.Core.Controls.ImageEditor;
using SolsaVel.Core.ViewModels.Imaging;
using SolsaVel.Droid.Presenter;

namespace SolsaVel.Droid.Views.Imaging
{
    [BravodexSlideUpFragmentPresentation]
    public class ImageEditFragment : BaseFragment<ImageEditViewModel>
    {
        private SKCanvasView _canvas;
        private SkiaImageEditor _editor;

        protected override int FragmentLayoutId => Resource.Layout.Fragment_Composed_Canvas;

        protected override void CreateView(View view)
        {
            base.CreateView(view);

            _canvas = new SKCanvasView(Context)
                { LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) };
            ((ViewGroup)view).AddView(_canvas);
            // The editor asks the canvas to redraw from its constructor on, so the canvas comes first.
            _editor = new SkiaImageEditor(_canvas.Invalidate);
            _canvas.PaintSurface += (s, e) => _editor.Render(e.Surface.Canvas, 0, SKPoint.Empty, 1);
            _editor.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(SkiaImageEditor.ImageResult)) ViewModel.ImageResult = _editor.ImageResult;
            };
        }

        protected override void BindView()
        {
            base.BindView();

            var set = this.CreateBindingSet<ImageEditFragment, ImageEditViewModel>();
            set.Bind(_editor).For(v => v.Image).To(vm => vm.ImageToEdit);
            set.Bind(_editor).For(v => v.CanEdit).To(vm => vm.IsEditing);
            set.Bind(_editor).For(v => v.IsCropWindowFixed).To(vm => vm.IsCropWindowFixed);
            set.Bind(_editor).For(v => v.IgnoreDragExtendedScalar).To(vm => vm.IgnoreDragExtendedScalar);
            set.Bind(_editor).For(v => v.Orientation).To(vm => vm.Orientation);
            set.Apply();
        }
    }
}
