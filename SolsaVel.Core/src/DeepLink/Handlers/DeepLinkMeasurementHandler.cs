/*
 * Starts a measurement on request and waits for its result. HandleAsync checks the account, the
 * devices and the requested device name, then tracks analytics and replaces any pending completion
 * source. Next it prepares navigation, subscribes to the result marshaller's OnResult event and
 * publishes a Start message. It then awaits the task that OnMeasurementResult completes,
 * unsubscribes, publishes Finish and returns the result. Only one request is pending at a time,
 * and that request is shared through _measurementCompletionSource.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SolsaVel.Core.Constants;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.DeepLink.Models;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Core.ViewModels;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System.Collections.Generic;
using SolsaVel.Core.Extensions;
using MvvmCross;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;

namespace SolsaVel.Core.DeepLink.Handlers;

public class DeepLinkMeasurementHandler : DeepLinkHandler
{
    private readonly IUserAccountController _userAccountController;
    private readonly ICalnoFen _deviceController;
    private readonly IAnalyticsService _analyticsService;
    private readonly IMvxMessenger _messengerService;
    private readonly IDeepLinkResultMarshaller _resultMarshaller;
    /// <summary>
    /// Completion source of the pending request; each new request cancels the previous one before
    /// replacing it.
    /// </summary>
    private TaskCompletionSource<JObject> _measurementCompletionSource;
    
    public DeepLinkMeasurementHandler(IUserAccountController userAccountController, ICalnoFen deviceController, IAnalyticsService analyticsService, IMvxMessenger messengerService, IMvxNavigationService navigationService, IDeepLinkResultMarshaller resultMarshaller) : base(navigationService)
    {
        _userAccountController = userAccountController;
        _deviceController = deviceController;
        _analyticsService = analyticsService;
        _messengerService = messengerService;
        _resultMarshaller = resultMarshaller;
    }

    public override bool RequiredReturnLink => true;

    #region DeepLinkHandlerBase

    private void OnMeasurementResult(object sender, JObject result)
    {
        // TrySetResult ignores every result after the first, so repeated events for the same
        // request have no effect.
        _measurementCompletionSource?.TrySetResult(result);
    }

    public override void Dispose()
    {
        // Detaches from the marshaller so it no longer delivers results to this handler.
        _resultMarshaller.OnResult -= OnMeasurementResult;
    }

    public override async Task<JObject> HandleAsync(DeepLinkQuery query)
    {
        if (_userAccountController?.CurrentUser == null || _deviceController?.CurrentModules == null)
            throw new DeepLinkException(DeepLinkErrorCode.NoAccount);

        if (_deviceController.CurrentModules.Count == 0)
            throw new DeepLinkException(DeepLinkErrorCode.NoDevices);

        var device = query.Device;
        // A null or empty device name skips this check. Otherwise the name must match a current
        // module while ignoring case, so "laser1" matches "LASER1".
        if (!string.IsNullOrEmpty(device) && !_deviceController.CurrentModules.Any(x => string.Equals(x.Name, device, StringComparison.InvariantCultureIgnoreCase)))
            throw new DeepLinkException(DeepLinkErrorCode.UnsupportedDevice);

        var analyticsProperties = new List<(string, object)> {
            { (AnalyticsConstants.Properties.Commands, JObject.FromObject(query)) },
            { (AnalyticsConstants.Properties.SourceName, query.AppName) },
            { (AnalyticsConstants.Properties.SourceUrl, query.ReturnLink) }
        };
        _analyticsService?.Track(AnalyticsConstants.AppApiEvents.AppApiStartMeasurementRequest, analyticsProperties.ToArray());
        
        Logger.Singleton.Info(nameof(DeepLinkMeasurementHandler), "Processing Measurement request");

        // Cancelling the older source makes that request's awaiting HandleAsync throw a
        // TaskCanceledException.
        _measurementCompletionSource?.TrySetCanceled();
        var completionSource = new TaskCompletionSource<JObject>();
        _measurementCompletionSource = completionSource;

        await PrepareAppForDeeplink(query);

        // Removing the handler before adding it keeps exactly one subscription when HandleAsync
        // runs again on the same instance.
        _resultMarshaller.OnResult -= OnMeasurementResult;
        _resultMarshaller.OnResult += OnMeasurementResult;

        _messengerService.Publish(new DeepLinkMessage(this, DeepLinkState.Start, query));

        Logger.Singleton.Info(nameof(DeepLinkMeasurementHandler), "Waiting for Measurement result...");

        // This awaits the local source, not the field, so a later request that replaces the field
        // does not change which task this call waits on.
        var result = await completionSource.Task;

        Logger.Singleton.Info(nameof(DeepLinkMeasurementHandler), $"Measurement Result returned [{result != null}]");

        _resultMarshaller.OnResult -= OnMeasurementResult;
        _messengerService.Publish(new DeepLinkMessage(this, DeepLinkState.Finish, query));

        return result;
    }

    #endregion
}
