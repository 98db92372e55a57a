/*
 * A six-option path-type menu built on FabControl. InitialiseFabOptions pairs each path type in
 * _fabModes with icon, label and tap-region views by index and fills them through the two
 * converters. Opening hides the option matching CurrentPathType, and releasing an option runs the
 * OnPathTypeSelected command with that option's type. The main button always shows the current
 * type's icon; its label is shown until the menu has been opened or Shrink has been called, after
 * which it appears only while open, and each change is animated as a bounds transition.
 */
using System.Windows.Input;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Transitions;
using Google.Android.Material.FloatingActionButton;
using Java.Lang;
using SolsaVel.Core.Converters;
using SolsaVel.Droid.Converters;
using BravaFen;
using Object = Java.Lang.Object;
using Exception = Java.Lang.Exception;

namespace SolsaVel.Droid.Controls
{
    /// <summary>
    /// Gives the control a fixed Java class name, so Android layouts can refer to it by that name.
    /// </summary>
    [global::Android.Runtime.Register("SolsaVel.Droid.Controls.PathFabControl")]
    public class PathFabControl : FabControl
    {
        public override int LayoutID => Resource.Layout.fab_layout;
        
        //==============================================================
        // Properties.
        //==============================================================
        
        BravodexPath.BravodexPathType _currentPathType;
        /// <summary>
        /// Each assignment refreshes the main button, including one that sets the same value again.
        /// </summary>
        public BravodexPath.BravodexPathType CurrentPathType
        {
            get => _currentPathType;
            set { _currentPathType = value; UpdateMainFab(); }
        }

        public ICommand OnPathTypeSelected { get; set; }
        
        //==============================================================
        // Fields.
        //==============================================================

        bool _hasOpened;

        /// <summary>
        /// The order here sets the index mapping onto fabIcon1..6, fabLabel1..6 and fabLayout1..6.
        /// </summary>
        BravodexPath.BravodexPathType[] _fabModes;

        /// <summary>
        /// Field initialisers run before the base constructor, so both converters already exist
        /// when the base constructor calls InitialiseFabOptions.
        /// </summary>
        readonly BravodexPathTypeToTextConverter _pathToTextConverter = new BravodexPathTypeToTextConverter();

        readonly BravodexPathTypeToDrawableConverter _pathToIconConverter = new BravodexPathTypeToDrawableConverter();
        
        //==============================================================
        // Constructor.
        //==============================================================
        
        public PathFabControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        //==============================================================
        // Methods.
        //==============================================================
        
        protected override void InitialiseFabOptions(IAttributeSet attrs)
        {
            // Lets OpenFab and CloseFab fade NavigationBar siblings along with the rest.
            FadeNavBar = true;

            _fabModes = new[] {
                BravodexPath.BravodexPathType.StraightOrOrthogonal,
                BravodexPath.BravodexPathType.Curve,
                BravodexPath.BravodexPathType.SpiralIn,
                BravodexPath.BravodexPathType.SpiralOut,
                BravodexPath.BravodexPathType.ParallelLeft,
                BravodexPath.BravodexPathType.ParallelRight,
            };

            // Sizing the arrays from _fabModes keeps the base class loops at the same six entries.
            _fabIcons = new View[_fabModes.Length];
            _fabLabels = new View[_fabModes.Length];
            _fabTapRegions = new View[_fabModes.Length];

            _fabIcons[0] = _root.FindViewById<View>(Resource.Id.fabIcon1);
            _fabIcons[1] = _root.FindViewById<View>(Resource.Id.fabIcon2);
            _fabIcons[2] = _root.FindViewById<View>(Resource.Id.fabIcon3);
            _fabIcons[3] = _root.FindViewById<View>(Resource.Id.fabIcon4);
            _fabIcons[4] = _root.FindViewById<View>(Resource.Id.fabIcon5);
            _fabIcons[5] = _root.FindViewById<View>(Resource.Id.fabIcon6);

            _fabLabels[0] = _root.FindViewById<View>(Resource.Id.fabLabel1);
            _fabLabels[1] = _root.FindViewById<View>(Resource.Id.fabLabel2);
            _fabLabels[2] = _root.FindViewById<View>(Resource.Id.fabLabel3);
            _fabLabels[3] = _root.FindViewById<View>(Resource.Id.fabLabel4);
            _fabLabels[4] = _root.FindViewById<View>(Resource.Id.fabLabel5);
            _fabLabels[5] = _root.FindViewById<View>(Resource.Id.fabLabel6);

            _fabTapRegions[0] = _root.FindViewById<View>(Resource.Id.fabLayout1);
            _fabTapRegions[1] = _root.FindViewById<View>(Resource.Id.fabLayout2);
            _fabTapRegions[2] = _root.FindViewById<View>(Resource.Id.fabLayout3);
            _fabTapRegions[3] = _root.FindViewById<View>(Resource.Id.fabLayout4);
            _fabTapRegions[4] = _root.FindViewById<View>(Resource.Id.fabLayout5);
            _fabTapRegions[5] = _root.FindViewById<View>(Resource.Id.fabLayout6);

            // An icon or label is only filled when its view has the expected type; any other view
            // is left unchanged.
            for (int i = 0; i < _fabModes.Length; i++) {
                if (_fabIcons[i] is FloatingActionButton icon) {
                    icon.SetImageDrawable(_pathToIconConverter.Convert(_fabModes[i]));
                }
                if (_fabLabels[i] is TextView label) {
                    label.Text = _pathToTextConverter.Convert(_fabModes[i]);
                }
            }
        }

        public void Shrink()
        {
            // Marks the button as opened, so while the menu is closed UpdateMainFab clears the
            // label and only the icon remains.
            _hasOpened = true;
            UpdateMainFab();
        }

        protected override void OnToggleFabOpen()
        {
            for (int i = 0; i < _fabModes.Length; i++) {
                // The current type's views are set Gone and the others Visible before OpenFab
                // runs, so CloseFab later skips the Gone ones.
                _fabIcons[i].Visibility = _fabModes[i] != CurrentPathType ? ViewStates.Visible : ViewStates.Gone;
                _fabLabels[i].Visibility = _fabModes[i] != CurrentPathType ? ViewStates.Visible : ViewStates.Gone;
                _fabTapRegions[i].Visibility = _fabModes[i] != CurrentPathType ? ViewStates.Visible : ViewStates.Gone;
            }

            // With _hasOpened set, the label shows while open and is cleared after the next close.
            _hasOpened = true;
            OpenFab();
            UpdateMainFab();
        }

        protected override void OnToggleFabClose()
        {
            CloseFab();
            // Open is already false after CloseFab, so this update clears the label.
            UpdateMainFab();
        }

        protected override bool ShouldRevealFabOption(int index)
        {
            // Hide currently active option.
            return _fabModes[index] != CurrentPathType;
        }

        protected override void OnFabOptionSelected(View fabTapRegion)
        {
            //Find view that was pressed.
            BravodexPath.BravodexPathType pathType = BravodexPath.BravodexPathType.ParallelRight;
            for (int i = 0; i < _fabTapRegions.Length; i++) {
                if (_fabTapRegions[i] == fabTapRegion) {
                    pathType = _fabModes[i];
                }
            }

            // A null command makes the comparison "null == true", which is false, so nothing runs;
            // the command also only runs when CanExecute returns true.
            if (OnPathTypeSelected?.CanExecute(pathType) == true) {
                OnPathTypeSelected?.Execute(pathType);
            }
        }

        void UpdateMainFab()
        {
            // Update text.
            _mainFabText.Text = (!Open && _hasOpened) ?
                string.Empty :
                _pathToTextConverter.Convert(CurrentPathType);
            // Worked cases: before any open the label shows the current type; while open it shows;
            // once closed after an open, the text is empty and the view becomes Gone.
            _mainFabText.Visibility = string.IsNullOrEmpty(_mainFabText.Text) ? ViewStates.Gone : ViewStates.Visible;

            // Update icon.
            _mainFabIcon.SetImageDrawable(_pathToIconConverter.Convert(CurrentPathType));

            // Update resize transition.
            Transition _fabMorph = new ChangeBounds();
            // A factor of 1 gives the standard deceleration curve.
            _fabMorph.SetInterpolator(new Android.Views.Animations.DecelerateInterpolator(1));
            _fabMorph.SetDuration(150);
            // Called after the text and icon changes but before the next layout pass, so the old
            // bounds are captured and the button morphs to its new size over 150 ms.
            TransitionManager.BeginDelayedTransition((_root as ViewGroup), _fabMorph);
        }
    }
}
