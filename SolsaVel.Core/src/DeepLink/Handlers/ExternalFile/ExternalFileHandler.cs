/*
 * Imports a single file handed over by the platform. After the base navigation it signals that the
 * import is starting, reads the bytes through the external file provider and passes them to the
 * transfer service. Any exception is logged and swallowed, the end of the import is always
 * signalled in finally, and the result is always null.
 */
using System;
using System.Threading.Tasks;
using SolsaVel.Core.DeepLink.Models;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;
using MvvmCross.Navigation;
using Newtonsoft.Json.Linq;

namespace SolsaVel.Core.DeepLink.Handlers.ExternalFile;

public class ExternalFileHandler : ExternalAssetHandler
{
    private readonly ITransferService _transferService;
    private readonly IExternalFileProvider _externalFileProvider;

    public ExternalFileHandler(ITransferService transferService, IExternalFileProvider externalFileProvider, IMvxNavigationService navigationService) : base(navigationService)
    {
        _transferService = transferService;
        _externalFileProvider = externalFileProvider;
    }

    public override async Task<JObject> HandleAsync(DeepLinkQuery query)
    {
        try
        {
            await base.HandleAsync(query);
            _transferService.NotifyImportStarting();

            // Get File
            var byteArr = _externalFileProvider?.GetData(query.Data);
            
            // Process MFile
            Logger.Singleton.Info(nameof(ExternalFileHandler), "File processed natively, starting transfer service import");
            await _transferService.ImportFile(byteArr, false);
            Logger.Singleton.Info(nameof(ExternalFileHandler), "File processing completed");
        }
        catch (Exception ex)
        {
            Logger.Singleton.Error(nameof(ExternalFileHandler), $"Error trying to handle external MFile -> {ex.Message}");
            Logger.Singleton.LogSilentException(ex);
        }
        finally
        {
            // This runs even when an exception occurred before NotifyImportStarting, so the end
            // can be signalled without a matching start.
            _transferService.NotifyImportEnded();
            Logger.Singleton.Info(nameof(ExternalFileHandler), "File Handler finished");            
        }
        return null;
    }
}
