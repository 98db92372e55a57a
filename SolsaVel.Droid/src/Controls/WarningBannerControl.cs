/*
 * Shows one warning from a bound list as a banner. Setting the list, LastStepWarning or
 * ForceHidden re-runs SetWarningUI. That method decides visibility, text, background and text
 * colour, and reports the shown warning, or null, through WarningHighlightedCommand.
 * CurrentWarning is shared by all of these paths. SetToWarning changes it silently until the next
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using SolsaVel.Core.Converters;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.Utilities;
using BravaFen;
using MvvmCross.Platforms.Android.Binding.Views;
using Color = Android.Graphics.Color;

namespace SolsaVel.Droid.Controls
{
    [Register("SolsaVel.Droid.Controls.WarningBannerControl")]
    public class WarningBannerControl : MvxFrameControl
    {
        /// <summary>
        /// The warning actually displayed. It may come from the list, from LastStepWarning or from
        /// SetToWarning.
        /// </summary>
        private BravodexWarning CurrentWarning { get; set; }

        private List<BravodexWarning> _currentConsolidatedWarnings;

        public List<BravodexWarning> CurrentConsolidatedWarnings
        {
            get => _currentConsolidatedWarnings;
            set
            {
                // HideAllTips is read only here, so changing it later has no effect until the list
                // is assigned again.
                var filteredWarningList = BravodexWarningUtilities.FilterWarnings(value, HideAllTips);

                // The comparison needs the old list, which is why the field is overwritten only
                // afterwards. If the list is unchanged, a warning chosen through LastStepWarning
                // or SetToWarning survives the reassignment.
                if (SkiaLibUtils.WarningsDifferent(_currentConsolidatedWarnings, filteredWarningList))
                {
                    // Takes the first warning that is not ExcessPitchRoll and is either a non-Tip
                    // or a ChangePathType tip. If none qualifies, or the list is null,
                    // CurrentWarning becomes null and the banner hides.
                    CurrentWarning = filteredWarningList?.FirstOrDefault(x => x.WarningType != BravodexWarning.BravodexWarningType.ExcessPitchRoll && CheckIsNotTipOrIsChangePathType(x));
                }

                _currentConsolidatedWarnings = filteredWarningList;
                SetWarningUI();
            }
        }

        private BravodexWarning _lastStepWarning;
        public BravodexWarning LastStepWarning
        {
            get => _lastStepWarning;
            set
            {
                _lastStepWarning = value;
                // A null assignment is stored but neither clears CurrentWarning nor refreshes the
                // banner.
                if (_lastStepWarning != null)
                {
                    CurrentWarning = _lastStepWarning;
                    SetWarningUI();
                }
            }
        }

        private bool _forceHidden;
        public bool ForceHidden
        {
            get => _forceHidden;
            set
            {
                _forceHidden = value;
                SetWarningUI();
            }
        }

        /// <summary>
        /// The default of true applies only when no attributes are supplied. Initialise overwrites
        /// it with false whenever attrs exist but omit hideAllTips.
        /// </summary>
        public bool HideAllTips { get; set; } = true;

        public bool MeasurementInProgress { get; set; }

        public ICommand WarningSelectedCommand { get; set; }
        public ICommand WarningHighlightedCommand { get; set; }
        private BravodexWarningToShortMessageConverter _warningTextConverter = new BravodexWarningToShortMessageConverter();

        public WarningBannerControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialise(attrs);
        }

        private View _root;
        private TextView _bodyTextView;

        private void Initialise(IAttributeSet attrs)
        {
            // Passing this as the root attaches the inflated layout to the control. This must
            // happen before the text view lookup.
            _root = Inflate(Context, Resource.Layout.controls_warning_banner, this);

            _bodyTextView = _root.FindViewById<TextView>(Resource.Id.txtMessage);

            if (attrs != null)
            {
                TypedArray typedArray = Context.ObtainStyledAttributes(attrs, Resource.Styleable.WarningBannerControl);

                HideAllTips = typedArray.GetBoolean(Resource.Styleable.WarningBannerControl_hideAllTips, false);

                typedArray.Recycle();
            }
        }

        public bool HasWarningOfType(BravodexWarning.BravodexWarningType type)
        {
            // Checks the whole filtered list, not just the shown warning. It returns false
            // whenever the banner is not visible.
            return Visibility == ViewStates.Visible && (CurrentConsolidatedWarnings?.Any(x => x.WarningType == type) ?? false);
        }

        public void SetToWarning(BravodexWarning warning)
        {
            // No UI refresh here. The new warning appears on the next list, LastStepWarning or
            // ForceHidden assignment.
            CurrentWarning = warning;
        }

        void OnWarningClicked(object sender, EventArgs e)
        {
            if (!Enabled || CurrentWarning == null)
                return;

            WarningSelectedCommand?.Execute(CurrentWarning);
        }

        private void SetWarningUI()
        {
            // Every condition must hold. A missing list, the global ShowWarnings setting off,
            // ForceHidden, or a plain Tip current warning all collapse the banner to Gone.
            if (CurrentConsolidatedWarnings?.Count > 0 && MeasurementModeOptionSettings.ShowWarnings && CurrentWarning != null && !ForceHidden && CheckIsNotTipOrIsChangePathType(CurrentWarning))
            {
                Visibility = ViewStates.Visible;

                var background = CurrentWarning.Level == BravodexWarning.WarningLevel.Error ? Resource.Drawable.icn_banner_warning_red : Resource.Drawable.icn_banner_warning;
                // MeasurementInProgress is passed as the converter parameter. A non-string result
                // leaves the text null.
                _bodyTextView.Text = _warningTextConverter.Convert(CurrentWarning, typeof(BravodexWarning), MeasurementInProgress, System.Globalization.CultureInfo.CurrentCulture) as string;
                _bodyTextView.Background = ContextCompat.GetDrawable(Context, background);
                // Error level pairs the red drawable with white text. All other levels use the
                // default drawable with almost_black text.
                if (CurrentWarning?.Level == BravodexWarning.WarningLevel.Error)
                {
                    _bodyTextView.SetTextColor(Color.White);
                }
                else
                {
                    _bodyTextView.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.almost_black)));
                }

                // Fires on every refresh, even when the displayed warning is unchanged.
                WarningHighlightedCommand?.Execute(CurrentWarning);
            }
            else
            {
                Visibility = ViewStates.Gone;
                WarningHighlightedCommand?.Execute(null);
            }
        }

        /// <summary>
        /// Tips count as showable only when they are ChangePathType. Every other level passes.
        /// </summary>
        private bool CheckIsNotTipOrIsChangePathType(BravodexWarning warning)
            => warning.Level != BravodexWarning.WarningLevel.Tip
                || warning.WarningType == BravodexWarning.BravodexWarningType.ChangePathType;
    }
}
