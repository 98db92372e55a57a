/*
 * Stores per-user, per-feature on/off flags in preferences under keys built from a fixed prefix,
 * the user ID and the feature key. Setting a flag also records the date it was set, so callers can
 * test whether a given time span has passed since then.
 */
using SolsaVel.Core.Services;
using MvvmCross;
using System;

namespace SolsaVel.Core.Settings
{
    public static class UserFeatureSettings
    {
        private static IPreferencesService _preferencesService;
        private static IPreferencesService Preferences => _preferencesService ?? (_preferencesService = Mvx.IoCProvider.Resolve<IPreferencesService>());

        private static string _userFeatureBaseName = "UserFeature";

        /// <summary>
        /// Configure this ID for each user.
        /// </summary>
        /// <param name="userId">The user's ID</param>
        public static void SetUserFeatureAccess(int userId, string featureKey, bool enabled)
        {
            // For example, userId 7 and featureKey "Export" give "UserFeature:7:Export"; the date
            // is then stored under the same key plus ":date".
            var key = $"{_userFeatureBaseName}:{userId}:{featureKey}";
            Preferences.Set(key, enabled);

            SetUserFeatureAccessTimeout(userId, featureKey, DateTime.Now);
        }

        /// <summary>
        /// Get the value of a user specific setting.
        /// </summary>
        /// <param name="userId">The user's ID</param>
        /// <returns>Enabled or Disabled setting for the user.</returns>
        public static bool GetUserFeatureAccess(int userId, string featureKey)
        {
            var key = $"{_userFeatureBaseName}:{userId}:{featureKey}";

            // A flag that was never set reads as false.
            bool featureSetting = Preferences.Get(key, false);

            return featureSetting;
        }

        public static bool GetUserFeatureAccessTimeout(int userId, string featureKey, TimeSpan timeOut)
        {
            var key = $"{_userFeatureBaseName}:{userId}:{featureKey}:date";

            DateTime lastRequestDate = Preferences.Get(key, DateTime.MinValue);
            // Both sides are whole dates when the date was stored by the setter, so the span is a
            // whole number of days. With nothing stored, DateTime.MinValue makes the span huge and
            // the result true. A flag set three days ago gives true for a two-day timeout but
            // false for exactly three days, since the check is strict.
            return DateTime.Now.Date - lastRequestDate > timeOut;
        }

        private static void SetUserFeatureAccessTimeout(int userId, string featureKey, DateTime requestTime)
        {
            var key = $"{_userFeatureBaseName}:{userId}:{featureKey}:date";
            // Only the date part is kept; the time of day is dropped.
            Preferences.Set(key, requestTime.Date);
        }

    }
}
