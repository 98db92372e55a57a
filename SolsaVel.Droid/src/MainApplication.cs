// The Android application: Android creates it when the process starts, and its OnCreate creates Setup and initialises the app.
using System;
using Android.App;
using Android.Runtime;
using MvvmCross.Platforms.Android.Views;
using SolsaVel.Core;

namespace SolsaVel.Droid
{
    [Application]
    public class MainApplication : MvxAndroidApplication<Setup, App>
    {
        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
