/*
 * One multipart file part: Data is sent under the field AssetName, with FileName as its file name.
 */
namespace SolsaVel.Core.WebApi.Models.RequestModels
{
    public class FileRequestModel
    {
        public string AssetName { get; set; }

        public string FileName { get; set; }

        public byte[] Data { get; set; }
    }
}
