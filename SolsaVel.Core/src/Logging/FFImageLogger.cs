/*
 * Adapts the image-loading library's logger interface to the app's Logger singleton, tagging debug
 * and error text with the "FFImageLoader" source.
 */
using System;
using FFImageLoading.Helpers;

namespace SolsaVel.Core.Logging
{
    public class FFImageLogger : IMiniLogger
    {
        public void Debug(string message) => Logger.Singleton.Debug("FFImageLoader", message);
        public void Error(string errorMessage) => Logger.Singleton.Error("FFImageLoader", errorMessage);
        /// <summary>
        /// The message text is dropped here, and only the exception is logged.
        /// </summary>
        public void Error(string errorMessage, Exception ex) => Logger.Singleton.LogException(ex);
    }
}
