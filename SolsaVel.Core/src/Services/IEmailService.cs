/*
 * Sends tell-a-friend and support emails. Support attachments are (filename, content) string
 * pairs.
 */
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.ViewModels.Settings;

namespace SolsaVel.Core.Services;

public interface IEmailService
{
    Task SendTellAFriendEmail();
    Task SendSupportEmail(SupportCategory category, string message, List<(string filename, string content)> attachments);
}
