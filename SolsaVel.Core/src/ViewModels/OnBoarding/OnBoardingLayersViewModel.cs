/*
 * Steps a multi-text tutorial through five stages over a cycling Skia example, highlighting the
 * origin layer and then the datum layer as the title changes. SetupSkia starts the renderer
 * cycling and attaches the refresh handler, and CleanupSkia undoes both, so the two methods must
 * stay paired. Each OnFinish press advances the stage, requests a redraw and then calls the base
 * OnFinish. When the page was opened from the help menu, the next stage pops back to
 * MeasurementModeViewModel instead.
 */
#region Usings

using System;
using System.Threading.Tasks;

using SolsaVel.Core.Services;
using SolsaVel.Core.SkiaLib.OnBoardingTutorials;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Measurement;

using MvvmCross.Navigation;
using MvvmCross.Presenters.Hints;

#endregion

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    public class OnBoardingLayersViewModel : OnBoardingMultiTextViewModel
    {
        private enum OnBoardingLayersStage
        {
            Intro,
            Origin,
            Datum,
            Outro1,
            Outro2
        }

        private OnBoardingLayersSkiaRenderer LayersRenderer => Renderer as OnBoardingLayersSkiaRenderer;
        private OnBoardingLayersStage Stage { get; set; }

        #region Constructors

        public OnBoardingLayersViewModel(IAccountService accountService, IAppStartupService appStartupService, IMvxNavigationService navigationService)
          : base(accountService, appStartupService, navigationService)
        {
        }

        #endregion

        #region Overrides

        protected override void SetupSkia()
        {
            base.SetupSkia();
            // When the base renderer is another type, the as cast yields null and no cycling or
            // refresh handler is set up.
            if (LayersRenderer != null)
            {
                LayersRenderer.StartCycling();
                LayersRenderer.OnRefreshRequired += OnSkiaExampleChanged;
            }
        }

        protected override void CleanupSkia()
        {
            if (LayersRenderer != null)
            {
                // Cycling stops and the handler is detached before the base cleanup runs, so
                // renderer refreshes no longer reach this view model.
                LayersRenderer.StopCycling();
                LayersRenderer.OnRefreshRequired -= OnSkiaExampleChanged;
            }
            base.CleanupSkia();
        }

        protected override void Reset()
        {
            base.Reset();
            Title = Localisation.On_Boarding_Layers_Title;
            Stage = OnBoardingLayersStage.Intro;
            // Both highlights are cleared, so a restart begins from the plain Intro drawing.
            LayersRenderer.HighlightOrigin = false;
            LayersRenderer.HighlightDatum = false;
        }

        protected override BaseOnBoardingSkiaRenderer GetRenderer(SkiaLib.Themeing.SkiaTheme theme)
        {
            return new OnBoardingLayersSkiaRenderer(theme);
        }

        protected override Task OnFinish()
        {
            switch (Stage)
            {
                case OnBoardingLayersStage.Intro:
                    Title = Localisation.On_Boarding_Layers_Title_B;
                    Stage = OnBoardingLayersStage.Origin;
                    LayersRenderer.HighlightOrigin = true;
                    LayersRenderer.HighlightDatum= false;
                    break;
                case OnBoardingLayersStage.Origin:
                    Title = Localisation.On_Boarding_Layers_Title_C;
                    Stage = OnBoardingLayersStage.Datum;
                    LayersRenderer.HighlightOrigin = true;
                    LayersRenderer.HighlightDatum = true;
                    break;
                // The title returns to the first one, and both highlights stay on as they were set
                // on entering Datum, through both outro stages.
                case OnBoardingLayersStage.Datum:
                    Title = Localisation.On_Boarding_Layers_Title;
                    Stage = OnBoardingLayersStage.Outro1;
                    break;
                case OnBoardingLayersStage.Outro1:
                    Title = Localisation.On_Boarding_Layers_Title_E;
                    Stage = OnBoardingLayersStage.Outro2;
                    break;
                case OnBoardingLayersStage.Outro2:
                    // The primary button is renamed only when the page came from the help menu; a
                    // null Parameter counts as not from the help menu.
                    if(Parameter?.LaunchedFromHelpMenu ?? false)
                    {
                        PrimaryCTATitle = Localisation.Take_Measurement_Button_Finish;
                    }
                    break;
            }
            RaisePropertyChanged(() => Redraw);

            return base.OnFinish();
        }

        protected override Task OnNextStage()
        {
            // Uses the same null-safe check as OnFinish: from the help menu, the flow pops back to
            // MeasurementModeViewModel instead of taking the base next stage.
            if (Parameter?.LaunchedFromHelpMenu ?? false)
            {
                return NavigationService.ChangePresentation(new MvxPopPresentationHint(typeof(MeasurementModeViewModel), true));
            }
            return base.OnNextStage();
        }
        #endregion

        void OnSkiaExampleChanged(object sender, EventArgs e)
        {
            // Forwards each renderer refresh request to the view as a Redraw change.
            RaisePropertyChanged(() => Redraw);
        }
    }
}
