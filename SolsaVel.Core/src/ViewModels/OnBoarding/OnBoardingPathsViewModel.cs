/*
 * Paths onboarding page built on the multi-text stepping of its base. On each press it retitles
 * the page and tells its Skia renderer which path type to highlight, then lets the base advance
 * the body text. It creates an OnBoardingPathsSkiaRenderer, subscribes to its refresh event in
 * SetupSkia, and unsubscribes and stops cycling in CleanupSkia; each refresh becomes a Redraw
 * notification. When launched from the help menu, the last button is relabelled and moving on pops
 * back to the measurement-mode page.
 */
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Services;
using SolsaVel.Core.SkiaLib.OnBoardingTutorials;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.ViewModels.Measurement;
using MvvmCross.Navigation;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using static BravaFen.BravodexPath;

using SkiaSharp;
using System;
using System.Threading.Tasks;

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    public class OnBoardingPathsViewModel : OnBoardingMultiTextViewModel
    {
        /// <summary>
        /// Null when Renderer is of another type or not yet created, hence the null checks at every
        /// use.
        /// </summary>
        private OnBoardingPathsSkiaRenderer PathsRenderer => Renderer as OnBoardingPathsSkiaRenderer;

        public OnBoardingPathsViewModel(ICalnoFen deviceController, IAppStartupService appStartupService, IMvxNavigationService navigationService) : base(deviceController, appStartupService, navigationService)
        {
        }

        protected override void SetupSkia()
        {
            base.SetupSkia();
            // Subscribed after base setup, which is where the renderer is expected to exist.
            if(PathsRenderer != null)
                PathsRenderer.OnRefreshRequired += OnSkiaExampleChanged;
        }

        protected override void CleanupSkia()
        {
            if (PathsRenderer != null)
            {
                // Stops cycling and detaches the handler so the renderer no longer triggers Redraw
                // once cleanup has run.
                PathsRenderer.StopCycling();
                PathsRenderer.OnRefreshRequired -= OnSkiaExampleChanged;
            }
            base.CleanupSkia();
        }

        protected override void Reset()
        {
            base.Reset();
            // Restores the first title after the base reset, because each OnFinish step replaces
            // Title.
            Title = Localisation.On_Boarding_Paths_Title;
        }

        protected override BaseOnBoardingSkiaRenderer GetRenderer(SkiaLib.Themeing.SkiaTheme theme) => new OnBoardingPathsSkiaRenderer(theme);

        protected override void Reset(int width, int height)
        {
            base.Reset(width, height);

            // Rotates the scene by -0.8 radians about the origin after the base has reset it to
            // the new size.
            SkiaScene.RotateByRadiansDelta(SKPoint.Empty, -0.8f);
        }

        protected override Task OnFinish()
        {
            // Runs before base.OnFinish increments _bodyIndex, so the case is the index of the
            // text being left. Pressing on text 0 shows Title_B and highlights StraightLine while
            // the base moves to text 1. The stage has six texts, so index 5 matches no case and
            // only finishes.
            switch (_bodyIndex)
            {
                case 0:
                    Title = Localisation.On_Boarding_Paths_Title_B;
                    PathsRenderer?.HighlightPath(BravodexPathType.StraightLine);
                    break;
                case 1:
                    Title = Localisation.On_Boarding_Paths_Title_C;
                    PathsRenderer?.HighlightPath(BravodexPathType.Dot2Dot);
                    break;
                case 2:
                    Title = Localisation.On_Boarding_Paths_Title_D;
                    PathsRenderer?.HighlightPath(BravodexPathType.Trace);
                    break;
                case 3:
                    Title = Localisation.On_Boarding_Paths_Title_F;
                    PathsRenderer?.HighlightPath(BravodexPathType.Arc);
                    break;
                case 4:
                    Title = Localisation.On_Boarding_Paths_Title_G;
                    PathsRenderer?.HighlightPath(BravodexPathType.Null);
                    break;
            }

            // With six texts, Length - 2 is 4, so the press that moves to the last text relabels
            // the button; this happens only for help-menu launches.
            if (Parameter?.LaunchedFromHelpMenu == true && _bodyIndex == _bodyTexts?.Length - 2)
                PrimaryCTATitle = Localisation.Take_Measurement_Button_Finish;

            // Asks the view to repaint so the new highlight is drawn.
            RaisePropertyChanged(() => Redraw);

            return base.OnFinish();
        }
        
        protected override Task OnNextStage()
        {
            // Help-menu launches return by popping the stack back to MeasurementModeViewModel;
            // otherwise the normal onboarding flow continues.
            if (Parameter?.LaunchedFromHelpMenu == true)
                return NavigationService.ChangePresentation(new MvxPopPresentationHint(typeof(MeasurementModeViewModel), true));

            return base.OnNextStage();
        }

        private void OnSkiaExampleChanged(object sender, EventArgs e) => RaisePropertyChanged(() => Redraw);
    }
}
