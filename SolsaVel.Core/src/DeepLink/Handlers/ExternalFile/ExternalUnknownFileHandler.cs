/*
 * Opens a file of unknown kind by trying it as a ZIP first and falling back to the single-file
 * import if that fails. Both inner handlers are built through the IoC container in the constructor
 * and are disposed with this handler, so HandleAsync must not be called after Dispose.
 */
using System.Threading.Tasks;
using SolsaVel.Core.DeepLink.Models;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;
using MvvmCross;
using MvvmCross.Navigation;
using Newtonsoft.Json.Linq;

namespace SolsaVel.Core.DeepLink.Handlers.ExternalFile;

public class ExternalUnknownFileHandler : ExternalAssetHandler
{
    private readonly ITransferService _transferService;
    private ExternalFileHandler _fileHandler;
    private ExternalZipHandler _zipHandler;

    public ExternalUnknownFileHandler(IMvxNavigationService navigationService, ITransferService transferService) : base(navigationService)
    {
        _transferService = transferService;
        _fileHandler = Mvx.IoCProvider.IoCConstruct<ExternalFileHandler>();
        _zipHandler = Mvx.IoCProvider.IoCConstruct<ExternalZipHandler>();
    }

    public override void Dispose()
    {
        _fileHandler?.Dispose();
        _zipHandler?.Dispose();
        _fileHandler = null;
        _zipHandler = null;
    }

    public override async Task<JObject> HandleAsync(DeepLinkQuery query)
    {
        // We don't want the ZIP handler to terminate the import process, the fallback ExternalFileHandler will handle it instead in the event the ZIP handler fails
        _zipHandler.SendStopOnFail = false;
        Logger.Singleton.Info(nameof(ExternalUnknownFileHandler), $"Attempting to open {query.Data} as a ZIP...");
        var result = await _zipHandler.HandleAsync(query);
        if (_zipHandler.DidSucceed)
        {
            // The ZIP handler was told not to signal the end of the import, so this handler
            // signals it on success.
            _transferService.NotifyImportEnded();
            return result;
        }

        Logger.Singleton.Warn(nameof(ExternalUnknownFileHandler), $"Failed opening {query.Data} as a ZIP -> Trying File...");
        // The file handler navigates again and signals its own start and end, which closes the
        // import begun by the ZIP attempt.
        result = await _fileHandler.HandleAsync(query);
        return result;
    }
}
