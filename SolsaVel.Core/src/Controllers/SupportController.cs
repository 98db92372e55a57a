/*
 * Sends a support request through the support service when the device reports connectivity. When
 * offline, or when sending fails, it shows a dialog that can send the same category, message and
 * attachments by email. The returned value reflects only the online send.
 */
using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.ViewModels.Settings;

namespace SolsaVel.Core.Controllers;

public class SupportController : ISupportController
{
    IEmailService _emailService;
    ISupportService _supportService;
    IConnectivityService _connectivityService;
    IDialogService _dialogService;

    public SupportController(IEmailService emailService, ISupportService supportService, IConnectivityService connectivityService, IDialogService dialogService)
    {
        _emailService = emailService;
        _supportService = supportService;
        _connectivityService = connectivityService;
        _dialogService = dialogService;
    }

    /// <summary>
    /// Returns false whenever the online send did not happen or failed, even if the user then chose
    /// the email fallback. The dialog is awaited before returning.
    /// </summary>
    public async Task<bool> SendSupportRequest(SupportCategory category, string message, List<(string path, string type)> attachments, CancellationToken cancellationToken)
    {
        var sentSuccessfully = false;

        if (_connectivityService.IsConnected())
        {
            sentSuccessfully = await _supportService.SendSupportRequest(category, message, attachments, cancellationToken);
        }

        if (!sentSuccessfully)
        {
            await _dialogService.ShowConfirmationCancelAsync(
                Localisation.Support_Network_Error_Title,
                Localisation.Support_Network_Error_Message,
                Localisation.Support_Email_Fallback,
                Localisation.Cancel_key,
                DialogIcon.None,
                () => _emailService.SendSupportEmail(category, message, attachments),
                null,
                Orientation.Vertical,
                false,
                ButtonStyle.Positive);
        }

        return sentSuccessfully;
    }
}
