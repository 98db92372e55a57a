/*
 * Base class for deep-link handlers. It holds the navigation service and provides
 * PrepareAppForDeeplink, which subclasses await to bring the measurement screen forward before
 * they act on a query. Subclasses supply HandleAsync and say whether they need a return link, and
 * Dispose does nothing unless it is overridden.
 */
using System;
using System.Threading.Tasks;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.DeepLink.Models;
using SolsaVel.Core.Logging;
using SolsaVel.Core.ViewModels;
using SolsaVel.Core.ViewModels.Measurement;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;

namespace SolsaVel.Core.DeepLink.Handlers;

public abstract class DeepLinkHandler : IDeepLinkHandler
{
    private IMvxNavigationService _navigationService;

    #region Abstract Methods

    public abstract bool RequiredReturnLink { get; }

    #endregion

    #region Constructors

    protected DeepLinkHandler(IMvxNavigationService navigationService)
    {
        _navigationService = navigationService;
    }

    #endregion

    #region Handler Methods

    public abstract Task<JObject> HandleAsync(DeepLinkQuery query);

    public virtual void Dispose()
    {
    }

    protected async Task PrepareAppForDeeplink(DeepLinkQuery query)
    {
        // On iOS, or on a warm start, the stack is popped back to the existing measurement view
        // model. A cold start on other platforms navigates to a new one in MultiPath mode instead.
        if (OperatingSystem.IsIOS() || !query.ColdStart)
            await _navigationService.ChangePresentation(new MvxPopPresentationHint(typeof(MeasurementModeViewModel)));
        else
            await _navigationService.Navigate<MeasurementModeViewModel, BaseSkiaViewModelParameter>(
                BaseSkiaViewModelParameter.FromMode(GarneRio.Models.MeasurementMode.MultiPath)
            );
        // Yields once, so the rest of the handler runs as a continuation after the navigation call
        // has returned.
        await Task.Yield();
    }

    #endregion
}
