namespace SolsaVel.Core.Services.Models.FileService
{
    // This enum determines whether the file that the user is loading in for 'Setting out' is a CSV or CAD file.
    // If it's a file that doesn't match the accepted formats, set it as unknown
    public enum SettingOutFileType
    {
        /// <summary>
        /// Csv is zero, so a default value reads as Csv, not Unknown.
        /// </summary>
        Csv, Cad, Unknown
    }
}
