/*
 * Keeps values in app Preferences instead of platform secure storage, encrypting each one with the
 * injected IEncryptionService and storing it under the key wrapped as "FALLBACK_{key}". Strings
 * are encrypted as they are, and any other type is first turned into JSON with Newtonsoft.Json.
 * Reads reverse this order: Preferences, then decrypt, then a string cast or JSON parse. Failures
 * are logged and returned as the error part of the result instead of being thrown, and every Task
 * returned has already completed.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using SolsaVel.Core.Logging;

using Newtonsoft.Json;
using SolsaVel.Core.Services.Interfaces;

using Microsoft.Maui.Storage;

using Task = System.Threading.Tasks.Task;

namespace SolsaVel.Core.Services.Essentials
{
    public class FallbackSecureStorageHandler : ISecureStorageHandler
    {
        private readonly IEncryptionService _encryptionService;
        /// <summary>
        /// Example: key "email" is stored as "FALLBACK_email", which keeps these entries apart from
        /// other Preferences keys.
        /// </summary>
        private static readonly string FALLBACK_KEY_FORMAT = "FALLBACK_{0}";

        /// <summary>
        /// Starts false and is not read by any method here, so this handler works regardless of its
        /// value.
        /// </summary>
        public bool IsActive { get; set; }

        public FallbackSecureStorageHandler(IEncryptionService encryptionService)
        {
            _encryptionService = encryptionService;
        }

        public (bool success, Exception error) TryRemoveSecureStorageValue(string key)
        {
            try
            {
                Logger.Singleton.Info(nameof(FallbackSecureStorageHandler), $"Removing {key} from storage");

                // Removing a key that is not present raises no exception, so this still returns
                // success.
                Preferences.Remove(string.Format(FALLBACK_KEY_FORMAT, key));
                return (true, null);
            }
            catch (Exception ex)
            {
                Logger.Singleton.Warn(nameof(FallbackSecureStorageHandler), $"Error while clearing {key} from storage -> {ex.Message}");
                Logger.Singleton.LogException(ex);
                return (false, ex);
            }
        }

        public Task<(T value, Exception error)> TryGetSecureStorageValue<T>(string key)
        {
            string serialisedObject;

            try
            {
                string encryptedResult = Preferences.Get(string.Format(FALLBACK_KEY_FORMAT, key), string.Empty);

                // A missing key returns default with a null error, so callers treat it as an empty
                // value, not a failure.
                if (string.IsNullOrEmpty(encryptedResult))
                {
                    Logger.Singleton.Warn(nameof(FallbackSecureStorageHandler), $"Requested key {key} is not present in fallback option");
                    return Task.FromResult((default(T), (Exception)null));
                }

                // Decryption sits inside the try so that a failure to decrypt is returned as the
                // error.
                serialisedObject = _encryptionService.Decrypt(encryptedResult);
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(FallbackSecureStorageHandler), $"Exception requesting {key} in Fallback Option -> {ex.Message}");
                Logger.Singleton.LogException(ex);
                return Task.FromResult((default(T), ex));
            }

            (T result, Exception error) = TryDeserialiseStorageValue<T>(key, serialisedObject);
            // The error here comes only from deserialising, since storage and decryption failures
            // have already returned.
            return Task.FromResult((result, error));
        }

        public Task<Exception> TrySetSecureStorageValue<T>(string key, T value)
        {
            try
            {
                // Strings skip JSON so "abc" is stored as abc rather than "\"abc\"", matching the
                // string branch used when reading.
                string serialisedObject = typeof(T) == typeof(string)
                    ? value as string
                    : JsonConvert.SerializeObject(value);

                string encryptedObject = _encryptionService.Encrypt(serialisedObject);

                // Encryption and storage happen inside the try, so either one failing comes back
                // as the returned exception.
                Preferences.Set(string.Format(FALLBACK_KEY_FORMAT, key), encryptedObject);
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(FallbackSecureStorageHandler), $"Exception setting {key} in Fallback Option -> {ex.Message}");
                Logger.Singleton.LogException(ex);
                return Task.FromResult(ex);
            }
            Logger.Singleton.Info(nameof(FallbackSecureStorageHandler), $"Set {key} in secure storage. Done!");
            return Task.FromResult((Exception)null);
        }

        /// <summary>
        /// An empty or null decrypted text gives default with no error, a string T gets the text
        /// unchanged, and any other T is parsed as JSON. A parse failure is returned as the error.
        /// </summary>
        private (T result, Exception error) TryDeserialiseStorageValue<T>(string key, string serializedObject)
        {
            try
            {
                if (string.IsNullOrEmpty(serializedObject))
                {
                    Logger.Singleton.Warn(nameof(FallbackSecureStorageHandler), $"Value for {key} is blank/empty");
                    return (default(T), null);
                }

                Logger.Singleton.Info(nameof(FallbackSecureStorageHandler), $"Value for {key} found.");

                // The cast through object is needed because T is not known to be string at compile
                // time.
                if (typeof(T) == typeof(string))
                    return ((T)(object)serializedObject, null);

                Logger.Singleton.Info(nameof(FallbackSecureStorageHandler), "Deserialising...");
                T result = !string.IsNullOrEmpty(serializedObject)
                    ? JsonConvert.DeserializeObject<T>(serializedObject)
                    : default;

                return (result, null);
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(FallbackSecureStorageHandler), $"Failed to deserialize result for {key}");
                Logger.Singleton.LogException(ex);
                return (default(T), ex);
            }
        }
    }
}
