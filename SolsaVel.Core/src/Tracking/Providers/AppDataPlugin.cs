using System;
using System.Collections.Generic;
using Segment.Analytics;
using SolsaVel.Core.Services;
using Segment.Serialization;

namespace SolsaVel.Core.Tracking.Providers
{
    /// <summary>
    /// A <see cref="Plugin"/> implementation for collecting common app data.
    /// </summary>
    public class AppDataPlugin : Segment.Analytics.Plugin
    {
        private string AppVersion { get; set; }
        private long AppBuild { get; set; }
        private string DeviceID { get; set; }
        private string DeviceManufacturer { get; set; }
        private string DeviceModel { get; set; }
        private string DeviceName { get; set; }
        private string DeviceType { get; set; }
        private string Locale { get; set; }
        private string OSName { get; set; }
        private string OSVersion { get; set; }
        private float ScreenDensity { get; set; }
        private float ScreenHeight { get; set; }
        private float ScreenWidth { get; set; }

        /// <summary>
        /// As an enrichment plugin it runs on each event before the event is sent.
        /// </summary>
        public override PluginType Type => PluginType.Enrichment;

        /// <summary>
        /// Executes prior to an event being sent to Segment's servers. This plugin uses this hook to add all of
        /// the available context info.
        /// </summary>
        /// <param name="incomingEvent">The event being sent.</param>
        /// <returns>The result after providing context info.</returns>
        public override RawEvent Execute(RawEvent incomingEvent)
        {
            // Context is applied before the base step, so later pipeline stages see it.
            ApplyContextData(incomingEvent);
            return base.Execute(incomingEvent);
        }

        /// <summary>
        /// Collects app data from the device.
        /// </summary>
        /// <param name="appVersionService">AppVersionService instance.</param>
        /// <param name="deviceInfoService">DeviceInfoService instance.</param>
        /// <param name="localeService">LocaleService instance.</param>
        public void BuildContextData(IAppVersionService appVersionService, IDeviceInfoService deviceInfoService, ILocaleService localeService)
        {
            // Grab all the values
            AppVersion = appVersionService.GetVersionString();
            // Values are captured once per call. Later changes, such as a new locale, are not seen
            // until this runs again.
            AppBuild = appVersionService.GetBuildNumber();

            DeviceID = deviceInfoService.DeviceID;
            DeviceManufacturer = deviceInfoService.Manufacturer;
            DeviceModel = deviceInfoService.Model;
            DeviceName = deviceInfoService.DeviceName;
            // Device type is sent lower-cased.
            DeviceType = deviceInfoService.Platform.ToLower();

            Locale = localeService.GetLocale();

            OSName = deviceInfoService.OSName;
            OSVersion = deviceInfoService.OSVersion;

            // Screen metrics become 0 when the service returns no value.
            ScreenDensity = deviceInfoService.ScreenDensity().GetValueOrDefault();
            ScreenHeight = deviceInfoService.ScreenHeight().GetValueOrDefault();
            ScreenWidth = deviceInfoService.ScreenWidth().GetValueOrDefault();
        }

        /// <summary>
        /// Applies values to the context object tied to the event.
        /// </summary>
        /// <param name="event">The event to send to segment.</param>
        private void ApplyContextData(RawEvent @event)
        {
            // Check if there is already a context object (added by the user for this event)
            // If so, make a copy of the existing context. Otherwise, create a new JSON object
            JsonObject newContext = new JsonObject(@event.Context?.Content);

            // Overwrite existing values if they exist with the same name
            string[] keys = { "app", "os", "device", "locale", "screen" };

            // Keys set on the event itself are removed, so these five always carry the device
            // data. Any other keys in the event context are kept.
            foreach (string key in keys)
            {
                if (newContext.ContainsKey(key))
                    newContext.Remove(key);
            }

            // Add the context data that we've already built
            newContext.Add("app", GetAppInfo());
            newContext.Add("os", GetOSInfo());
            newContext.Add("device", GetDeviceInfo());
            newContext.Add("locale", Locale);
            newContext.Add("screen", GetScreenInfo());

            // set the new context
            @event.Context = newContext;
        }

        /// <summary>
        /// Builds a JSON object with app data.
        /// </summary>
        /// <returns>App info data.</returns>
        private JsonObject GetAppInfo()
        {
            // The string, long and float values are implicitly converted to JsonElement.
            var info = new Dictionary<string, JsonElement>
            {
                { "version", AppVersion},
                { "build", AppBuild}
            };

            return new JsonObject(info);
        }

        /// <summary>
        /// Builds a JSON object with OS data.
        /// </summary>
        /// <returns>OS info data.</returns>
        private JsonObject GetOSInfo()
        {
            var info = new Dictionary<string, JsonElement>
            {
                { "name", OSName },
                { "version", OSVersion }
            };

            return new JsonObject(info);
        }

        /// <summary>
        /// Builds a JSON object with device information.
        /// </summary>
        /// <returns>Device info data.</returns>
        private JsonObject GetDeviceInfo()
        {
            var info = new Dictionary<string, JsonElement>
            {
                { "id", DeviceID },
                { "manufacturer", DeviceManufacturer },
                { "model", DeviceModel },
                { "name", DeviceName },
                { "type", DeviceType }
            };

            return new JsonObject(info);
        }

        /// <summary>
        /// Builds a JSON object with screen information.
        /// </summary>
        /// <returns>Screen info data.</returns>
        private JsonObject GetScreenInfo()
        {
            var info = new Dictionary<string, JsonElement>
            {
                { "density", ScreenDensity },
                { "height", ScreenHeight },
                { "width", ScreenWidth }
            };

            return new JsonObject(info);
        }
    }
}
