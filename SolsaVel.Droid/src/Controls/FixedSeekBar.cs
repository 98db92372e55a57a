// The seek bar of the settings sliders.
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace SolsaVel.Droid.Controls
{
    [Register("SolsaVel.Droid.Controls.FixedSeekBar")]
    public class FixedSeekBar : SeekBar
    {
        public FixedSeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
