/*
 * Imports a ZIP passed to the app: the zip provider unpacks the data to an output path, and the
 * transfer service imports from that path. Exceptions are logged and swallowed and the result is
 * always null, so DidSucceed is what reports the outcome of the last call. SendStopOnFail is true
 * by default and decides whether this handler signals the end of the import itself.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SolsaVel.Core.DeepLink.Models;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;
using MvvmCross.Navigation;
using Newtonsoft.Json.Linq;

namespace SolsaVel.Core.DeepLink.Handlers.ExternalFile;

public class ExternalZipHandler : ExternalAssetHandler
{
    private readonly ITransferService _transferService;
    private readonly IExternalZipProvider _externalZipProvider;

    public ExternalZipHandler(ITransferService transferService, IExternalZipProvider externalZipProvider, IMvxNavigationService navigationService) : base(navigationService)
    {
        _transferService = transferService;
        _externalZipProvider = externalZipProvider;
        SendStopOnFail = true;
    }

    public bool DidSucceed { get; private set; }
    public bool SendStopOnFail { get; set; }

    public override async Task<JObject> HandleAsync(DeepLinkQuery query)
    {
        try
        {
            // This is reset first so that a failure in any later step leaves DidSucceed false for
            // this call, rather than keeping a value from an earlier one.
            DidSucceed = false;
            await base.HandleAsync(query);
            _transferService.NotifyImportStarting();

            // Unzip ZIP file
            var outputFile = await (_externalZipProvider?.GetData(query.Data) ?? Task.FromResult(string.Empty));
            if (string.IsNullOrEmpty(outputFile))
                throw new ArgumentException("Output file path from unpacking zip is null or empty");

            // Process MZip
            Logger.Singleton.Info(nameof(ExternalZipHandler), "ZIP processed natively, starting transfer service import");
            await _transferService.HandleZipFileImport(outputFile);
            Logger.Singleton.Info(nameof(ExternalZipHandler), "ZIP processing completed");
            DidSucceed = true;
        }
        catch (InvalidDataException)
        {
            // The data is treated as not being a ZIP, so this is logged as a warning only, without
            // the silent exception report.
            Logger.Singleton.Warn(nameof(ExternalZipHandler), "InvalidDataException when trying to open as a ZIP -> Likely not a ZIP!");
        }
        catch (Exception ex)
        {
            Logger.Singleton.Error(nameof(ExternalZipHandler), $"Error trying to handle external file as MZip -> {ex.Message}");
            Logger.Singleton.LogSilentException(ex);
        }
        finally
        {
            Logger.Singleton.Info(nameof(ExternalZipHandler), "ZIP Handler finished");
            _externalZipProvider?.CleanUp();
            // When the flag is true, the end is signalled after a success as well as after a
            // failure.
            if (SendStopOnFail) _transferService.NotifyImportEnded();
        }
        return null;
    }
}
