namespace SolsaVel.Core.Services
{
    /// <summary>
    /// A false result does not say why sending failed. Pass a cancellable token so a slow upload
    /// can be abandoned.
    /// </summary>
    public interface ISupportService
    {
        /// <summary>
        /// Sends the supplied support information.
        /// </summary>
        /// <param name="category">The support category</param>
        /// <param name="message">The Details text</param>
        /// <param name="attachments">(logType, path) tuple enumeratable of paths to the files over 2MB - the method checks their size itself.</param>
        /// <returns></returns>
        Task<bool> SendSupportRequest(ViewModels.Settings.SupportCategory category, string message, List<(string path, string type)> attachments, CancellationToken cancellationToken);
    }
}
