/*
 * Support text with attachments. AttachmentCount is set on its own and is not derived from
 * Attachments.
 */
using System.Collections.Generic;

namespace SolsaVel.Core.WebApi.Models.RequestModels
{
    public class RaiseSupportRequestModel
    {
        public string RequestText { get; set; }
        public int AttachmentCount { get; set; }
        public IList<FileRequestModel> Attachments { get; set; }

    }
}
