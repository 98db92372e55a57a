/*
 * Builds a view outline from its background bounds, shrunk evenly on each side by the reduce
 * sizes, shifted by the offsets, and rounded when CornerRadius is positive.
 */
using Android.Graphics;
using Java.Interop;

namespace SolsaVel.Droid.Controls
{
    public class ShadowOutlineProvider : Android.Views.ViewOutlineProvider
    {
        public float ReduceSizeX { get; set; }
        public float ReduceSizeY { get; set; }
        public float OffsetX { get; set; }
        public float OffsetY { get; set; }
        public float CornerRadius { get; set; }
        private Android.Graphics.Rect _rect = new Android.Graphics.Rect();
        public override void GetOutline(Android.Views.View? view, Android.Graphics.Outline? outline)
        {
            // With no view or background, _rect keeps its earlier contents.
            view?.Background?.CopyBounds(_rect);

            Scale(ref _rect);
            // Offsets are truncated to whole pixels.
            _rect.Offset((int)OffsetX, (int)OffsetY);

            if (CornerRadius > 0)
            {
                outline?.SetRoundRect(_rect, CornerRadius);
            }
            else
            {
                outline?.SetRect(_rect);
            }

        }

        public void Scale(ref Android.Graphics.Rect rect)
        {
            // Half of each reduction comes off each side, so ReduceSizeX 10 turns Left 0, Right
            // 100 into 5, 95.
            var deltaX = ReduceSizeX / 2f;
            var deltaY = ReduceSizeY / 2f;
            rect.Left = (int)(rect.Left + deltaX);
            rect.Right = (int)(rect.Right - deltaX);
            rect.Top = (int)(rect.Top + deltaY);
            rect.Bottom = (int)(rect.Bottom - deltaY);
        }
    }
}
