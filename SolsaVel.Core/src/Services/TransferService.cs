using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BravaFen;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using SolsaVel.Core.Database.Models;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.Services.Models.Transfer;
using SolsaVel.Core.ViewModels.Transfer;

namespace SolsaVel.Core.Services
{
    /// <summary>
    /// Brings measurements in from files. An .mfile is 16 random bytes (129-254) then the
    /// measurement's JSON with 128 added to each byte; an .mzip holds .mfiles. Each measurement is
    /// handed to the measuring screen through ImportEvent, one at a time, and kept pending while no
    /// screen listens. A transfer zip is unpacked for ProcessTransferDataViewModel. A file of any
    /// other kind is refused with an InvalidDataException.
    /// </summary>
    public class TransferService : ITransferService
    {
        private const int HeaderLength = 16;
        private static readonly TimeSpan ImportProcessingTimeout = TimeSpan.FromSeconds(30);

        private readonly IFileService _fileService;
        private readonly IFileSystem _fileSystem;
        private readonly IMeasurementResultHandler _resultHandler;
        private readonly IMvxNavigationService _navigationService;
        private readonly List<TransferImportEventArgs> _pendingImports = new List<TransferImportEventArgs>();
        private string _pendingTransferDirectory;
        private bool _isMulti;
        private TaskCompletionSource<bool> _importProcessed;

        public event EventHandler<TransferImportProgressEventArgs> ImportStarted;
        public event EventHandler<TransferImportProgressEventArgs> ImportEnded;
        public event EventHandler<TransferImportEventArgs> ImportEvent;

        public bool PendingTransfer => _pendingTransferDirectory != null;
        public bool PendingImport => _pendingImports.Count > 0;
        public bool ImportInProgress { get; private set; }

        public TransferService(IFileService fileService, IFileSystem fileSystem, IMeasurementResultHandler resultHandler, IMvxNavigationService navigationService)
        {
            _fileService = fileService;
            _fileSystem = fileSystem;
            _resultHandler = resultHandler;
            _navigationService = navigationService;
        }

        public void NotifyImportStarting()
        {
            ImportInProgress = true;
            ImportStarted?.Invoke(this, new TransferImportProgressEventArgs(_isMulti));
        }

        public void NotifyImportEnded()
        {
            ImportInProgress = false;
            ImportEnded?.Invoke(this, new TransferImportProgressEventArgs(_isMulti));
            _isMulti = false;
        }

        public void ProcessImportCompleted() => _importProcessed?.TrySetResult(true);

        public async Task HandlePending()
        {
            if (PendingTransfer)
            {
                var directory = _pendingTransferDirectory;
                _pendingTransferDirectory = null;
                await ShowTransferViewModelForDirectory(directory);
            }

            if (PendingImport)
            {
                var pending = _pendingImports.ToList();
                _pendingImports.Clear();
                _isMulti = pending.Count > 1;
                NotifyImportStarting();
                foreach (var import in pending)
                    await Raise(import);
                NotifyImportEnded();
            }
        }

        public async Task UnzipTransfer(string zipPath, bool showViewModel)
        {
            var directory = Path.Combine(_fileSystem.ZIPCachePath, $"Transfer{DateTime.UtcNow.Ticks}");
            ZipFile.ExtractToDirectory(zipPath, directory, true);
            if (showViewModel)
                await ShowTransferViewModelForDirectory(directory);
            else
                _pendingTransferDirectory = directory;
        }

        public Task ShowTransferViewModelForDirectory(string dirPath) =>
            _navigationService.Navigate<ProcessTransferDataViewModel, string>(dirPath);

        public async Task HandleZipFileImport(string zipPath)
        {
            using var stream = File.OpenRead(zipPath);
            await HandleZipFileImport(stream);
        }

        /// <summary>
        /// Every .mfile in the archive is imported to be saved, in the folder its name starts with.
        /// </summary>
        public async Task HandleZipFileImport(Stream zipStream)
        {
            using var archive = new ZipArchive(zipStream, ZipArchiveMode.Read);
            var entries = archive.Entries.Where(x => x.Name.EndsWith(".mfile", StringComparison.OrdinalIgnoreCase)).ToList();
            if (entries.Count == 0)
                throw new InvalidDataException("The archive holds no measurement files");

            _isMulti = true;
            foreach (var entry in entries)
            {
                using var entryStream = entry.Open();
                using var memory = new MemoryStream();
                await entryStream.CopyToAsync(memory);
                await Import(memory.ToArray(), true, true);
            }
        }

        public async Task ImportFile(Stream fileStream, bool createFolder)
        {
            using var memory = new MemoryStream();
            await fileStream.CopyToAsync(memory);
            await ImportFile(memory.ToArray(), createFolder);
        }

        public Task ImportFile(byte[] data, bool createFolder) => Import(data, createFolder, false);

        /// <summary>
        /// While several files come in one by one, each is saved and cleared instead of shown.
        /// </summary>
        public bool ImportingMultiple { get => _isMulti; set => _isMulti = value; }

        public Task HandleSingleFileImport(byte[] data, bool createFolder) => Import(data, createFolder, _isMulti);

        /// <summary>
        /// Unpacks an .mzip into the ZIP cache, replacing the files a previous one left there.
        /// </summary>
        public bool UnzipMZIPFile(string zipPath)
        {
            try
            {
                Directory.CreateDirectory(_fileSystem.ZIPCachePath);
                foreach (var file in Directory.GetFiles(_fileSystem.ZIPCachePath))
                    File.Delete(file);
                ZipFile.ExtractToDirectory(zipPath, _fileSystem.ZIPCachePath, true);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Singleton.Warn(nameof(TransferService), $"Unzipping {zipPath} failed: {ex.Message}");
                return false;
            }
        }

        private async Task Import(byte[] data, bool createFolder, bool saveThenClear)
        {
            var file = ReadMFile(data);
            var name = file.Name ?? string.Empty;
            Grouping grouping = null;
            var folderEnd = name.LastIndexOf('\\');
            if (folderEnd >= 0)
            {
                if (createFolder)
                    grouping = await GetOrCreateGrouping(name.Substring(0, folderEnd));
                name = name.Substring(folderEnd + 1);
            }

            var measurement = new MeasurementLoadResult
            {
                Mode = file.Mode.ToMeasurementMode(),
                Background = file.BackgroundInformation,
                ViewInformation = file.ViewInformation,
                Grouping = grouping
            };
            var result = _resultHandler.GetResult(measurement.Mode, BravodexResult.Import(file.Result, string.Empty, file.Mode), false)
                ?? throw new InvalidDataException("The measurement file holds no points");
            var baseLayer = file.BaseLayer ?? new BravodexMeasurementFileLayer();
            result.Name = string.IsNullOrEmpty(baseLayer.Name) ? name : baseLayer.Name;
            (result.Visible, result.StickUsedInLayer, result.CutAndFillLevel, result.DepthLevel, result.LayerColour) =
                (baseLayer.Visible, baseLayer.StickUsed, baseLayer.CutAndFillLevel, baseLayer.DepthLevel, baseLayer.LayerColour);
            result.VolumeProjectionSelection = file.VolumeProjectionSelection ?? Settings.MeasurementModeOptionSettings.VolumeProjectionDefault;

            var layers = result.Result.GetSubLayers();
            for (int i = 0; i < (layers?.Count ?? 0); i++)
            {
                var saved = i < file.SubLayers?.Count ? file.SubLayers[i] : new BravodexMeasurementFileLayer { Name = string.Empty };
                var layer = _resultHandler.GetResult(layers[i].Mode.ToMeasurementMode(), layers[i], false);
                (layer.Name, layer.Visible, layer.StickUsedInLayer, layer.CutAndFillLevel, layer.DepthLevel, layer.LayerColour, layer.Anchor) =
                    (saved.Name, saved.Visible, saved.StickUsed, saved.CutAndFillLevel, saved.DepthLevel, saved.LayerColour, saved.Anchor);
                result.Layers.Add(layer);
            }
            result.OnResultLoaded(_resultHandler);
            measurement.Results.Add(result);
            measurement.ProcessTargetHits();

            Logger.Singleton.Info(nameof(TransferService), $"Imported '{name}' ({file.Mode})");
            await Raise(new TransferImportEventArgs(measurement, saveThenClear));
        }

        /// <summary>
        /// Decodes an .mfile; anything that is not one is refused.
        /// </summary>
        private static BravodexMeasurementFile ReadMFile(byte[] data)
        {
            if (data == null || data.Length <= HeaderLength || data.Take(HeaderLength).Any(x => x < 129 || x > 254))
                throw new InvalidDataException("Not a measurement file");

            var json = Encoding.UTF8.GetString(data.Skip(HeaderLength).Select(x => (byte)(x - 128)).ToArray());
            BravodexMeasurementFile file;
            try
            {
                file = JsonConvert.DeserializeObject<BravodexMeasurementFile>(json);
            }
            catch (JsonException ex)
            {
                throw new InvalidDataException("Unreadable measurement file", ex);
            }
            if (string.IsNullOrEmpty(file?.Result))
                throw new InvalidDataException("The measurement file holds no measurement");
            return file;
        }

        private async Task<Grouping> GetOrCreateGrouping(string name)
        {
            await _fileService.Initialize();
            var grouping = (await _fileService.GetAllGroupings()).FirstOrDefault(x => x.Name == name);
            if (grouping == null)
            {
                grouping = new Grouping { Name = name, CreatedAt = DateTime.UtcNow };
                await _fileService.SaveGrouping(grouping);
            }
            return grouping;
        }

        /// <summary>
        /// Waits until the listener reports the measurement processed, so imports arrive one by one.
        /// </summary>
        private async Task Raise(TransferImportEventArgs import)
        {
            var handler = ImportEvent;
            if (handler == null)
            {
                _pendingImports.Add(import);
                return;
            }

            _importProcessed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            handler(this, import);
            await Task.WhenAny(_importProcessed.Task, Task.Delay(ImportProcessingTimeout));
        }
    }
}
