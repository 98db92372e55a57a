/*
 * Drives a device row's selection visuals. IsSelected routes every assignment through
 * SetSelectedUI. The first call snaps the icon alphas and the foreground border straight to their
 * final state. Later calls that actually change the value run a 250 ms cross-fade between the
 * plain icon and its overlay, plus a border colour animation. _currentBorderColor carries the
 * border's last settled colour from one animation to the next, so each fade starts where the
 * previous one ended.
 */
using System;
using Android.Animation;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Core.Content;
using SolsaVel.Droid.Utilities;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace SolsaVel.Droid.Controls.Adapters.ViewHolders
{
    public class BaseBravodexDeviceViewHolder : MvxRecyclerViewHolder
    {
        ImageView _iconView;
        ImageView _iconOverlayView;

        View _foreground;

        /// <summary>
        /// Selected borders use colorLightblue and unselected borders use colorOrange; both are
        /// resolved once in the constructor.
        /// </summary>
        Color _selectedColor;
        Color _unselectedColor;
        Color _currentBorderColor;
        /// <summary>
        /// Stays false until the first IsSelected assignment, which is normally the initial
        /// binding. That first state is applied without animation.
        /// </summary>
        protected bool _initialSelectedStateApplied = false;

        bool _isSelected;
        public bool IsSelected
        {

            get => _isSelected;

            set
            {
                SetSelectedUI(value);
            }
        }

        public BaseBravodexDeviceViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            _iconView = itemView.FindViewById<ImageView>(Resource.Id.icon);
            _iconOverlayView = itemView.FindViewById<ImageView>(Resource.Id.iconOverlay);
            _foreground = itemView.FindViewById(Resource.Id.foreground);

            _selectedColor = new Color(ContextCompat.GetColor(ItemView.Context, Resource.Color.colorLightblue));
            _unselectedColor = new Color(ContextCompat.GetColor(ItemView.Context, Resource.Color.colorOrange));
            // The border is assumed orange (unselected) until the first state is applied.
            _currentBorderColor = new Color(ContextCompat.GetColor(ItemView.Context, Resource.Color.colorOrange));
        }


        /// <summary>
        /// Applies a selection value either instantly (first call) or animated (later changes);
        /// repeated equal values after the first call do nothing.
        /// </summary>
        void SetSelectedUI(bool selected)
        {
            //Initial invocation of selected state so normal animation isn't played
            if (!_initialSelectedStateApplied)
            {
                _initialSelectedStateApplied = true;

                _isSelected = selected;

                // The two icons are mutually exclusive: selected shows only the overlay (alpha 1)
                // and hides the base icon (alpha 0).
                _iconView.Alpha = IsSelected ? 0 : 1f;
                _iconOverlayView.Alpha = IsSelected ? 1f : 0;

                _currentBorderColor = IsSelected ? _selectedColor : _unselectedColor;

                View[] views = new View[]{
                _foreground
            };

                foreach (View view in views)
                {
                    if (view != null)
                    {
                        GradientDrawable gd = (GradientDrawable)view.Background;
                        // The stroke is 3 dp, matching the width AnimateBorder is later called
                        // with, so animated and instant borders look the same.
                        gd.SetStroke(SolsaVel.Droid.Utilities.Dimensions.DPtoPXRounded(3), _currentBorderColor);
                    }
                }
            }
            else
            {
                // Skipping unchanged values keeps repeated binding updates with the same state
                // from replaying the fade and border animations.
                if (_isSelected != selected)
                {
                    _isSelected = selected;
                    AnimateBorder(IsSelected ? _selectedColor : _unselectedColor, 3);
                    AnimateTick();
                }
            }     // normal animation is only applied after initial fake animation            
        }

        /// <summary>
        /// Animates the fade in or fade out of the icon
        /// </summary>
        void AnimateTick()
        {
            // Both fades run over the same 250 ms with linear timing, so the two icons cross-fade
            // in step with the border.
            _iconView.Animate().Alpha(IsSelected ? 0f : 1f).SetDuration(250).SetInterpolator(new LinearInterpolator());
            _iconOverlayView.Animate().Alpha(IsSelected ? 1 : 0f).SetDuration(250).SetInterpolator(new LinearInterpolator());
        }

        /// <summary>
        /// Animates border with character transition from setting background drawable in code.
        /// Animating border index requires some esoteric tweaks of layer list drawables
        /// </summary>
        void AnimateBorder(Color col, float width)
        {
            View[] views = new View[] {
                _foreground
            };

            ValueAnimator animation = null;

            // ValueAnimator.OfArgb exists only from API 21. Older devices get the same colour
            // interpolation through OfObject with an ArgbEvaluator.
            if ((int)Build.VERSION.SdkInt < 21)
            {
                animation = ValueAnimator.OfObject(new ArgbEvaluator(), _currentBorderColor.ToArgb(), col.ToArgb());
            }
            else
            {
                animation = ValueAnimator.OfArgb(_currentBorderColor.ToArgb(), col.ToArgb());
            }

            animation.SetInterpolator(new LinearInterpolator());
            animation.SetDuration(250);
            animation.Update += (object sender, ValueAnimator.AnimatorUpdateEventArgs e) =>
            {
                foreach (View view in views)
                {
                    if (view != null)
                    {
                        // The stroke is rewritten on the existing background drawable on every
                        // frame.
                        GradientDrawable gd = (GradientDrawable)view.Background;

                        // AnimatedValue is the interpolated packed ARGB int, for example partway
                        // between light blue and orange, which is turned back into a Color.
                        var color = new Android.Graphics.Color((int)e.Animation.AnimatedValue);
                        gd.SetStroke(SolsaVel.Droid.Utilities.Dimensions.DPtoPXRounded(width), color);
                    }
                }
            };

            animation.AnimationEnd += (object sender, EventArgs e) =>
            {
                // The target colour is recorded only when the animation finishes; the next
                // AnimateBorder call starts from this value.
                _currentBorderColor = col;
            };

            animation.Start();
        }
    }
}
