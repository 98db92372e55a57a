// The bar at the top of a screen; a screen may put its own button at its left.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace SolsaVel.Droid.Controls
{
    [Register("SolsaVel.Droid.Controls.NavigationBar")]
    public class NavigationBar : FrameLayout
    {
        bool _inheritAppearance;

        public NavigationBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            CustomLeftBarButton = new ImageButton(context) { Visibility = ViewStates.Gone };
            AddView(CustomLeftBarButton);
        }

        public ImageButton CustomLeftBarButton { get; }

        /// <summary>
        /// When set, the bar draws no background of its own and shows the screen's.
        /// </summary>
        public bool InheritAppearance
        {
            get => _inheritAppearance;
            set
            {
                _inheritAppearance = value;
                if (value) SetBackgroundColor(Color.Transparent);
            }
        }

        public void SetCustomLeftBarButton(Drawable icon)
        {
            CustomLeftBarButton.SetImageDrawable(icon);
            CustomLeftBarButton.Visibility = icon == null ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
