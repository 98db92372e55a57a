/*
 * A WebView subclass whose constructors all chain into the three-argument one. That constructor
 * hands the base class a context chosen by the extension method below, then makes the view
 * focusable.
 */
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Webkit;
using AndroidX.AppCompat.View;

namespace SolsaVel.Droid.Controls
{
    [Register("SolsaVel.Droid.Controls.LollipopFixWebView")]
    public class LollipopFixWebView : WebView
    {
        /// <summary>
        /// Chains with null attributes, which the next constructor forwards with a default style
        /// attribute of 0.
        /// </summary>
        public LollipopFixWebView(Context context) : this(context, null)
        {
        }

        public LollipopFixWebView(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        public LollipopFixWebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context.GetLollipopFixWebViewContext(), attrs, defStyleAttr)
        {
            // Setting both flags lets the view take focus from a touch as well as from focus
            // navigation.
            Focusable = true;
            FocusableInTouchMode = true;
        }
    }

    public static class LollipopContextExtensions
    {
        /// <summary>
        /// Fixes Context error thrown by WebView on Lollipop (21 and 22) and ignored in later versions
        /// </summary>
        public static Context GetLollipopFixWebViewContext(this Context context)
        {
            // Both Lollipop releases are matched by exact equality, so every other SDK level falls
            // through to the original context.
            if (Android.OS.Build.VERSION.SdkInt == Android.OS.BuildVersionCodes.Lollipop ||
                Android.OS.Build.VERSION.SdkInt == Android.OS.BuildVersionCodes.LollipopMr1)
            {
                return context.ApplicationContext;
            }

            return context;
        }
    }
}
