using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Settings;

namespace SolsaVel.Core.Services;

/// <summary>
/// Composes e-mails in the user's mail app. A device without one, or a failure, is told to the user
/// in a dialog.
/// </summary>
public class EmailService : IEmailService
{
    private readonly IDialogService _dialogService;

    public EmailService(IDialogService dialogService)
    {
        _dialogService = dialogService;
    }

    public Task SendTellAFriendEmail() =>
        Compose(new EmailMessage { Subject = Localisation.TellFriend_Share, Body = Localisation.TellFriend_ShareText },
            Localisation.Send_TellAFriend_Email_Dialog_Unsupported_Title, Localisation.Send_TellAFriend_Email_Dialog_Unsupported_Body,
            Localisation.Send_TellAFriend_Email_Dialog_Failed_Title, Localisation.Send_TellAFriend_Email_Dialog_Failed_Body);

    /// <summary>
    /// Each attachment's first value is the path of the file to attach.
    /// </summary>
    public Task SendSupportEmail(SupportCategory category, string message, List<(string filename, string content)> attachments) =>
        Compose(new EmailMessage
            {
                Subject = Localisation.Send_Support_Email_Subject,
                Body = $"{category}\r\n\r\n{message}",
                To = new List<string> { Localisation.Url_Support_Email },
                Attachments = attachments?.Select(x => new EmailAttachment(x.filename)).ToList() ?? new List<EmailAttachment>()
            },
            Localisation.Send_Support_Email_Dialog_Unsupported_Title, Localisation.Send_Support_Email_Dialog_Unsupported_Body,
            Localisation.Send_Support_Email_Dialog_Failed_Title, Localisation.Send_Support_Email_Dialog_Failed_Body);

    private async Task Compose(EmailMessage message, string unsupportedTitle, string unsupportedBody, string failedTitle, string failedBody)
    {
        try
        {
            await Email.ComposeAsync(message);
        }
        catch (FeatureNotSupportedException)
        {
            await _dialogService.ShowOkAsync(unsupportedTitle, unsupportedBody);
        }
        catch (Exception ex)
        {
            Logger.Singleton.LogSilentException(ex);
            await _dialogService.ShowOkAsync(failedTitle, failedBody);
        }
    }
}
