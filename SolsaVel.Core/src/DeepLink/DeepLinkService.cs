/*
 * Routes an incoming deep link or opened file path to a handler and reports the outcome.
 * WillProcess is a quick check on the raw string. Process waits for app startup, parses the link
 * into ActiveQuery, picks a handler by command or file suffix, runs it, optionally sends its
 * result to the return link, and records analytics. ActiveQuery is the shared state: it marks the
 * service busy, OnMeasurementFinished reads it while a measurement runs, and it is cleared when
 * Process ends. Failures become DeepLinkException codes that are logged, tracked and, when a
 * return link exists, answered with a JSON error.
 */
using SolsaVel.Core.DeepLink.Handlers;
using SolsaVel.Core.DeepLink.Handlers.ExternalFile;
using SolsaVel.Core.DeepLink.Models;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.Services;
using SolsaVel.Core.Tracking;

using MvvmCross;

using Newtonsoft.Json.Linq;

using System.Diagnostics;
using SytaRia.Model.EventArgs;

namespace SolsaVel.Core.DeepLink
{
    public class DeepLinkService : IDeepLinkService
    {
        #region Private Variables

        /// <summary>
        /// Collaborators set once by the constructor: the parser turns the raw link into a
        /// DeepLinkQuery, the return handler delivers success and error payloads to the caller's
        /// return link, and the marshaller sends measurement results.
        /// </summary>
        private IDeepLinkCommandParser deepLinkCommandParser;
        private IDeepLinkReturnHandler deepLinkReturnHandler;
        private IDeepLinkResultMarshaller deepLinkResultMarshaller;
        private IAppStartupService appStartupService;
        private IAnalyticsService analyticsService;

        #endregion // Private Variables

        #region Constructors

        public DeepLinkService(IDeepLinkCommandParser commandParser, IDeepLinkReturnHandler returnHandler, IDeepLinkResultMarshaller resultMarshaller, IAppStartupService appStartupService, IAnalyticsService analyticsService)
        {
            deepLinkCommandParser = commandParser;
            deepLinkReturnHandler = returnHandler;
            deepLinkResultMarshaller = resultMarshaller;
            this.appStartupService = appStartupService;
            this.analyticsService = analyticsService;
        }

        #endregion //Constructors

        #region Properties

        /// <summary>
        /// Set by Process from the parser's result and reset to null in its outer finally, whatever
        /// the outcome.
        /// </summary>
        public DeepLinkQuery ActiveQuery { get; set; }
        /// <summary>
        /// Process checks this first and drops a new link, with no reply, while an earlier query is
        /// still in progress.
        /// </summary>
        public bool IsActive => ActiveQuery != null;

        #endregion // Properties

        # region Deep Link Processing Methods

        public bool WillProcess(string deepLink)
        {
            return !string.IsNullOrEmpty(deepLink) &&
                   (deepLink.Equals("solsavel://transfer", StringComparison.InvariantCultureIgnoreCase) ||
                    deepLink.EndsWith(".mfile", StringComparison.InvariantCultureIgnoreCase) ||
                    deepLink.EndsWith(".mzip", StringComparison.InvariantCultureIgnoreCase) ||
                    deepLinkCommandParser.HasReturnLink(deepLink));
        }

        public async Task Process(string deepLink)
        {           
            // A rejected link is only logged: no analytics event or error result is sent, and the
            // running query is left untouched.
            if (IsActive)
            {
                Logger.Singleton.Error(nameof(DeepLinkService), $"Deep link request sent when one already active -> {deepLink}");
                return;
            }

            try
            {
                Logger.Singleton.Info(nameof(DeepLinkService), $"Deep link process waiting on AccountService setup completion");
                // If startup exposes no completion source, parsing starts at once instead of
                // waiting.
                if (appStartupService?.SetupCompletionSource?.Task != null)
                {
                    await appStartupService.SetupCompletionSource.Task;
                }

                Logger.Singleton.Info(nameof(DeepLinkService), $"Deep link process starting");
                Logger.Singleton.Info(nameof(DeepLinkService), $"     url --> {deepLink}");

                // The parser's result may be null, so every later read of ActiveQuery uses
                // null-conditional access.
                ActiveQuery = deepLinkCommandParser.Parse(deepLink);
                Logger.Singleton.Info(nameof(DeepLinkService), $"    data --> {ActiveQuery?.Data}");

                IDeepLinkHandler handler;

                // Branch order settles overlaps: a parsed Measure or DevList command wins over any
                // file suffix, and suffixes on the raw link are checked before the same suffixes
                // on the query's Data. For example, a raw link ending in report.mzip picks
                // ExternalZipHandler even if Data ends in .mfile.
                if (ActiveQuery?.Command == DeepLinkCommand.Measure)
                {
                    handler = Mvx.IoCProvider?.IoCConstruct<DeepLinkMeasurementHandler>();
                }
                else if (ActiveQuery?.Command == DeepLinkCommand.DevList)
                {
                    handler = Mvx.IoCProvider?.IoCConstruct<DeepLinkDevicesHandler>();
                }
                else if (deepLink.Equals("solsavel://transfer", StringComparison.InvariantCultureIgnoreCase))
                {
                    handler = Mvx.IoCProvider?.IoCConstruct<ExternalUnknownFileHandler>();
                }
                else if (deepLink.EndsWith("transfer.bravodexfile", StringComparison.InvariantCultureIgnoreCase))
                {
                    handler = Mvx.IoCProvider?.IoCConstruct<ExternalUnknownFileHandler>();
                }
                else if (deepLink.EndsWith(".mfile", StringComparison.InvariantCultureIgnoreCase))
                {
                    handler = Mvx.IoCProvider?.IoCConstruct<ExternalFileHandler>();
                }
                else if (deepLink.EndsWith(".mzip", StringComparison.InvariantCultureIgnoreCase))
                {
                    handler = Mvx.IoCProvider?.IoCConstruct<ExternalZipHandler>();
                }
                else if (ActiveQuery?.Data?.EndsWith("transfer.bravodexfile", StringComparison.InvariantCultureIgnoreCase) ?? false)
                {
                    handler = Mvx.IoCProvider?.IoCConstruct<ExternalUnknownFileHandler>();
                }
                else if (ActiveQuery?.Data?.EndsWith(".mfile", StringComparison.InvariantCultureIgnoreCase) ?? false)
                {
                    handler = Mvx.IoCProvider?.IoCConstruct<ExternalFileHandler>();
                }
                else if (ActiveQuery?.Data?.EndsWith(".mzip", StringComparison.InvariantCultureIgnoreCase) ?? false)
                {
                    handler = Mvx.IoCProvider?.IoCConstruct<ExternalZipHandler>();
                }
                else if (!string.IsNullOrEmpty(ActiveQuery?.Data) && OperatingSystem.IsAndroid())
                {
                    handler = Mvx.IoCProvider?.IoCConstruct<ExternalUnknownFileHandler>();
                }
                else
                {
                    // A query whose command matched no branch yields UnknownCommand, no query at
                    // all yields MissingAllParameters, and a query without a command yields
                    // UnknownUrl.
                    if (ActiveQuery?.Command != null)
                    {
                        throw new DeepLinkInvalidCommand(ActiveQuery, ActiveQuery?.Command?.ToString());
                    }
                    else if (ActiveQuery == null)
                    {
                        throw new DeepLinkException(ActiveQuery, DeepLinkErrorCode.MissingAllParameters);
                    }
                    else
                    {
                        throw new DeepLinkException(ActiveQuery, DeepLinkErrorCode.UnknownUrl);
                    }
                }

                try
                {
                    Logger.Singleton.Info(nameof(DeepLinkService), $"Handler {handler} selected to process deep link");
                    // Rejects a real deep link whose handler must answer but that carries no
                    // return link, before the handler does any work. Because SendErrorResult skips
                    // queries without a return link, this failure is only logged and tracked.
                    if ((ActiveQuery?.IsDeepLink ?? false) && (handler?.RequiredReturnLink ?? false) && string.IsNullOrEmpty(ActiveQuery?.ReturnLink))
                        throw new DeepLinkException(ActiveQuery, DeepLinkErrorCode.NoReturnLink);

                    var result = await handler.HandleAsync(ActiveQuery);

                    Logger.Singleton.Info(nameof(DeepLinkService), $"Handler Done -> Returning {handler?.RequiredReturnLink ?? false}");
                    // For handlers that do not require a return link, the result from HandleAsync
                    // is discarded.
                    if (handler?.RequiredReturnLink ?? false)
                        await deepLinkReturnHandler.SendResult(ActiveQuery, result);

                    SendSuccessAnalytics(ActiveQuery);
                }
                finally
                {
                    // Runs whether HandleAsync succeeds or throws, so the handler is disposed
                    // before the outer catch reports the failure.
                    handler?.Dispose();
                    handler = null;
                }
            }
            catch (DeepLinkException ex)
            {
                // The exception's own Query, not ActiveQuery, decides where the error goes; an
                // exception raised without a query gets no reply.
                Logger.Singleton.Error(nameof(DeepLinkService), $"A Deep link exception ({ex.Code}) occured -> {ex.Message}");
                SendFailureAnalytics(ex.Query?.Command, ex.Code);
                await SendErrorResult(ex);
            }
            catch (Exception ex)
            {
                // Any other failure, from the parser, a handler or the return handler, is reported
                // as ExceptionOccured, and the reply carries no message text.
                Logger.Singleton.Error(nameof(DeepLinkService), $"Unhandled Exception occured {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
                SendFailureAnalytics(ActiveQuery?.Command, DeepLinkErrorCode.ExceptionOccured);
                await SendErrorResult(ActiveQuery, DeepLinkErrorCode.ExceptionOccured);
            }
            finally
            {
                Logger.Singleton.Info(nameof(DeepLinkService), $"Deep link process finished");
                // Frees the service for the next link after a success, a handled error or an
                // unexpected exception alike.
                ActiveQuery = null;
            }
        }

        /// <summary>
        /// Forwards a finished measurement with whatever query is active at call time; once Process
        /// has finished, that query is null.
        /// </summary>
        public Task OnMeasurementFinished(MeasurementResult result, FloorPlanEventArgs floorplan) => deepLinkResultMarshaller?.SendResult(ActiveQuery, result, floorplan);

        #endregion // Deep Link Processing Methods

        #region Analytic Methods

        /// <summary>
        /// Only DevList and Measure requests are tracked; file-transfer links and queries without a
        /// command record nothing.
        /// </summary>
        private void SendSuccessAnalytics(DeepLinkQuery query)
        {
            switch (query?.Command)
            {
                case DeepLinkCommand.DevList:
                    Logger.Singleton.Info(nameof(DeepLinkService), $"Get Device Request completed");
                    analyticsService.Track(AnalyticsConstants.AppApiEvents.AppApiGetDeviceRequest,
                               (AnalyticsConstants.Properties.SuccessProperty, true));
                    break;

                case DeepLinkCommand.Measure:
                    Logger.Singleton.Info(nameof(DeepLinkService), $"Get Measurement Request completed");
                    analyticsService.Track(AnalyticsConstants.AppApiEvents.AppApiStartMeasurementRequest,
                                       (AnalyticsConstants.Properties.SuccessProperty, true));
                    break;
            }
        }

        /// <summary>
        /// Mirrors SendSuccessAnalytics with the success flag false and the error code attached;
        /// any other or null command maps to no event name and returns early.
        /// </summary>
        private void SendFailureAnalytics(DeepLinkCommand? command, DeepLinkErrorCode code = DeepLinkErrorCode.ExceptionOccured)
        {
            var eventName = command switch
            {
                DeepLinkCommand.DevList => AnalyticsConstants.AppApiEvents.AppApiGetDeviceRequest,
                DeepLinkCommand.Measure => AnalyticsConstants.AppApiEvents.AppApiStartMeasurementRequest,
                _ => null
            };

            if (string.IsNullOrEmpty(eventName))
                return;

            analyticsService.Track(eventName,
                                    (AnalyticsConstants.Properties.SuccessProperty, false),
                                    (AnalyticsConstants.Properties.ErrorProperty, code));
        }


        #endregion // Analytic Methods

        #region Return Result Methods

        /// <summary>
        /// Passes the exception's own message into the reply, e.g. "Invalid command sent -&gt; 'x'"
        /// for DeepLinkInvalidCommand.
        /// </summary>
        private Task SendErrorResult(DeepLinkException ex) => SendErrorResult(ex.Query, ex.Code, ex.Message);

        /// <summary>
        /// Builds a JSON error for the caller's return link; without a return link there is no one
        /// to answer, so it completes at once.
        /// </summary>
        private Task SendErrorResult(DeepLinkQuery query, DeepLinkErrorCode code = DeepLinkErrorCode.ExceptionOccured, string message = null)
        {
            if (string.IsNullOrEmpty(query?.ReturnLink))
                return Task.CompletedTask;

            // ErrorCode is the enum's numeric value, so renumbering DeepLinkErrorCode changes what
            // callers receive.
            var error = new JObject
            {
                {"ErrorCode", (int)code},
                {"Message", message}
            };

            // Adds a readable status for each code; e.g. NoDevices gives ErrorCode 5 with Status
            // "User has no devices available", and any code not listed gets "Error".
            error.Add("Status", code switch
            {
                DeepLinkErrorCode.UnknownCommand => "Invalid/Unknown Command",
                DeepLinkErrorCode.MissingAllParameters => "No parameters sent",
                DeepLinkErrorCode.ExceptionOccured => "Unknown error",
                DeepLinkErrorCode.NoReturnLink => "No return link",
                DeepLinkErrorCode.NoAccount => "User not logged in",
                DeepLinkErrorCode.NoDevices => "User has no devices available",
                DeepLinkErrorCode.UnsupportedDevice => "Unsupported device",
                DeepLinkErrorCode.UnknownUrl => "Unknown deeplink url",
                _ => "Error"
            });

            return deepLinkReturnHandler.SendResult(query, error);
        }

        #endregion // Return Result Methods
    }
}
