/*
 * Sends analytics to a fixed list of providers, Sentry then Segment. The constructor builds both
 * through the MvvmCross container, fills their [MvxInject] properties and sets them up. Each Track
 * and TrackScreen call checks the global analytics setting, then walks the list in order, skipping
 * Segment while the device controller reports no Bravodex module. TrackMeasurementResult turns a
 * measurement result into one summary event plus one event per non-gimbal warning. It picks event
 * names by whether the result came back through the app API. Flush and SetupLastChance pass
 * through to each provider in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.IoC;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Tracking.Providers;

namespace SolsaVel.Core.Tracking
{
    public class AnalyticsService : IAnalyticsService
    {
        /// <summary>
        /// Queried on every Track and TrackScreen call, so the module check reflects the device at
        /// that moment rather than at setup.
        /// </summary>
        private readonly ICalnoFen _deviceController;

        /// <summary>
        /// List order is delivery order, and in Track and TrackScreen an exception thrown by one
        /// provider ends the loop for the providers after it.
        /// </summary>
        protected List<IAnalyticsProvider> _providers = new List<IAnalyticsProvider>();

        public AnalyticsService(ICalnoFen deviceController)
        {
            _deviceController = deviceController;
          
            // Providers are built and set up before the constructor returns, so a Track call made
            // right after construction already reaches them.
            Setup();

        }

        protected virtual void Setup()
        {
            _providers.Add(Mvx.IoCProvider.IoCConstruct<SentryProvider>());
            _providers.Add(Mvx.IoCProvider.IoCConstruct<SegmentProvider>());

            // Property injection must run before provider.Setup, because SegmentProvider.Setup
            // reads its injected LoginController, PreferencesService and device services directly.
            MvxPropertyInjector injector = new MvxPropertyInjector();
            foreach (var provider in _providers)
            {
                injector.Inject(provider,MvxPropertyInjectorOptions.MvxInject);
                provider.Setup();
            }
        }

        public void Flush() {
            foreach (var p in _providers)
                p.Flush();
        }
        /// <summary>
        /// Awaits each provider in turn, so a slow provider delays the ones after it; for Segment
        /// this is one of the points where the signed-in user gets identified.
        /// </summary>
        public async Task SetupLastChance() {
            foreach (var provider in _providers) {
                await provider.SetupLastChance();
            }
        }

        public void TrackMeasurementResult(MeasurementResult result, MeasurementMode mode, MeasurementType type, bool asLayer, bool isApiReturn = false)
        {
            // A missing result yields only a failure event carrying the measurement type; no path,
            // quality or warning data is sent.
            if (result == null)
            {
              var id = isApiReturn? AnalyticsConstants.AppApiEvents.AppApiFailedMeasurementEvent: AnalyticsConstants.UserEvents.FailedMeasurementEvent; 
                 Track(id, (AnalyticsConstants.Properties.MeasurementTypeProperty, MeasurementTypes.ToFriendlyString(type)));
            }
            else
            {
                // Sums Occurrences per level, leaving out gimbal warnings. When
                // ConsolidatedWarnings is null these sums are null, the comparisons below are
                // false, and quality stays Good.
                var errors = result?.ConsolidatedWarnings?.Where(x => x.Level == BravaFen.BravodexWarning.WarningLevel.Error && x.WarningType != BravaFen.BravodexWarning.BravodexWarningType.Gimbal).Sum(x => x.Occurrences);
                var warnings = result?.ConsolidatedWarnings?.Where(x => x.Level == BravaFen.BravodexWarning.WarningLevel.Warning && x.WarningType != BravaFen.BravodexWarning.BravodexWarningType.Gimbal).Sum(x => x.Occurrences);
                var tips = result?.ConsolidatedWarnings?.Where(x => x.Level == BravaFen.BravodexWarning.WarningLevel.Tip && x.WarningType != BravaFen.BravodexWarning.BravodexWarningType.Gimbal).Sum(x => x.Occurrences);
                // Errors outrank warnings and tips never lower quality: 3 warnings and 1 error
                // gives Bad, 3 warnings alone gives Poor, and 5 tips alone stays Good.
                var quality = "Good";
                if (warnings > 0)
                    quality = "Poor";
                if (errors > 0)
                    quality = "Bad";

                int total = 0;
                int d2d = 0;
                int trace = 0;
                int circle = 0;
                int arc = 0;
                int wall = 0;
                int nullPath = 0;
                int points = 0;
                // Each path adds to total. Trace and SmoothTrace share one counter, and a type not
                // listed in the switch is counted only in total.
                foreach (var path in result?.Result?.Paths ?? Enumerable.Empty<BravaFen.BravodexPath>())
                {
                    total++;
                    switch (path.PathType)
                    {
                        case BravaFen.BravodexPath.BravodexPathType.Arc: arc++; break;
                        case BravaFen.BravodexPath.BravodexPathType.Circle: circle++; break;
                        case BravaFen.BravodexPath.BravodexPathType.Dot2Dot: d2d++; break;
                        case BravaFen.BravodexPath.BravodexPathType.Null: nullPath++; break;
                        case BravaFen.BravodexPath.BravodexPathType.Trace:
                        case BravaFen.BravodexPath.BravodexPathType.SmoothTrace: trace++; break;
                        case BravaFen.BravodexPath.BravodexPathType.Wall: wall++; break;
                        case BravaFen.BravodexPath.BravodexPathType.PointsPath: points++; break;
                    }
                }


                var eventId = isApiReturn? AnalyticsConstants.AppApiEvents.AppApiReturnedMeasurementRequest: AnalyticsConstants.UserEvents.EndedMeasurementEvent; 

                Track(eventId,
                    (AnalyticsConstants.Properties.MeasurementIdProperty, result?.Id),
                    (AnalyticsConstants.Properties.MeasurementTypeProperty, MeasurementTypes.ToFriendlyString(type)),
                    (AnalyticsConstants.Properties.StickUsedProperty, result?.StickUsed),
                    (AnalyticsConstants.Properties.DistanceProperty, result?.Result?.DistanceToDate),
                    (AnalyticsConstants.Properties.DurationProperty, result?.Result?.TotalTime),
                    (AnalyticsConstants.Properties.ErrorProperty, result?.Result?.ErrorPercentage),
                    (AnalyticsConstants.Properties.ErrorVectorProperty, result?.Result?.ErrorVector),
                    (AnalyticsConstants.Properties.ErrorsProperty, errors),
                    (AnalyticsConstants.Properties.IsLayerProperty, asLayer),
                    (AnalyticsConstants.Properties.ModeProperty, result?.Mode.ToString()),
                    (AnalyticsConstants.Properties.PointsProperty, result?.Result?.Points?.Count(x => x.IsIgnoreOrDefaultPoint())),
                    (AnalyticsConstants.Properties.QualityProperty, quality),
                    (AnalyticsConstants.Properties.ShapeTypeProperty, result?.Mode.ToString()),
                    (AnalyticsConstants.Properties.TipsProperty, tips),
                    (AnalyticsConstants.Properties.TotalArcPathsProperty, arc),
                    (AnalyticsConstants.Properties.TotalCirclePathsProperty, circle),
                    (AnalyticsConstants.Properties.TotalDot2DotPathsProperty, d2d),
                    (AnalyticsConstants.Properties.TotalNullPathsProperty, nullPath),
                    (AnalyticsConstants.Properties.TotalPathsProperty, total),
                    (AnalyticsConstants.Properties.TotalTracePathsProperty, trace),
                    (AnalyticsConstants.Properties.TotalWallPathsProperty, wall),
                    (AnalyticsConstants.Properties.TotalPointsPathsProperty, points),
                    (AnalyticsConstants.Properties.TotalWarningsProperty, warnings),
                    (AnalyticsConstants.Properties.GimbalFixDetected, result?.Result?.FlagGimbal ?? false)
                );

                // Sends one extra event per consolidated warning, again skipping gimbal ones. For
                // example, a result with two error kinds and one tip sends three warning events
                // after the summary.
                var w_eventId = isApiReturn? AnalyticsConstants.AppApiEvents.AppApiMeasurementWarningEvent: AnalyticsConstants.UserEvents.MeasurementWarningEvent; 

                foreach (var warning in result?.ConsolidatedWarnings ?? Enumerable.Empty<BravaFen.BravodexWarning>())
                {
                    if (warning.WarningType == BravaFen.BravodexWarning.BravodexWarningType.Gimbal)
                        continue;
                    Track(w_eventId,
                        (AnalyticsConstants.Properties.MeasurementTypeProperty, MeasurementTypes.ToFriendlyString(type)),
                        (AnalyticsConstants.Properties.MeasurementWarningLevelProperty, warning.Level.ToString()),
                        (AnalyticsConstants.Properties.MeasurementWarningTypeProperty, warning.WarningType.ToString()),
                        (AnalyticsConstants.Properties.MeasurementWarningOccurancesProperty, warning.Occurrences)
                    );
                }

            }
        }

        public void Track(String name) => Track(new AnalyticsEvent(name, null));


        /// <summary>
        /// Builds the parameter dictionary from key/value pairs. Null or empty keys are dropped,
        /// and a repeated key keeps its last value, so ("a",1),("a",2) sends a=2.
        /// </summary>
        public void Track(string name, params (string, object)[] parameters)
        {
            var dict = new Dictionary<string, object>();
            foreach (var (key, value) in parameters)
            {
                if (string.IsNullOrEmpty(key))
                {
                    continue;
                }
                
                if (dict.ContainsKey(key))
                    dict[key] = value;
                else
                    dict.Add(key, value);
            }

            Track(new AnalyticsEvent() { Name = name, Parameters = dict });
        }

        public void TrackScreen(String screenName)
        {
            var hasModule = _deviceController.HasBravodexModule();
            // When analytics is disabled nothing reaches any provider, although the module check
            // above has already run.
            if (!AppDeviceSettings.AnalyticsEnabled)
                return;
            try
            {
                foreach (var p in _providers)
                {
                    // Segment receives screens and events only while a Bravodex module is present;
                    // Sentry receives them regardless.
                    if (p is SegmentProvider && !hasModule)
                        continue;

                    p?.TrackScreen(screenName);
                }
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so callers never see it, but providers
                // later in the list miss this call.
                Logger.Singleton.LogException(e);
            }
        }

        /// <summary>
        /// Same gating as TrackScreen; the other Track overloads end here.
        /// </summary>
        public void Track(AnalyticsEvent evnt)
        {
            var hasModule = _deviceController.HasBravodexModule();
            if (!AppDeviceSettings.AnalyticsEnabled)
                return;
            try
            {
                foreach (var p in _providers)
                {
                    if (p is SegmentProvider && !hasModule)
                        continue;

                    p?.TrackEvent(evnt);
                }
            }
            catch (Exception e)
            {
                Logger.Singleton.LogException(e);
            }
        }
    }
}
