// The recycler view of the settings-style lists.
using Android.Content;
using Android.Runtime;
using Android.Util;
using AndroidX.RecyclerView.Widget;

namespace SolsaVel.Droid.Controls
{
    [Register("SolsaVel.Droid.Controls.SmoothScrollerRecyclerView")]
    public class SmoothScrollerRecyclerView : RecyclerView
    {
        public SmoothScrollerRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
