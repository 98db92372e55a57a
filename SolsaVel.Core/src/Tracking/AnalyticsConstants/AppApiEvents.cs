/*
 * Event names for measurements driven through the app API. AnalyticsService uses the returned,
 * failed and warning names here in place of the matching user-event names when its isApiReturn
 * flag is set.
 */
namespace SolsaVel.Core
{
public static partial class AnalyticsConstants {
    public static class AppApiEvents
    {
        public static readonly string AppApiGetDeviceRequest = "App Api Get Devices";
        public static readonly string AppApiStartMeasurementRequest = "App Api Start Measurement";
        public static readonly string AppApiReturnedMeasurementRequest = "App Api Returned Measurement";
        public static readonly string AppApiCancelledMeasurementEvent = "App Api Cancelled Measurement";
        public static readonly string AppApiFailedMeasurementEvent = "App Api Failed Measurement";
        public static readonly string AppApiMeasurementWarningEvent = "App Api Measurement Warning";
    }
}
}
