// Stand-in for MvvmCross's Android views, setup and presentation attributes (MvvmCross.Platforms.Android…, MvvmCross.DroidX…):
// activities and fragments own a binding context whose data context is their view model; the Android application
// creates its setup and initialises the app on OnCreate.
using System;
using Android.App;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Views.Fragments
{
    public class MvxFragment : Fragment, IMvxBindingContextOwner, IMvxLayoutInflaterHolder
    {
        public MvxFragment() => BindingContext = new MvxAndroidBindingContext(null, this);

        public IMvxBindingContext BindingContext { get; set; }
        public LayoutInflater LayoutInflater => LayoutInflater.From(Context ?? Application.Context);

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set => DataContext = value;
        }

        public MvxFluentBindingDescriptionSet<TTarget, TSource> CreateBindingSet<TTarget, TSource>() where TTarget : class, IMvxBindingContextOwner
            => new MvxFluentBindingDescriptionSet<TTarget, TSource>(this);
    }

    public class MvxFragment<TViewModel> : MvxFragment where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        public MvxFluentBindingDescriptionSet<MvxFragment<TViewModel>, TViewModel> CreateBindingSet()
            => new MvxFluentBindingDescriptionSet<MvxFragment<TViewModel>, TViewModel>(this);
    }
}

namespace MvvmCross.DroidX.AppCompat
{
    public class MvxAppCompatActivity : AppCompatActivity, IMvxBindingContextOwner, IMvxLayoutInflaterHolder
    {
        public MvxAppCompatActivity() => BindingContext = new MvxAndroidBindingContext(this, this);

        public IMvxBindingContext BindingContext { get; set; }
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set => DataContext = value;
        }
    }

    public class MvxAppCompatActivity<TViewModel> : MvxAppCompatActivity where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}

namespace MvvmCross.Platforms.Android.Core
{
    public abstract class MvxAndroidSetup<TApplication> : MvxSetup<TApplication> where TApplication : MvxApplication, new() { }
}

namespace MvvmCross.Platforms.Android.Views
{
    using MvvmCross.Platforms.Android.Core;

    public abstract class MvxAndroidApplication<TMvxAndroidSetup, TApplication> : Application
        where TMvxAndroidSetup : MvxAndroidSetup<TApplication>, new()
        where TApplication : MvxApplication, new()
    {
        protected MvxAndroidApplication() { }
        protected MvxAndroidApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public TMvxAndroidSetup Setup { get; private set; }

        public override void OnCreate()
        {
            base.OnCreate();
            Setup = new TMvxAndroidSetup();
            Setup.Initialize();
        }
    }
}

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MvxFragmentPresentationAttribute : MvxBasePresentationAttribute
    {
        public bool AddToBackStack { get; set; }
        public int EnterAnimation { get; set; } = int.MinValue;
        public int ExitAnimation { get; set; } = int.MinValue;
        public int PopEnterAnimation { get; set; } = int.MinValue;
        public int PopExitAnimation { get; set; } = int.MinValue;
    }
}

// The older home of the Android presentation attributes; SolsaVel.Droid still has a `using` of it.
namespace MvvmCross.Droid.Views.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MvxActivityPresentationAttribute : MvxBasePresentationAttribute { }
}
