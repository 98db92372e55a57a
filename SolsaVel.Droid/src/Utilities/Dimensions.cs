// Converts density-independent pixels to screen pixels at the display's density.
using System;
using Android.App;
using Android.Util;

namespace SolsaVel.Droid.Utilities
{
    public static class Dimensions
    {
        public static float DPtoPX(float dp) => TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, Application.Context.Resources.DisplayMetrics);

        public static int DPtoPXRounded(float dp) => (int)Math.Round(DPtoPX(dp));
    }
}
