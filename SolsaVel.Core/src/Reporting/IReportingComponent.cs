/*
 * Records exceptions, messages and breadcrumbs. A breadcrumb's category defaults to null and its
 * level defaults to Information.
 */
using Microsoft.Extensions.Logging;

namespace SolsaVel.Core.Reporting;

public interface IReportingComponent
{
    void CaptureException(Exception exception);
    void CaptureMessage(string message);
    void AddBreadcrumb(string message, string category = null,
        LogLevel logLevel = LogLevel.Information);
}
