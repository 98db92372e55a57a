// Stands in for OneSignalSDK.DotNet (push notifications): accepts the calls and sends nothing.
using System.Threading.Tasks;

namespace OneSignalSDK.DotNet
{
    public class NotificationsManager
    {
        /// <summary>No push service here, so permission is never granted.</summary>
        public Task<bool> RequestPermissionAsync(bool fallbackToSettings) => Task.FromResult(false);
    }

    public class UserManager
    {
        public void AddEmail(string email) { }
        public void AddTag(string key, string value) { }
    }

    public static class OneSignal
    {
        public static NotificationsManager Notifications { get; } = new NotificationsManager();
        public static UserManager User { get; } = new UserManager();
        public static void Initialize(string appId) { }
        public static void Login(string externalId) { }
        public static void Logout() { }
    }
}
