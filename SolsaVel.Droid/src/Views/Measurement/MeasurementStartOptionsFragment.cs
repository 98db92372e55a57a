/*
 * Shows a slide-up list of measurement types and reports the chosen one to the view model.
 * CreateView looks up the option views once and sets their state: set-out is always shown, and is
 * dimmed with a pro marker unless the view model enables it, while floor plan shows only when a
 * feature toggle and a developer setting are both on. Click handlers are attached in OnResume and
 * removed in OnPause, and one shared handler maps each clicked view to a MeasurementType. The nav
 * bar's left button shows a help icon bound to the view model's help command.
 */
using System;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Settings;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Droid.Presenter;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;

namespace SolsaVel.Droid.Views.Measurement
{
	[BravodexSlideUpFragmentPresentation]
	public class MeasurementStartOptionsFragment : BaseFragment<MeasurementStartOptionsViewModel>
	{
		private View? _closedShapeButton;
		private View? _openShapeButton;
		private View? _setOutButton;
		private View? _distanceButton;
		private View? _angleButton;
		private View? _floorplanButton;
		private Space? _setOutButtonSpacer;
		private Space? _floorPlanButtonSpacer;
		private TextView? _m2ProMarker;

		protected override int FragmentLayoutId => Resource.Layout.fragment_measurment_start_options;

		protected override void CreateView(View view)
		{
			base.CreateView(view);
			_closedShapeButton = view.FindViewById<View>(Resource.Id.button_closed);
			_openShapeButton = view.FindViewById<View>(Resource.Id.button_open);
			_setOutButton = view.FindViewById<View>(Resource.Id.button_setOut);
			_distanceButton = view.FindViewById<View>(Resource.Id.button_distance);
			_angleButton = view.FindViewById<View>(Resource.Id.button_angle);
			_floorplanButton = view.FindViewById<View>(Resource.Id.button_floorplan);
			_m2ProMarker = view.FindViewById<TextView>(Resource.Id.text_pro);
			_setOutButtonSpacer = view.FindViewById<Space>(Resource.Id.spacer_setOut);
			_floorPlanButtonSpacer = view.FindViewById<Space>(Resource.Id.spacer_floorplan);

			// Set-out and its spacer are made visible whatever the view model says; its
			// availability is shown only through opacity and the pro marker.
			_setOutButtonSpacer.Visibility = ViewStates.Visible;
			_setOutButton.Visibility = ViewStates.Visible;
			_floorPlanButtonSpacer.Visibility = (FeatureToggle.FloorPlanPrototypeSupported && DeveloperSettings.FloorplanOptionEnabled) ? ViewStates.Visible : ViewStates.Gone;
			_floorplanButton.Visibility = (FeatureToggle.FloorPlanPrototypeSupported && DeveloperSettings.FloorplanOptionEnabled) ? ViewStates.Visible : ViewStates.Gone;
			// Comparing with true treats a null view model as disabled, so with no view model the
			// button is at 0.5 opacity and the marker is visible.
			_setOutButton.Alpha = ViewModel?.EnableSetOut == true ? 1 : 0.5f;
			_m2ProMarker.Visibility = ViewModel?.EnableSetOut != true ? ViewStates.Visible : ViewStates.Gone;
		}

		private void OnOptionClick(object? sender, EventArgs e)
		{
			// Matches by reference against the views found in CreateView; a sender that matches
			// none of them does nothing.
			if (sender == _closedShapeButton)
			{
				ViewModel?.ReturnMeasurementType(MeasurementType.ClosedShape);
			}
			else if (sender == _openShapeButton)
			{
				ViewModel?.ReturnMeasurementType(MeasurementType.OpenShape);
			}
			else if (sender == _setOutButton)
			{
				ViewModel?.ReturnMeasurementType(MeasurementType.Target);
			}
			else if (sender == _distanceButton)
			{
				ViewModel?.ReturnMeasurementType(MeasurementType.PointToPoint);
			}
			else if (sender == _angleButton)
			{
				ViewModel?.ReturnMeasurementType(MeasurementType.Angle);
			}
			else if (sender == _floorplanButton)
			{
				ViewModel?.ReturnMeasurementType(MeasurementType.FloorPlan);
			}
		}

		public override void OnResume()
		{
			base.OnResume();
			// Needs CreateView to have filled these fields first. Pairing with the removal in
			// OnPause keeps one subscription per button across pause and resume cycles, so a click
			// is not reported twice.
			_closedShapeButton.Click += OnOptionClick;
			_openShapeButton.Click += OnOptionClick;
			_setOutButton.Click += OnOptionClick;
			_distanceButton.Click += OnOptionClick;
			_angleButton.Click += OnOptionClick;
			_floorplanButton.Click += OnOptionClick;
		}

		public override void OnPause()
		{
			base.OnPause();
			_closedShapeButton.Click -= OnOptionClick;
			_openShapeButton.Click -= OnOptionClick;
			_setOutButton.Click -= OnOptionClick;
			_distanceButton.Click -= OnOptionClick;
			_angleButton.Click -= OnOptionClick;
			_floorplanButton.Click -= OnOptionClick;
		}

		protected override void BindView()
		{
			base.BindView();
			var set = CreateBindingSet<MeasurementStartOptionsFragment, MeasurementStartOptionsViewModel>();

			// Clicks on the custom left nav button run the view model's help command.
			set.Bind(NavBar.CustomLeftBarButton)
				.For(v => v.BindClick())
				.To(vm => vm.OnHelpCommand);

			set.Apply();
		}

		protected override Drawable? CreateCustomLeftBarButton()
		{
			// The null-forgiving operator assumes the fragment is attached to a context when the
			// nav bar asks for this icon.
			return ContextCompat.GetDrawable(this.Context!, Resource.Drawable.ic_help);
		}
	}
}
