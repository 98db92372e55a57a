/*
 * Binds a settings slider row: a FixedSeekBar with one step per segment label, and a row of labels
 * laid out beneath it in a ConstraintLayout using generated guidelines. Setting SegmentLabels,
 * Enabled or SelectedIndex updates the views at once, so Bind only assigns the item's values to
 * these properties. A change made by dragging the seekbar or tapping a label is written back to
 * the bound SettingsItemSlider's SelectedPosition, and then the item's OnValueChanged command
 * runs. Guidelines and labels are rebuilt from scratch on every bind of a recycled holder.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using SolsaVel.Core.ViewModels.Settings.Items;
using Android.Graphics;
using Android.Graphics.Drawables;
using SolsaVel.Droid.Converters;
using System.Globalization;
using SolsaVel.Droid.Utilities;
using System.Collections.Generic;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Widget;
using System.Windows.Input;
using SeekBar = Android.Widget.SeekBar;
using SolsaVel.Droid.Controls;

namespace SolsaVel.Droid.Views.Home
{
    public class SettingsItemSliderViewHolder : SettingsItemViewHolder
    {
        #region - UI -

        TextView _subtitleTextView;
        FixedSeekBar _seekbar;

        ConstraintLayout _sliderRoot;

        #endregion

        #region - Properties -

        private string[] _segmentLabels;

        /// <summary>
        /// Holds the bound item's OnValueChanged command and is replaced on each bind. It is
        /// executed with a default (null) parameter after the new position has been stored on the
        /// item.
        /// </summary>
        private ICommand OnSetProgress { get; set; }

        /// <summary>
        /// Assigning this resets the seekbar range and rebuilds every guideline and label. Because
        /// of that, it has to be set before Enabled and SelectedIndex.
        /// </summary>
        public string[] SegmentLabels
        {
            get => _segmentLabels;
            set
            {
                _segmentLabels = value;
                UpdateSegmentLabels();
            }
        }

        private bool _enabled;

        public bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                UpdatedEnabledUI();
            }
        }

        /// <summary>
        /// Stays -1 until the first bind assigns the item's SelectedPosition.
        /// </summary>
        private int _selectedIndex = -1;

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                _selectedIndex = value;
                UpdateSelectedUI();
            }
        }

        #endregion

        #region - Fields -

        /// <summary>
        /// Views this holder added to _sliderRoot, kept in left-to-right order (start, flex, end)
        /// so that label i can be constrained to guideline i. It is emptied and refilled on each
        /// rebuild.
        /// </summary>
        List<Guideline> _guideLines = new List<Guideline>();

        /// <summary>
        /// Labels created for the current segments. Their list index is the seekbar progress each
        /// one selects.
        /// </summary>
        List<TextView> _labels = new List<TextView>();

        SettingsEnabledToColorConverter _labelTextColorConverter = new SettingsEnabledToColorConverter();

        #endregion

        public SettingsItemSliderViewHolder(View itemView) : base(itemView)
        {
            _subtitleTextView = itemView.FindViewById<TextView>(Resource.Id.subTitleTextView);
            _seekbar = itemView.FindViewById<FixedSeekBar>(Resource.Id.seekbar);

            _sliderRoot = itemView.FindViewById<ConstraintLayout>(Resource.Id.sliderRoot);
        }

        public void Bind(SettingsItemSlider item)
        {
            base.Bind(item);

            if (item != null)
            {
                Color textColor = new Color(ContextCompat.GetColor(ItemView.Context, Resource.Color.text));
                _subtitleTextView.Text = item.Hint;
                _subtitleTextView.Visibility = string.IsNullOrEmpty(item.Hint) ? ViewStates.Gone : ViewStates.Visible;
                _subtitleTextView.SetTextColor(item.Enabled ? textColor : Color.Gray);

                // A recycled holder is still subscribed from its last bind. The handler comes off
                // before the seekbar Max and Progress are set below, so those sets neither run the
                // old item's command nor write back into the new item, and goes on again after.
                _seekbar.ProgressChanged -= OnProgressChanged;

                // Order matters. The labels and the new Max come first. Enabled then colours the
                // labels that now exist, and SelectedIndex sets Progress only after the new range
                // is in place.
                SegmentLabels = item.Segments;
                Enabled = item.Enabled;
                SelectedIndex = item.SelectedPosition;
                OnSetProgress = item.OnValueChanged;

                _seekbar.ProgressChanged += OnProgressChanged;
            }
        }

        # region - Event Handlers -

        /// <summary>
        /// Progress is treated as the segment index. The value goes back to SelectedIndex, then to
        /// the item. If DataContext is not a SettingsItemSlider, the write-back is skipped but the
        /// command still runs.
        /// </summary>
        private void OnProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            SelectedIndex = e.Progress;

            if (DataContext is SettingsItemSlider slider)
            {
                slider.SelectedPosition = SelectedIndex;
            }

            OnSetProgress?.Execute(default);
        }

        # endregion


        # region - UI Updates -

        private void UpdateSelectedUI()
        {
            _seekbar.Progress = SelectedIndex;
        }

        private void UpdateSegmentLabels()
        {
            _seekbar.Min = 0;
            // One step per label. For example, 4 labels give progress 0 to 3, while null labels
            // give a range of 0 to 1.
            _seekbar.Max = _segmentLabels != null ? _segmentLabels.Length - 1 : 1;

            // remove existing guidelines
            foreach (Guideline g in _guideLines)
            {
                _sliderRoot.RemoveView(g);
            }

            _guideLines.Clear();

            // add 2 fixed guidelines
            Guideline startGuideline = new Guideline(_sliderRoot.Context);
            ConstraintLayout.LayoutParams sparams = new ConstraintLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            sparams.GuidePercent = 0.0f;
            sparams.Orientation = ConstraintLayout.LayoutParams.Vertical;
            startGuideline.LayoutParameters = sparams;
            startGuideline.Id = View.GenerateViewId();

            _sliderRoot.AddView(startGuideline);
            _guideLines.Add(startGuideline);

            Guideline endGuideline = new Guideline(_sliderRoot.Context);
            ConstraintLayout.LayoutParams eparams = new ConstraintLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            eparams.GuidePercent = 1.0f;
            eparams.Orientation = ConstraintLayout.LayoutParams.Vertical;
            endGuideline.LayoutParameters = eparams;
            endGuideline.Id = View.GenerateViewId();

            _sliderRoot.AddView(endGuideline);

            // add flex guideline
            int flexGuides = _segmentLabels != null ? Math.Max(0, _segmentLabels.Length - 2) : 0;
            if (flexGuides > 0)
            {
                var segmentWidth = 1f / (flexGuides + 1);
                float percent = segmentWidth; // skip one ( 0 is already covered )
                for (int i = 0; i < flexGuides; i++)
                {
                    Guideline flexGuideline = new Guideline(_sliderRoot.Context);
                    ConstraintLayout.LayoutParams fparams = new ConstraintLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                    fparams.GuidePercent = percent;
                    fparams.Orientation = ConstraintLayout.LayoutParams.Vertical;
                    flexGuideline.LayoutParameters = fparams;
                    flexGuideline.Id = View.GenerateViewId();

                    _sliderRoot.AddView(flexGuideline);
                    _guideLines.Add(flexGuideline);

                    percent += segmentWidth;
                }
            }

            // The end guideline is added to the view earlier but appended to the list only here.
            // This keeps list order equal to position, e.g. [0, 1/3, 2/3, 1] for 4 labels.
            _guideLines.Add(endGuideline);

            // remove any labels
            foreach (TextView t in _labels)
            {
                _sliderRoot.RemoveView(t);
                // Labels are disposed and recreated on every rebuild, so their Click handlers do
                // not pile up across binds.
                t.Dispose();
            }

            _labels.Clear();

            int labelsLength = _segmentLabels != null ? _segmentLabels.Length : 0;

            for (int i = 0; i < labelsLength; i++)
            {
                TextView textView = new TextView(_sliderRoot.Context);
                textView.Text = _segmentLabels[i];

                ConstraintLayout.LayoutParams tParams = new ConstraintLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                tParams.TopMargin = Dimensions.DPtoPXRounded(8f);
                tParams.TopToBottom = Resource.Id.seekbar;

                // Every label except the last aligns its left edge to its guideline, and every
                // label except the first aligns its right edge to it. As a result, the first label
                // sits flush with the start, the last sits flush with the end, and middle labels
                // centre on their guideline (label 1 of 4 is centred at 1/3).
                if (i < _segmentLabels.Length - 1)
                    tParams.LeftToLeft = _guideLines[i].Id;

                if (i > 0)
                    tParams.RightToRight = _guideLines[i].Id;

                textView.LayoutParameters = tParams;

                TextViewCompat.SetTextAppearance(textView, Resource.Style.Subtitle);

                // Starts at 14 sp on a single line. Auto-size can then shrink uniformly in 1 sp
                // steps down to 12 sp so a long label still fits.
                textView.SetTextSize(Android.Util.ComplexUnitType.Sp, 14f);
                textView.SetMaxLines(1);
                textView.SetAutoSizeTextTypeUniformWithConfiguration(12, 14, 1, (int)Android.Util.ComplexUnitType.Sp);

                // Set our click function
                textView.Click += OnLabelClicked;

                _sliderRoot.AddView(textView);
                _labels.Add(textView);
            }
        }

        /// <summary>
        /// The index is found by matching the sender against _labels. Clicks are ignored while the
        /// row is disabled, matching the disabled seekbar.
        /// </summary>
        private void OnLabelClicked(object sender, EventArgs e)
        {
            if (Enabled)
            {
                for (int i = 0; i < _labels.Count; i++)
                {
                    if (sender == _labels[i])
                    {
                        // Setting SelectedIndex also moves the seekbar to the tapped label's
                        // position.
                        SelectedIndex = i;

                        if (DataContext is SettingsItemSlider slider)
                        {
                            slider.SelectedPosition = SelectedIndex;
                        }

                        OnSetProgress?.Execute(default);
                    }
                }
            }
        }

        private void UpdatedEnabledUI()
        {
            _seekbar.Enabled = Enabled;

            for (int i = 0; i < _labels.Count; i++)
            {
                // The label colour comes from the shared converter given the enabled flag. Only
                // labels that exist at this moment are coloured, which is why Enabled is assigned
                // after SegmentLabels in Bind.
                _labels[i].SetTextColor((Android.Graphics.Color)_labelTextColorConverter.Convert(Enabled, typeof(Android.Graphics.Color), null, CultureInfo.CurrentCulture));
            }
        }

        #endregion
    }
}
