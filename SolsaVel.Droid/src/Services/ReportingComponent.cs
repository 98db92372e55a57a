// The head's crash reporting (a reporting SDK on a phone): nothing is sent; exceptions, messages and breadcrumbs go to the app's log.
using System;
using Microsoft.Extensions.Logging;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Reporting;

namespace SolsaVel.Droid.Services
{
    public class ReportingComponent : IReportingComponent
    {
        public void CaptureException(Exception exception) => Logger.Singleton.LogSilentException(exception);
        public void CaptureMessage(string message) => Logger.Singleton.Info(nameof(ReportingComponent), message);
        public void AddBreadcrumb(string message, string category = null, LogLevel logLevel = LogLevel.Information) => Logger.Singleton.Trace(category ?? nameof(ReportingComponent), message);
    }
}
