/*
 * Wraps the platform SecureStorage behind the same tuple-returning contract as the
 * Preferences-based handler. Any exception raised by the platform storage sets IsActive to false,
 * and from then on every call returns a SecureStorageNotSupportedException without touching
 * storage. Strings are stored as they are and other types as JSON. A missing or empty value comes
 * back as default with a null error, so only real failures carry an exception.
 */
using System;
using System.Threading.Tasks;
using SolsaVel.Core.Logging;
using Newtonsoft.Json;

using Microsoft.Maui.Storage;
using Task = System.Threading.Tasks.Task;

namespace SolsaVel.Core.Services.Essentials
{
    /// <summary>
    /// Returned, not thrown, by an inactive handler, so a caller sees an error and can switch to
    /// another store.
    /// </summary>
    public class SecureStorageNotSupportedException : Exception
    {
        public SecureStorageNotSupportedException() : base("Secure Storage not supported") { }
    }

    public class SecureStorageHandler : ISecureStorageHandler
    {
        /// <summary>
        /// Starts true, and is set false here on any storage exception or externally by
        /// SecureStorageService's setup check.
        /// </summary>
        public bool IsActive { get; set; } = true;

        public (bool success, Exception error) TryRemoveSecureStorageValue(string key)
        {
            // Once deactivated, the handler never retries the platform storage for as long as this
            // instance lives.
            if (!IsActive)
                return (false, new SecureStorageNotSupportedException());

            try
            {
                Logger.Singleton.Info(nameof(SecureStorageHandler), $"Removing {key} from secure storage");
                // A key that is absent gives false with a null error, so the caller gets success
                // false and is not told to try elsewhere.
                bool result = SecureStorage.Remove(key);
                return (result, (Exception)null);
            }
            catch (Exception ex)
            {
                // A single failed remove disables get and set as well, because all three check the
                // same flag.
                IsActive = false;
                Logger.Singleton.Warn(nameof(SecureStorageHandler), $"Error while clearing {key} from secure storage -> {ex.Message}");
                Logger.Singleton.LogException(ex);
                return (false, ex);
            }
        }

        public async Task<(T value, Exception error)> TryGetSecureStorageValue<T>(string key)
        {
            if (!IsActive)
                return (default(T), new SecureStorageNotSupportedException());

            string serializedObject;
            try
            {
                Logger.Singleton.Info(nameof(SecureStorageHandler), $"Fetching {key} from secure storage");
                // A missing key yields null here, which the deserialise step turns into default
                // with no error.
                serializedObject = await SecureStorage.GetAsync(key);
            }
            catch (Exception ex)
            {
                IsActive = false;
                Logger.Singleton.Warn(nameof(SecureStorageHandler), $"Exception requesting {key} from SecureStorage -> {ex.Message}");
                Logger.Singleton.LogException(ex);
                return (default(T), ex);
            }

            return TryDeserialiseStorageValue<T>(key, serializedObject);
        }

        public async Task<Exception> TrySetSecureStorageValue<T>(string key, T value)
        {
            if (!IsActive)
                return new SecureStorageNotSupportedException();

            // Serialising happens outside the try, so a JSON exception ends the returned task as
            // faulted instead of being returned, and it leaves IsActive unchanged.
            string serializedObject = typeof(T) == typeof(string)
                ? value as string
                : JsonConvert.SerializeObject(value);

            try
            {
                Logger.Singleton.Info(nameof(SecureStorageHandler), $"Setting {key} in secure storage");
                await SecureStorage.SetAsync(key, serializedObject);
            }
            catch (Exception ex)
            {
                IsActive = false;
                Logger.Singleton.Warn(nameof(SecureStorageHandler), $"Exception setting {key} in SecureStorage -> {ex.Message}");
                Logger.Singleton.LogException(ex);
                return ex;
            }
            Logger.Singleton.Info(nameof(SecureStorageHandler), $"Set {key} in secure storage. Done!");
            return null;
        }

        /// <summary>
        /// A parse failure is returned as the error but leaves IsActive true, since the storage
        /// itself worked.
        /// </summary>
        private (T result, Exception error) TryDeserialiseStorageValue<T>(string key, string serializedObject)
        {
            try
            {
                if (string.IsNullOrEmpty(serializedObject))
                {
                    Logger.Singleton.Warn(nameof(SecureStorageHandler), $"Value for {key} is blank/empty");
                    return (default(T), null);
                }

                Logger.Singleton.Info(nameof(SecureStorageHandler), $"Value for {key} found.");

                if (typeof(T) == typeof(string))
                    return ((T)(object)serializedObject, null);

                Logger.Singleton.Info(nameof(SecureStorageHandler), "Deserialising...");
                T result = !string.IsNullOrEmpty(serializedObject)
                    ? JsonConvert.DeserializeObject<T>(serializedObject)
                    : default;

                return (result, null);
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(SecureStorageHandler), $"Failed to deserialize result for {key}");
                Logger.Singleton.LogException(ex);
                return (default(T), ex);
            }
        }
    }
}
