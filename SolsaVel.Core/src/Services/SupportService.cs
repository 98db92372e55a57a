/*
 * Builds a support ticket from a category, free text and file attachments, sends it through the
 * support API and returns whether the response reported success. The ticket text is a plain-text
 * header followed by the message between separator lines. The header holds the platform and app
 * version, the signed-in user's name and email when a user is present, and the help category.
 * Every attachment is read fully into memory before the request is sent.
 */
using SolsaVel.Core.Controllers;
using SolsaVel.Core.ViewModels.Settings;
using SolsaVel.Core.WebApi.Models.RequestModels;
using SolsaVel.Core.WebApi.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVel.Core.Services
{
    public class SupportService : ISupportService
    {
        private ISupportApi _supportApi;
        private readonly IDialogService _dialogService;
        private readonly IUserAccountController _accountController;
        private readonly IAppVersionService _appVersionService;


        public SupportService(ISupportApi supportApi, IUserAccountController accountController, IAppVersionService appVersionService, IDialogService dialogService)
        {
            _supportApi = supportApi;
            _dialogService = dialogService;
            _accountController = accountController;
            _appVersionService = appVersionService;
        }

        /// <summary>
        /// Attachments are read in list order with File.ReadAllBytes; a missing or unreadable file
        /// throws here, before any ticket is sent.
        /// </summary>
        public async Task<bool> SendSupportRequest(SupportCategory category, string message, List<(string path, string type)> attachments, CancellationToken cancellationToken)
        {
            var supportRequest = new RaiseSupportRequestModel();
            supportRequest.Attachments = new List<FileRequestModel>();
            supportRequest.AttachmentCount = attachments.Count();
            supportRequest.RequestText = GenerateSupportBody(category, message);

            foreach (var attachment in attachments)
            {
                // Only the file name part of the path is sent, so a path ending in Export/plan.pdf
                // gives plan.pdf for both the asset name and the file name.
                var fileName = new FileInfo(attachment.path);

                var data = File.ReadAllBytes(attachment.path);
                var fileModel = new FileRequestModel
                {
                    AssetName = fileName.Name,
                    FileName = fileName.Name,
                    Data = data,
                };
                supportRequest.Attachments.Add(fileModel);
            }

            // Only the response's success flag is passed back to the caller.
            var response = await _supportApi.RaiseSupportTicket(supportRequest, cancellationToken);
            return response.WasSuccessful;
        }

        private string GenerateSupportBody(SupportCategory category, string message)
        {
            // None and Other both read as Other, and any category not listed falls back to its
            // enum name.
            var categoryName = category switch
            {
                SupportCategory.Accuracy => "Accuracy",
                SupportCategory.Device => "Bravodex ONE device",
                SupportCategory.Export => "Exporting measurements",
                SupportCategory.Measurement => "Last Measurement",
                SupportCategory.Subscription => "Subscription",
                SupportCategory.Suggestion => "Suggestion",
                SupportCategory.None => "Other",
                SupportCategory.Other => "Other",
                _ => category.ToString(),
            };

            var body = string.Empty;
            body += $"Bravodex: {Microsoft.Maui.Devices.DeviceInfo.Platform} {_appVersionService.GetVersionString()}";
            body += "\r\n";
            // Without a user, the version line's line break is followed directly by another, which
            // leaves a blank line before the category line.
            if (_accountController.CurrentUser != null)
            {
                body += $"User: {_accountController.CurrentUser.Name}";
                body += "\r\n";
                body += $"Email: {_accountController.CurrentUser.Email}";
            }
            body += "\r\n";
            body += $"Needs help with: {categoryName}";
            body += "\r\n";
            body += "\r\n";
            // Separator lines frame the user's message so it stands apart from the generated
            // header.
            body += "========================";
            body += "\r\n";
            body += message;
            body += "\r\n";
            body += "========================";
            body += "\r\n";
            body += "\r\n";

            return body;
        }
    }
}
