/*
 * Base for logging sinks: subclasses supply Log, and this class turns an exception into one
 * multi-line Error entry and then flushes. An exception is written as its type, message and stack
 * trace, followed by the same three for each inner exception down the chain. The attachment
 * variant then adds one "key: value" line per dictionary entry. Level is only stored for callers
 * to compare against, because nothing in this class filters by it. Flush and FlushAsync do nothing
 * unless a subclass overrides them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Services;
using MvvmCross;

namespace SolsaVel.Core.Logging
{
    public abstract class BaseLoggingService : ILoggingService
    {

        private IDeviceInfoService? _deviceInfoService;
        private IAppVersionService? _versionService;

        public abstract void Log(TraceLevel level, string tag, string message, params object[] formats);
        
        public TraceLevel Level { get; set; }

        /// <summary>
        /// Resolved from the MvvmCross container on first read and cached, so later reads reuse the
        /// same instance.
        /// </summary>
        public IDeviceInfoService? DeviceInfo => _deviceInfoService ??= Mvx.IoCProvider!.Resolve<IDeviceInfoService>();

        public IAppVersionService? VersionService => _versionService ??= Mvx.IoCProvider!.Resolve<IAppVersionService>();

        public BaseLoggingService(TraceLevel level)
        {
            this.Level = level;
        }

        /// <summary>
        /// Behaves exactly like LogSilentException unless a subclass overrides one of the two.
        /// </summary>
        public virtual void LogException(Exception e)
        {
            LogSilentException(e);
        }

        public virtual void LogSilentException(Exception e)
        {
            try
            {
                StringBuilder fullException = new StringBuilder();

                
                fullException.Append(Environment.NewLine).Append(e.GetType());
                fullException.Append(Environment.NewLine).Append(e.Message);
                fullException.Append(Environment.NewLine).Append(e.StackTrace);
                
                for (var innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
                {
                    fullException.Append(Environment.NewLine).Append("---- Inner Exception");
                    fullException.Append(Environment.NewLine).Append(innerException.GetType());
                    fullException.Append(Environment.NewLine).Append(innerException.Message);
                    fullException.Append(Environment.NewLine).Append(innerException.StackTrace);
                }

                // The exception's Source is used as the tag and can be null. Log is called
                // directly, so this service's Level is not checked.
                Log(TraceLevel.Error, e.Source, fullException.ToString());
            }
            catch (Exception ex)
            {
                // Don't crash while catching an exception
            }
            finally
            {
                // Runs even when building or logging the text threw, so every exception report
                // ends with a flush of this service.
                Flush();
            }
        }

        public virtual void LogExceptionWithAttachment(Exception e, IDictionary<string, string> dictionary)
        {
            try
            {
                StringBuilder fullException = new StringBuilder();

                
                fullException.Append(Environment.NewLine).Append(e.GetType());
                fullException.Append(Environment.NewLine).Append(e.Message);
                fullException.Append(Environment.NewLine).Append(e.StackTrace);
                
                for (var innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
                {
                    fullException.Append(Environment.NewLine).Append("---- Inner Exception");
                    fullException.Append(Environment.NewLine).Append(innerException.GetType());
                    fullException.Append(Environment.NewLine).Append(innerException.Message);
                    fullException.Append(Environment.NewLine).Append(innerException.StackTrace);
                }

                // Attachments come after the whole inner-exception chain. A null dictionary throws
                // here, the catch swallows it, and nothing is logged.
                foreach (var pair in dictionary)
                {
                    fullException.Append(Environment.NewLine).Append(pair.Key + ": " + pair.Value);
                }

                Log(TraceLevel.Error, e.Source, fullException.ToString());
            }
            catch (Exception ex)
            {
                // Don't crash while catching an exception
            }
            finally
            {
                Flush();
            }
        }

        public virtual void Flush()
        {
        }

        public virtual Task FlushAsync(CancellationToken token) => Task.CompletedTask;
    }
}
