/*
 * Messenger message pairing an export format with the files it covers; PreviewPdfViewModel
 * publishes one with PDF when the user confirms export from its preview.
 */
using System.Collections.Generic;
using SolsaVel.Core.Services.Models.Export;
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.ViewModels.Export
{
    public class ExportStartMessage : MvxMessage
    {
        public ExportFormatResult Format;
        public List<ExportParameters> Files;

        public ExportStartMessage(object sender, ExportFormatResult format, List<ExportParameters> files)
            : base(sender)
        {
            Format = format;
            Files = files;
        }
    }
}
