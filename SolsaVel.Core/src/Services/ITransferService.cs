/*
 * Imports transferred measurement data from ZIP paths, streams or byte arrays, unzipping archives
 * and optionally showing a transfer view. Progress is raised through ImportStarted, ImportEnded
 * and ImportEvent. PendingTransfer, PendingImport and ImportInProgress expose the import state as
 * read-only flags. HandlePending, NotifyImportStarting, NotifyImportEnded and
 * ProcessImportCompleted take no arguments.
 */
using System.IO.Compression;
using System.Text.Json;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Essentials;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SurfaceMesh;

namespace SolsaVel.Core.Services
{
    public interface ITransferService
    {
        event EventHandler<TransferImportProgressEventArgs> ImportStarted;
        event EventHandler<TransferImportProgressEventArgs> ImportEnded;
        event EventHandler<TransferImportEventArgs> ImportEvent;

        bool PendingTransfer { get; }
        bool PendingImport { get; }
        bool ImportInProgress { get; }

        void NotifyImportStarting();
        void NotifyImportEnded();

        void ProcessImportCompleted();

        Task HandlePending();

        Task UnzipTransfer(string zipPath, bool showViewModel);

        Task ShowTransferViewModelForDirectory(string dirPath);

        Task HandleZipFileImport(string zipPath);

        Task HandleZipFileImport(Stream zipStream);

        Task ImportFile(Stream fileStream, bool createFolder);

        Task ImportFile(byte[] data, bool createFolder);

        /// <summary>
        /// Unlike the other state flags, callers can set this one.
        /// </summary>
        bool ImportingMultiple { get; set; }

        /// <summary>
        /// This is the only unzip call that is synchronous, and it returns a bool.
        /// </summary>
        bool UnzipMZIPFile(string zipPath);

        Task HandleSingleFileImport(byte[] data, bool createFolder);
    }
}
