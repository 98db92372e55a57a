/*
 * Sends events to Segment under either a persisted anonymous GUID or the signed-in user's ID.
 * Setup needs the [MvxInject] properties filled first. It creates the client, loads or creates the
 * anonymous ID and picks the starting UserID. It then hooks the sign-in, sign-out and change
 * events and attaches an AppDataPlugin whose context data is captured once. Identify runs from
 * SetupLastChance and the login events; it links the user once per session and aliases a previous
 * anonymous ID. Sign-out rolls a fresh anonymous ID and resets the client.
 */
using System;
using System.Collections.Generic;
using Segment.Analytics;
using MvvmCross.IoC;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;

namespace SolsaVel.Core.Tracking.Providers
{
    public class SegmentProvider : IAnalyticsProvider
    {
        private const string SegmentKey = "YOUR_SEGMENT_WRITE_KEY";

        private Analytics _analytics;
        private AppDataPlugin _appDataPlugin;

        /// <summary>
        /// Filled by MvxPropertyInjector in AnalyticsService; these must be set before Setup runs,
        /// because Setup uses them directly.
        /// </summary>
        [MvvmCross.IoC.MvxInject]
        public ICalnoFen DeviceController
        {
            get; set;
        }
        [MvvmCross.IoC.MvxInject]
        public ILoginController LoginController { get; set; }
        [MvvmCross.IoC.MvxInject]
        public IPreferencesService PreferencesService { get; set; }
        [MvvmCross.IoC.MvxInject]

        public IDeviceInfoService DeviceInfoService { get; set; }
        [MvvmCross.IoC.MvxInject]
        public ILocaleService LocaleService { get; set; }
        [MvvmCross.IoC.MvxInject]
        public IAppVersionService AppVersionService { get; set; }

        private string UserID { get; set; }
        /// <summary>
        /// Guards Identify so that traits are sent only once, until sign-out clears the flag.
        /// </summary>
        private bool Identified { get; set; }
        public Guid AnonymousId { get; private set; }

        public void Setup()
        {
            // flushAt and flushInterval control when Segment sends its queued events in batches.
            var config = new Configuration(writeKey: SegmentKey, flushAt: 20, flushInterval: 30);

            _analytics = new Analytics(config);

            InitAnonymousUserId();

            // If a user is already signed in, UserID starts as that user's ID, so a later Identify
            // finds no ID change and sends no alias.
            if(LoginController.CurrentUser != null)
                UserID = LoginController.CurrentUser.ID.ToString();
            else
                UserID = AnonymousId.ToString();

            LoginController.DidSignIn += OnSignIn;
            LoginController.DidSignOut += OnSignOut;
            LoginController.DidChange += OnAuthChange;


            _appDataPlugin = new AppDataPlugin();

            // Context values are captured once here and stored in the plugin. Later changes, such
            // as to the locale, do not reach events sent afterwards.
            _appDataPlugin.BuildContextData(AppVersionService, DeviceInfoService, LocaleService);

            _analytics.Add(_appDataPlugin);
        }

        private void InitAnonymousUserId()
        {
            // Guid.Empty means nothing is stored yet. The first launch generates and persists a
            // new ID, and later launches reuse it.
            AnonymousId = PreferencesService.Get<Guid>("AnonymousId", Guid.Empty);

            if (AnonymousId == Guid.Empty)
            {
                AnonymousId = Guid.NewGuid();
                PreferencesService.Set<Guid>("AnonymousId", AnonymousId);
            }
        }

        private void ClearAnonymousUserId()
        {
            AnonymousId = Guid.NewGuid();
            PreferencesService.Set<Guid>("AnonymousId", AnonymousId);
        }

        public System.Threading.Tasks.Task SetupLastChance()
        {
            Identify();
            return System.Threading.Tasks.Task.CompletedTask;
        }
        public void Flush() {
         
            _analytics.Flush();
        }

        private void OnSignOut(object sender, EventArgs e)
        {
            Logger.Singleton.Info(nameof(SegmentProvider), $"User {UserID} identify reverted");
            ClearAnonymousUserId();
            UserID = AnonymousId.ToString();
            Identified = false;
            // Flushing before Reset sends events still queued under the old identity before the
            // client's identity is cleared.
            _analytics.Flush();
            _analytics.Reset();
        }
        private void OnSignIn(object sender, EventArgs e)
        {
            Identify();
        }

        private void OnAuthChange(object sender, EventArgs e)
        {
            Identify();
        }

        private void Identify()
        {
            if (Identified)
                return;
            // Identify does nothing until a user is signed in and a Bravodex module is present; a
            // later sign-in or change event tries again.
            if (LoginController.CurrentUser == null || string.IsNullOrWhiteSpace(UserID))
                return;

            if (!DeviceController.HasBravodexModule()) {
                return;
            }

            var newUserId = LoginController.CurrentUser.ID.ToString();
            var oldUserId = UserID;
            UserID = newUserId;

            var traits = new Dictionary<string, object>();
            if(!string.IsNullOrEmpty(LoginController.CurrentUser.Name))
                traits.Add("name", LoginController.CurrentUser.Name);
            traits.Add("email", LoginController.CurrentUser.Email);

            _analytics.Identify(UserID, traits);

            Logger.Singleton.Info(nameof(SegmentProvider), $"User {UserID} Identified");
            // Aliases only when the ID changed and the old one parses as a Guid, as the anonymous
            // ID does; for example, moving from the anonymous GUID to a different user ID.
            if (oldUserId != newUserId && Guid.TryParse(oldUserId, out _))
            {
                _analytics.Alias(newUserId);
                Logger.Singleton.Info(nameof(SegmentProvider), $"User {oldUserId} aliased to new id {newUserId}");
            }

            Identified = true;
        }

        public void TrackEvent(AnalyticsEvent evt)
        {
            if (evt == null)
                return;
            // Events are dropped, not queued, while no module is present or UserID is blank.
            if(!DeviceController.HasBravodexModule())
                return;
            if (string.IsNullOrWhiteSpace(UserID))
                return;

            try
            {
                // Failures are logged here, so they do not end AnalyticsService's provider loop.
                _analytics?.Track(evt.Name, AppendGlobalTrackingProperties(evt.Parameters));
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(SegmentProvider), $"Error tracking event {evt.Name} -> {ex.Message}");
            }
        }

        private Dictionary<string, object> AppendGlobalTrackingProperties(Dictionary<string, object> dict)
        {
            // When present, this is the event's own Parameters dictionary, so the added keys stay
            // on the event object. TryAdd keeps any email or module value the caller already set.
            var r = dict ?? new Dictionary<string, object>();

            if (!string.IsNullOrEmpty(LoginController?.CurrentUser?.Email))
                r.TryAdd(AnalyticsConstants.Properties.EmailProperty, LoginController?.CurrentUser?.Email);

            var module = DeviceController?.CurrentModule();
            if (module != null)
            {
                var activeModuleProperties = new Dictionary<string, object>();

                activeModuleProperties.Add(AnalyticsConstants.Properties.ActiveDeviceID, module.ID);
                activeModuleProperties.Add(AnalyticsConstants.Properties.ActiveDeviceName, module.Name);
                activeModuleProperties.Add(AnalyticsConstants.Properties.ActiveDeviceMac, module.MacAddress);
                activeModuleProperties.Add(AnalyticsConstants.Properties.ActiveDeviceSerial, module.SerialNumber);
                activeModuleProperties.Add(AnalyticsConstants.Properties.ActiveDeviceModelID, module.ModelID);
                
                // Firmware is added only when known; the other module fields are added as they
                // are.
                if (module.LastKnownFirmwareVersion != null)
                    activeModuleProperties.Add(AnalyticsConstants.Properties.ActiveDeviceFirmware, module.LastKnownFirmwareVersion.ToString());

                r.TryAdd(AnalyticsConstants.Properties.ActiveModule, activeModuleProperties);
            }

            return r;
        }

        /// <summary>
        /// This provider does not send screen names to Segment.
        /// </summary>
        public void TrackScreen(string screenname)
        {
        }
    }
}
