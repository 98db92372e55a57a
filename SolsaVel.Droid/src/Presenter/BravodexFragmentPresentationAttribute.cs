// How SolsaVel.Droid's screens are presented: on the back stack unless they say otherwise, optionally modal (the host dims behind
// them) or clearing what was shown before; the kinds differ in their default animations.
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace SolsaVel.Droid.Presenter
{
    public class BravodexFragmentPresentationAttribute : MvxFragmentPresentationAttribute
    {
        public BravodexFragmentPresentationAttribute() => AddToBackStack = true;

        public bool IsModal { get; set; }

        public bool ClearBackStack { get; set; }
    }

    public class BravodexSlideUpFragmentPresentationAttribute : BravodexFragmentPresentationAttribute
    {
        public BravodexSlideUpFragmentPresentationAttribute()
        {
            EnterAnimation = Resource.Animation.slide_in_up;
            PopExitAnimation = Resource.Animation.slide_out_down;
        }
    }

    public class BravodexSlideLeftRightFragmentPresentationAttribute : BravodexFragmentPresentationAttribute
    {
        public BravodexSlideLeftRightFragmentPresentationAttribute()
        {
            EnterAnimation = Resource.Animation.slide_in_left;
            ExitAnimation = Resource.Animation.slide_out_left;
        }
    }

    public class BravodexModalBounceFragmentPresentationAttribute : BravodexFragmentPresentationAttribute
    {
        public BravodexModalBounceFragmentPresentationAttribute() => IsModal = true;
    }

    public class BravodexStaticFragmentPresentationAttribute : BravodexFragmentPresentationAttribute { }
}
