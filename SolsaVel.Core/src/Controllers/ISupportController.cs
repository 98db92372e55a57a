/*
 * Contract that sends a support message in a category, with attachments given as path and type
 * pairs.
 */
using SolsaVel.Core.ViewModels.Settings;

namespace SolsaVel.Core.Controllers;

public interface ISupportController
{
    Task<bool> SendSupportRequest(SupportCategory category, string message, List<(string path, string type)> attachments, CancellationToken cancellationToken);
}
