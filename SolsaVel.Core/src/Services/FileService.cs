/*
 * Persists measurements, their groupings, autosaves and debug data by combining database rows with
 * .mmf files written under the storage path. A save writes a Measurement row through the database,
 * then serialises the results to a file named after the row's ID and renders a thumbnail. A load
 * reads that row's layer JSON and the matching file, then rebuilds MeasurementResult objects
 * through the result handler. Initialize must run first: it creates the storage folder,
 * initialises the database and sets the flag that most other public methods check, throwing
 * AccessViolationException while it is unset. The autosave methods and
 * MoveOrphanedMeasurementsToDefault call Initialize themselves instead of throwing.
 */
using SolsaVel.Core.Database.Data;
using SolsaVel.Core.Database.Models;
using SolsaVel.Core.Exporters;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.Services.Models.Transfer;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.ViewModels.Measurement.Models;
using SytaRia.Model;
using Measurement = SolsaVel.Core.Database.Models.Measurement;
using BravaFen;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SolsaVel.Core.Services;
/// <summary>
/// Holds no measurement data of its own; every read and write goes to the injected database or to
/// files under IFileSystem.StoragePath, so separate instances see the same data.
/// </summary>
public class FileService : IFileService
{
    private readonly IBravodexDatabase _database;
    private readonly IMeasurementResultHandler _resultHandler;
    private readonly IFileSystem _fileSystem;
    private readonly IAnalyticsService _analyticsService;
    private readonly IDateTimeService _dateTimeService;
    private readonly IPreferencesService _preferencesService;
    private readonly IDialogService _dialogService;
    private readonly IDeviceInfoService _deviceInfoService;
    private readonly IExportBitmapHandler _bitmapHandler;
    private readonly IImageCacheService _imageCacheService;

    /// <summary>
    /// Used only by AutosaveMeasurement, to produce the summary string stored on the autosave row.
    /// </summary>
    private readonly Converters.BravodexResultToTextConverter _resultTextConverter = new();
    /// <summary>
    /// Set by the first Initialize call and never cleared; methods that touch the database check it
    /// and throw while it is still false.
    /// </summary>
    private bool _initialised = false;

    public FileService(
        IBravodexDatabase database,
        IMeasurementResultHandler resultHandler,
        IFileSystem fileSystem,
        IAnalyticsService analyticsService,
        IDateTimeService dateTimeService,
        IPreferencesService preferencesService,
        IDialogService dialogService,
        IDeviceInfoService deviceInfoService,
        IExportBitmapHandler bitmapHandler,
        IImageCacheService imageCacheService)
    {
        _database = database;
        _resultHandler = resultHandler;
        _fileSystem = fileSystem;
        _analyticsService = analyticsService;
        _dateTimeService = dateTimeService;
        _preferencesService = preferencesService;
        _dialogService = dialogService;
        _deviceInfoService = deviceInfoService;
        _bitmapHandler = bitmapHandler;
        _imageCacheService = imageCacheService;
    }

    /// <summary>
    /// The storage folder is created before anything else, because every .mmf write and read below
    /// combines its file name with StoragePath. The flag is set before the database task is
    /// returned, so only the first call starts database initialisation. Later calls get a completed
    /// task, so callers that need the database ready must await the first call's task.
    /// </summary>
    public Task Initialize()
    {
        if (!_initialised)
        {
            _initialised = true;

            // Application could fail if directory is missing
            if (!System.IO.Directory.Exists(_fileSystem.StoragePath))
            {
                System.IO.Directory.CreateDirectory(_fileSystem.StoragePath);
            }

            return _database.Initialize();
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Calls Initialize itself and then moves each entry whose Grouping came back null from
    /// GetAllFiles into the group named "Default". When there are no measurements at all, it still
    /// creates that group, so an empty database ends up with a Default group.
    /// </summary>
    public async Task MoveOrphanedMeasurementsToDefault()
    {
        await Initialize();

        var allFiles = await GetAllFiles();
        // This is a deferred query over the list. It is enumerated once by Count() and again by
        // the foreach loop below.
        var allFilesWithoutAGroup = allFiles?.Where(x => x.Grouping == null);

        // GetAllFiles returns an empty list rather than null, so this branch is the empty-database
        // case, where GetDefaultGroup creates the group if it is missing.
        if (allFiles?.Count() == 0)
            await GetDefaultGroup();

        if (allFilesWithoutAGroup?.Count() > 0)
        {
            // The moves below start only after the user dismisses this OK dialog.
            await _dialogService.ShowOkAsync(Localisation.Check_Measurement_Projects_Dialog_Title,
                                   Localisation.Check_Measurement_Projects_Dialog_Body,
                                   DialogIcon.None,
                                   Orientation.Vertical,
                                   false);
            // The group is fetched once and reused for every move. Each MoveMeasurement call
            // writes its own row update.
            var defaultGroup = await GetDefaultGroup();
            foreach (var file in allFilesWithoutAGroup)
                await MoveMeasurement(new MeasurementLoadItem(file), defaultGroup);
        }
    }

    /// <summary>
    /// Looks up the group by the exact, case-sensitive name "Default". If none exists, it creates
    /// one stamped with the current UTC time and saves it. The returned object is the one passed to
    /// SaveGrouping, so its ID is whatever that save leaves on it.
    /// </summary>
    private async Task<Grouping> GetDefaultGroup()
    {
        var allGroups = await GetAllGroupings();
        Grouping defaultGroup = allGroups?.FirstOrDefault(x => x.Name == "Default");

        if (defaultGroup == null)
        {
            var date = _dateTimeService.UtcNow;
            defaultGroup = new Grouping
            {
                Name = "Default",
                CreatedAt = date
            };
            await SaveGrouping(defaultGroup);
        }
        return defaultGroup;
    }

    /// <summary>
    /// Wraps each measurement row in a MeasurementEntry and resolves its grouping with one database
    /// query per measurement that has a grouping ID. Entries without an ID keep a null Grouping.
    /// Returns an empty list, never null, when the database returns null or no rows.
    /// </summary>
    public async Task<List<MeasurementEntry>> GetAllFiles()
    {
        if (!_initialised)
            throw new AccessViolationException("GetAllFiles call but Database not initialised");

        var measurements = await _database.GetAllMeasurementsAsync();
        if (measurements?.Count > 0 == true)
        {
            var results = measurements.Select(x => new MeasurementEntry { MeasurementDto = x }).ToList();
            foreach (var measurement in results)
            {
                if (measurement.MeasurementDto.Grouping != null)
                {
                    // The null check above means GetValueOrDefault always yields the stored ID
                    // here.
                    measurement.Grouping = await _database.GetGroupingAsync(measurement.MeasurementDto.Grouping.GetValueOrDefault());
                }
            }
            return results;
        }

        return new List<MeasurementEntry>();
    }

    /// <summary>
    /// Unlike GetAllFiles, this fills only MeasurementDto; the Grouping of each returned entry
    /// stays unresolved.
    /// </summary>
    public async Task<List<MeasurementEntry>> GetAllFilesInGrouping(Grouping grouping)
    {
        if (!_initialised)
            throw new AccessViolationException("GetAllFiles call but Database not initialised");

        var measurements = await _database.GetAllMeasurementsInGroupingAsync(grouping);
        if (measurements?.Count > 0 == true)
            return measurements.Select(x => new MeasurementEntry { MeasurementDto = x }).ToList();

        return new List<MeasurementEntry>();
    }

    /// <summary>
    /// Returns raw database rows rather than MeasurementEntry wrappers, so callers get no resolved
    /// grouping.
    /// </summary>
    public async Task<List<Measurement>> GetLastSavedFiles(int count)
    {
        if (!_initialised)
            throw new AccessViolationException($"GetLastSavedFiles with count {count} call but Database not initialised");

        return await _database.GetLastSavedMeasurementsAsync(count);
    }

    /// <summary>
    /// Stores a measurement that arrives already exported as a list of strings. Only draw modes are
    /// accepted; for any other mode nothing is saved and null is returned. The row is always
    /// inserted with ID null, and both CreatedAt and LastModified take the supplied createdAt
    /// instead of the current time.
    /// </summary>
    public async Task<MeasurementEntry> SaveTransfer(string name, MeasurementMode mode, DateTime createdAt, List<string> exportedResults, string resultString, Grouping grouping)
    {
        if (!_initialised)
            throw new AccessViolationException("Save call but Database not initialised");

        if (BravodexModesHelper.IsDrawMode(mode))
        {
            var dto = new Measurement
            {
                ID = null,
                CreatedAt = createdAt,
                LastModified = createdAt,
                Name = name,
                Mode = mode.ToString(),
                Result = resultString,
                Grouping = grouping?.ID
            };

            // Only a positive count counts as success. On zero, no file or thumbnail is written,
            // but the entry is still returned to the caller.
            var insert = await _database.SaveMeasurementAsync(dto);

            if (insert > 0)
            {
                // The file name uses dto.ID as it stands after SaveMeasurementAsync returns, so
                // the file lines up with the row that Load later reads.
                string filename = $"{dto.ID}.mmf";
                using (var sw = new StreamWriter(Path.Combine(_fileSystem.StoragePath, filename)))
                {
                    // Writes a bare JSON list of strings rather than a MeasurementSaveInformation
                    // object; ReadMFile reads this layout through its list fallback.
                    await sw.WriteAsync(JsonConvert.SerializeObject(exportedResults));
                }

                // Only the first exported string is turned back into a result, and only for the
                // thumbnail. Its sub-layers are added visible with empty names, matching the
                // defaults BuildLoadResult uses when no saved layer entries exist.
                string modeStr = exportedResults?.FirstOrDefault();
                if (string.IsNullOrEmpty(modeStr) == false)
                {
                    var bravodexResult = BravodexResult.Import(modeStr, string.Empty, mode.ToBravodexMode());
                    var result = _resultHandler.GetResult(mode, bravodexResult, false);
                    result.Name = string.Empty;
                    result.Visible = true;

                    var layers = bravodexResult.GetSubLayers();
                    if (layers != null)
                    {
                        for (int i = 0; i < layers.Count; i++)
                        {
                            var layer = _resultHandler.GetResult(layers[i].Mode.ToMeasurementMode(), layers[i], false);
                            layer.Visible = true;
                            layer.Name = string.Empty;
                            result.Layers.Add(layer);
                        }
                    }
                    // OnResultLoaded runs only after all layers are attached, as on the load path,
                    // so the thumbnail is drawn from the complete result.
                    result.OnResultLoaded(_resultHandler);

                    await GenerateThumbnail(dto.ID.ToString(), result);
                }
            }

            return new MeasurementEntry
            {
                MeasurementDto = dto,
                Grouping = grouping
            };
        }
        return null;
    }

    /// <summary>
    /// Builds a thumbnail under the given key (a measurement ID or "AutoSave") through a
    /// ThumbnailExporter that is disposed when the method ends. Returns true only when the exporter
    /// reports a non-blank path. Any exception is logged silently and becomes false, so a thumbnail
    /// failure never aborts the save that called it.
    /// </summary>
    private async Task<bool> GenerateThumbnail(string name, MeasurementResult measurementResult)
    {
        if (string.IsNullOrEmpty(name) || measurementResult == null)
            return false;

        try
        {
            using var thumbnailExporter = new ThumbnailExporter(_fileSystem, _bitmapHandler, _deviceInfoService, _imageCacheService);
            var result = await thumbnailExporter.GenerateThumbnail(name, measurementResult);
            if (!string.IsNullOrWhiteSpace(result?.Path))
                return true;
        }
        catch (Exception ex)
        {
            Logger.Singleton.Error(nameof(FileService), $"Failed to generate Thumbnail for {name} - {ex.Message}");
            Logger.Singleton.LogSilentException(ex);
        }
        return false;
    }

    /// <summary>
    /// Saves an editor's state in three steps: a row carrying layer metadata as JSON, then the .mmf
    /// file in the MeasurementSaveInformation layout, then a thumbnail of the first result. Returns
    /// null when result is null; otherwise it returns the entry even if the database write did not
    /// succeed.
    /// </summary>
    public async Task<MeasurementEntry> Save(string name, MeasurementSaveParameter result, Grouping grouping)
    {
        // The timer starts before any work, so the logged duration covers the lookup, the database
        // save, the file write and the thumbnail.
        var watch = Stopwatch.StartNew();

        if (!_initialised)
            throw new AccessViolationException("Save call but Database not initialised");

        if (result != null)
        {
            // isNewFile is true only when the caller marks the file as not new and a row with that
            // ID still exists. In that case the existing row is overwritten and keeps its
            // CreatedAt and LastOpened. Example: if IsNewFile is false but GetMeasurementAsync
            // returns null for that ID, the save becomes an insert with ID null and a fresh
            // CreatedAt.
            bool isNewFile = result?.IsNewFile == false && (await _database.GetMeasurementAsync(result.DatabaseEntries.MeasurementDto.ID.GetValueOrDefault()) != null);

            var date = _dateTimeService.UtcNow;
            // The name is trimmed only for inserted rows; an overwritten row keeps the name
            // exactly as passed in.
            var dto = new Measurement
            {
                ID = isNewFile ? result.DatabaseEntries.MeasurementDto.ID : null,
                CreatedAt = isNewFile ? result.DatabaseEntries.MeasurementDto.CreatedAt : date,
                LastModified = date,
                LastOpened = isNewFile ? result.DatabaseEntries.MeasurementDto.LastOpened : date,
                Name = isNewFile ? name : name?.Trim(),
                Result = result.ResultDisplay,
                Mode = result.Mode.ToString(),
                Grouping = grouping?.ID,
                HasBackground = result.Background?.Image != null,
                BaseLayerJson = JsonConvert.SerializeObject(new BravodexMeasurementFileLayer
                {
                    Name = result.BaseLayer?.Name,
                    Visible = result.BaseLayer?.Visible ?? true,
                    StickUsed = result.BaseLayer?.StickUsedInLayer ?? false,
                    CutAndFillLevel = result.BaseLayer?.CutAndFillLevel ?? 0,
                    DepthLevel = result.BaseLayer?.DepthLevel ?? 0,
                    LayerColour = result.BaseLayer?.LayerColour
                }),
                SubLayersJson = JsonConvert.SerializeObject(result.Layers?.Select(x => new BravodexMeasurementFileLayer
                {
                    Name = x.Name,
                    Visible = x.Visible,
                    StickUsed = x.StickUsedInLayer,
                    CutAndFillLevel = x.CutAndFillLevel,
                    DepthLevel = x.DepthLevel,
                    LayerColour = x.LayerColour,
                    Anchor = x.Anchor
                }).ToList())
            };

            var insert = await _database.SaveMeasurementAsync(dto);

            if (insert > 0)
            {
                // Writes one string per result, in the order BuildLoadResult later imports them. A
                // result with no inner Result adds a null entry.
                var exportedResults = new List<string>();
                foreach (var entry in result.Results)
                    exportedResults.Add(entry.Result?.Export(string.Empty));

                // Version is written as 1 on every save made here. Files written as bare string
                // lists carry no version and go through the fallback in ReadMFile.
                var save = new MeasurementSaveInformation
                {
                    Version = 1,
                    SerialsedResults = exportedResults,
                    Background = result.Background,
                    ViewInformation = result.ViewInformation,
                    VolumeProjectionSelection = result.VolumeProjectionSelection,
                    FloorplanInformation = result.FloorplanInformation
                };

                string measurementFilename = $"{dto.ID}.mmf";

                // This replaces any existing file for the same ID, so overwriting a row also
                // replaces its data file.
                using (var sw = new StreamWriter(Path.Combine(_fileSystem.StoragePath, measurementFilename)))
                {
                    string data = JsonConvert.SerializeObject(save);
                    await sw.WriteAsync(data);
                }

                var measurementResult = result.Results?.FirstOrDefault();
                if (measurementResult != null)
                {
                    // The saved view is copied onto the first result before rendering, so the
                    // thumbnail shows that view.
                    measurementResult.ViewInformation = result.ViewInformation;
                    await GenerateThumbnail(dto.ID.ToString(), measurementResult);
                }
            }

            // The event is tracked whether or not the database write succeeded. FirstSaveProperty
            // is the negation of isNewFile, so it is true for inserts.
            _analyticsService.Track(AnalyticsConstants.UserEvents.FileSavedEvent,
                                    (AnalyticsConstants.Properties.NameProperty, name),
                                    (AnalyticsConstants.Properties.ViewProperty, result?.Results?.FirstOrDefault()?.Result?.ProjectionMode.ToString() ?? "Unknown"),
                                    (AnalyticsConstants.Properties.FirstSaveProperty, !isNewFile),
                                    (AnalyticsConstants.Properties.SavedAsCopy, result?.SaveType.HasFlag(SaveTypeEnum.AsCopy) ?? false),
                                    (AnalyticsConstants.Properties.SavedFromPrompt, result?.SaveType.HasFlag(SaveTypeEnum.ViaPrompt) ?? false));

            watch.Stop();
            Logger.Singleton.Info(nameof(FileService), $"Saving took {watch.ElapsedMilliseconds} milliseconds.");

            return new MeasurementEntry
            {
                MeasurementDto = dto,
                Grouping = grouping
            };
        }

        return null;
    }

    /// <summary>
    /// Rebuilds the row from the loaded entry and changes only the trimmed name and LastModified.
    /// Every other column is copied so the save does not blank it. The .mmf file is keyed by ID, so
    /// it needs no rename. Returns true, and tracks a rename event, only when the database reports
    /// a positive count.
    /// </summary>
    public async Task<bool> RenameMeasurement(MeasurementLoadItem existing, string filename)
    {
        if (!_initialised)
            throw new AccessViolationException("RenameMeasurement call but Database not initialised");

        var date = _dateTimeService.UtcNow;
        var dbo = new Measurement
        {
            ID = existing.Measurement.MeasurementDto.ID,
            CreatedAt = existing.Measurement.MeasurementDto.CreatedAt,
            LastOpened = existing.Measurement.MeasurementDto.LastOpened,
            LastModified = date,
            Name = filename.Trim(),
            Result = existing.Measurement.MeasurementDto.Result,
            Mode = existing.Measurement.MeasurementDto.Mode,
            Grouping = existing.Measurement.MeasurementDto.Grouping,
            HasBackground = existing.Measurement.MeasurementDto.HasBackground,
            BaseLayerJson = existing.Measurement.MeasurementDto.BaseLayerJson,
            SubLayersJson = existing.Measurement.MeasurementDto.SubLayersJson
        };

        var save = await _database.SaveMeasurementAsync(dbo);

        if (save > 0)
        {
            _analyticsService.Track(AnalyticsConstants.UserEvents.RenamedFileEvent);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the same copy-and-save pattern as RenameMeasurement but replaces the grouping ID. A
    /// null grouping stores a null ID, which leaves the measurement for
    /// MoveOrphanedMeasurementsToDefault to pick up. No analytics event is tracked here.
    /// </summary>
    public async Task<bool> MoveMeasurement(MeasurementLoadItem existing, Grouping grouping)
    {
        if (!_initialised)
            throw new AccessViolationException("MoveMeasurement call but Database not initialised");

        var date = _dateTimeService.UtcNow;
        var dbo = new Measurement
        {
            ID = existing.Measurement.MeasurementDto.ID,
            CreatedAt = existing.Measurement.MeasurementDto.CreatedAt,
            LastOpened = existing.Measurement.MeasurementDto.LastOpened,
            LastModified = date,
            Name = existing.Measurement.MeasurementDto.Name,
            Result = existing.Measurement.MeasurementDto.Result,
            Mode = existing.Measurement.MeasurementDto.Mode,
            HasBackground = existing.Measurement.MeasurementDto.HasBackground,
            Grouping = grouping?.ID,
            BaseLayerJson = existing.Measurement.MeasurementDto.BaseLayerJson,
            SubLayersJson = existing.Measurement.MeasurementDto.SubLayersJson
        };

        var save = await _database.SaveMeasurementAsync(dbo);

        if (save > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Rebuilds the result from the row's layer JSON and its .mmf file, then writes the row back.
    /// On failure, the ID is stored in preferences under "LastSavedMeasurementFailedToOpen", and
    /// the failed value (possibly null) is returned without touching the database.
    /// </summary>
    public async Task<LoadResult> Load(MeasurementEntry measurement, bool isExporting = false)
    {
        var watch = Stopwatch.StartNew();

        if (!_initialised)
            throw new AccessViolationException("Load call but Database not initialised");

        var loaded = await BuildLoadResult(measurement.MeasurementDto.Mode, measurement.MeasurementDto.ID.ToString(), measurement.MeasurementDto.BaseLayerJson, measurement.MeasurementDto.SubLayersJson);

        if (loaded?.Result == null)
        {
            Logger.Singleton.Error(nameof(FileService), $"Failed loading measurement {measurement?.MeasurementDto?.Name} with ID {measurement?.MeasurementDto?.ID}");
            if (measurement.MeasurementDto?.ID != null)
                _preferencesService.Set("LastSavedMeasurementFailedToOpen", measurement.MeasurementDto.ID);
            return loaded;
        }

        // Update to display thumbnail images if they still exist
        measurement.MeasurementDto.HasBackground = loaded.Result.Background?.Image != null;

        // Finally update the database entry
        if (!isExporting)
            measurement.MeasurementDto.LastOpened = _dateTimeService.UtcNow;
        // The row is saved during export too, but then only HasBackground can have changed,
        // because LastOpened is left as it was.
        await _database.SaveMeasurementAsync(measurement.MeasurementDto);

        // Return combined result with the dto the result loaded from
        loaded.Result.DatabaseEntries = measurement;
        loaded.Result.Grouping = measurement.Grouping;
        watch.Stop();

        Logger.Singleton.Info(nameof(FileService), $"Loading {measurement?.MeasurementDto?.Name} took {watch.ElapsedMilliseconds} milliseconds.");

        return loaded;
    }

    /// <summary>
    /// Shared by Load and the autosave restore. It parses the mode, reads the .mmf file named by
    /// the given key, decodes the layer JSON, and imports each serialised string into a
    /// MeasurementResult with its sub-layers. Returns null when the file cannot be read or decoded,
    /// or when any step of the rebuild throws.
    /// </summary>
    private async Task<LoadResult> BuildLoadResult(string modeStr, string name, string baseLayersJson, string subLayersJson)
    {
        var result = new MeasurementLoadResult();

        // If the string does not parse, result.Mode keeps its default value, and the imports below
        // use that mode.
        if (Enum.TryParse<MeasurementMode>(modeStr, out var mode))
            result.Mode = mode;

        var saveResult = await ReadMFile(name);
        if (saveResult == null)
            return null;

        BravodexMeasurementFileLayer baseLayer;
        List<BravodexMeasurementFileLayer> subLayers;
        // If either deserialisation throws, both fall back to fresh defaults, so a broken
        // base-layer string also discards otherwise valid sub-layer settings.
        try
        {
            baseLayer = JsonConvert.DeserializeObject<BravodexMeasurementFileLayer>(baseLayersJson);
            subLayers = JsonConvert.DeserializeObject<List<BravodexMeasurementFileLayer>>(subLayersJson);
        }
        catch (Exception)
        {
            baseLayer = new BravodexMeasurementFileLayer();
            subLayers = new List<BravodexMeasurementFileLayer>();
        }

        try
        {
            result.Results = new List<MeasurementResult>();
            // Files that carry no projection selection, such as bare string lists, get the
            // settings default.
            MeasurementModeOptionSettings.VolumeProjectionEnum volumeProjectionSelection = saveResult.VolumeProjectionSelection ?? MeasurementModeOptionSettings.VolumeProjectionDefault;
            foreach (var entry in saveResult.SerialsedResults)
            {
                // Each serialised string becomes its own result, and all of them take the same
                // base-layer settings below.
                var bravodexResult = BravodexResult.Import(entry, string.Empty, result.Mode.ToBravodexMode());
                var measurementResult = _resultHandler.GetResult(result.Mode, bravodexResult, false);

                // Hack to migrate to multi-layer setup - either 0 = most recent stick
                measurementResult.Name = baseLayer.Name;
                measurementResult.Visible = baseLayer.Visible;
                measurementResult.StickUsedInLayer = baseLayer.StickUsed;
                measurementResult.CutAndFillLevel = baseLayer.CutAndFillLevel;
                measurementResult.DepthLevel = baseLayer.DepthLevel;
                measurementResult.LayerColour = baseLayer.LayerColour;

                // Set Options
                measurementResult.VolumeProjectionSelection = volumeProjectionSelection;
                measurementResult.FloorplanInformation = saveResult.FloorplanInformation;

                var layers = bravodexResult.GetSubLayers();
                if (layers != null)
                {
                    // Saved sub-layer settings are matched to imported layers by index. Example:
                    // with three imported layers and two saved entries, layers 0 and 1 take their
                    // saved values, and layer 2 gets visible, an empty name, no stick, zero
                    // levels, and null colour and anchor.
                    for (int i = 0; i < layers.Count; i++)
                    {
                        var layer = _resultHandler.GetResult(layers[i].Mode.ToMeasurementMode(), layers[i], false);
                        layer.Visible = i < subLayers.Count ? subLayers[i].Visible : true;
                        layer.Name = i < subLayers.Count ? subLayers[i].Name : string.Empty;
                        layer.StickUsedInLayer = i < subLayers.Count ? subLayers[i].StickUsed : false;
                        layer.CutAndFillLevel = i < subLayers.Count ? subLayers[i].CutAndFillLevel : 0;
                        layer.DepthLevel = i < subLayers.Count ? subLayers[i].DepthLevel : 0;
                        layer.LayerColour = i < subLayers.Count ? subLayers[i].LayerColour : null;
                        layer.Anchor = i < subLayers.Count ? subLayers[i].Anchor : null;
                        measurementResult.Layers.Add(layer);
                    }
                }

                // This runs after the base-layer values are copied above and may overwrite the two
                // levels with values taken from the sub-layers.
                Migrate(measurementResult, baseLayer, subLayers);
                measurementResult.OnResultLoaded(_resultHandler);
                result.Results.Add(measurementResult);
                // Background and view information belong to the whole file, so each pass sets them
                // to the same values.
                result.Background = saveResult.Background;
                result.ViewInformation = saveResult.ViewInformation;

                // Called once per imported result, after that result has been added to the list.
                result.ProcessTargetHits();
            }
        }
        catch (Exception ex)
        {
            Logger.Singleton.Error(nameof(FileService), $"Loading measurements -> {ex.Message}");
            Logger.Singleton.LogSilentException(ex);
            return null;
        }

        return new LoadResult(result);
    }

    /// <summary>
    /// Treats a base-layer level of zero as unset, so the first sub-layer with a non-zero value
    /// supplies it instead. Example: a base DepthLevel of 0 with sub-layer depths 0, 2.5 and 4
    /// gives 2.5, while a base value of 1 stays 1. If every value is zero, or subLayers is null,
    /// the level stays 0. The two levels are resolved independently of each other.
    /// </summary>
    private void Migrate(MeasurementResult measurementResult, BravodexMeasurementFileLayer baseLayer, List<BravodexMeasurementFileLayer> subLayers)
    {
        // Migrate to take most up to date depth from sublayers
        var depthLevel = baseLayer.DepthLevel;
        if (depthLevel == 0)
            depthLevel = subLayers?.FirstOrDefault(x => x.DepthLevel != 0)?.DepthLevel ?? 0;

        var cutAndFillLevel = baseLayer.CutAndFillLevel;
        if (cutAndFillLevel == 0)
            cutAndFillLevel = subLayers?.FirstOrDefault(x => x.CutAndFillLevel != 0)?.CutAndFillLevel ?? 0;

        measurementResult.CutAndFillLevel = cutAndFillLevel;
        measurementResult.DepthLevel = depthLevel;
    }

    /// <summary>
    /// Reads the .mmf file for the given key from the storage path and accepts two layouts: a
    /// MeasurementSaveInformation object as written by Save, or a bare JSON list of strings as
    /// written by SaveTransfer and AutosaveMeasurement. Returns null when the file cannot be read
    /// or neither layout parses. Errors are logged, not thrown.
    /// </summary>
    public async Task<MeasurementSaveInformation> ReadMFile(string name)
    {
        string data = string.Empty;
        try
        {
            string fname = $"{name}.mmf";
            using StreamReader sw = new(Path.Combine(_fileSystem.StoragePath, fname));
            data = await sw.ReadToEndAsync();
        }
        catch (Exception ex)
        {
            Logger.Singleton.Error(nameof(FileService), $"Reading MMF file {name}.mmf-> {ex.Message}");
            Logger.Singleton.LogSilentException(ex);
            return null;
        }

        MeasurementSaveInformation saveResult;
        try
        {
            // A JSON array makes this object deserialisation throw, and that is what routes
            // list-only files to the fallback below.
            saveResult = JsonConvert.DeserializeObject<MeasurementSaveInformation>(data);
        }
        catch (Exception)
        {
            try
            {
                var encryptedResults = JsonConvert.DeserializeObject<List<string>>(data);
                // Only the result strings are set; the other properties keep their defaults, and
                // BuildLoadResult falls back to the settings default for the projection selection.
                saveResult = new MeasurementSaveInformation
                {
                    SerialsedResults = encryptedResults
                };
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(FileService), $"Failed deserialising {name}.mmf -> {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
                return null;
            }
        }

        return saveResult;
    }

    /// <summary>
    /// This and the grouping, archive and debug methods below pass straight through to the database
    /// after checking the initialisation flag.
    /// </summary>
    public Task<List<Grouping>> GetAllGroupings()
    {
        if (!_initialised)
            throw new AccessViolationException("GetAllGroupings call but Database not initialised");

        return _database.GetAllGroupingsAsync();
    }

    public Task<int> SaveGrouping(Grouping data)
    {
        if (!_initialised)
            throw new AccessViolationException("SaveGrouping call but Database not initialised");

        return _database.SaveGroupingAsync(data);
    }

    public async Task<bool> RenameGrouping(GroupingLoadItem existing, string name)
    {
        if (!_initialised)
            throw new AccessViolationException("RenameGrouping call but Database not initialised");

        // Copies ID, creation date, parent and colour, so the save changes only the trimmed name.
        // Like RenameMeasurement, it returns true and tracks an event only on a positive count.
        var dbo = new Grouping
        {
            ID = existing.Grouping.ID,
            CreatedAt = existing.Grouping.CreatedAt,
            Name = name.Trim(),
            Parent = existing.Grouping.Parent,
            Color = existing.Grouping.Color
        };

        var save = await _database.SaveGroupingAsync(dbo);

        if (save > 0)
        {
            _analyticsService.Track(AnalyticsConstants.UserEvents.RenamedFolderEvent);
            return true;
        }

        return false;
    }

    /// <summary>
    /// The call goes to ArchiveGroupingAsync rather than to a delete call on the database.
    /// </summary>
    public Task<int> DeleteGrouping(Grouping data)
    {
        if (!_initialised)
            throw new AccessViolationException("DeleteGrouping call but Database not initialised");

        return _database.ArchiveGroupingAsync(data);
    }

    /// <summary>
    /// This likewise goes to ArchiveMeasurementAsync; the measurement's .mmf file and thumbnail are
    /// not touched here.
    /// </summary>
    public Task<int> DeleteMeasurement(Measurement measurement)
    {
        if (!_initialised)
            throw new AccessViolationException("DeleteMeasurement call but Database not initialised");

        return _database.ArchiveMeasurementAsync(measurement);
    }

    public Task<int> GetRestoreFilesCount()
    {
        if (!_initialised)
            throw new AccessViolationException("GetStoreFilesCount call but Database not initialised");

        return _database.GetArchivedDataCountAsync();
    }

    /// <summary>
    /// Returns the counts reported by the database as a tuple of measurements and groupings.
    /// </summary>
    public Task<(int measurements, int groupings)> RestoreFiles()
    {
        if (!_initialised)
            throw new AccessViolationException("RestoreFiles call but Database not initialised");

        return _database.RestoreArchivedDataAsync();
    }

    public Task<(int measurements, int groupings)> DeleteArchivedFiles()
    {
        if (!_initialised)
            throw new AccessViolationException("DeleteArchivedFiles call but Database not initialised");

        return _database.DeleteArchivedDataAsync();
    }

    /// <summary>
    /// Writes one result's raw export string, not a JSON list, to the fixed file "temp.mmf",
    /// replacing any earlier temp file. Returns the path on success. Returns an empty string when
    /// there is no result, when the export is empty, or when writing throws. It touches no
    /// database, so it does not check the initialisation flag.
    /// </summary>
    public string SaveMeasurementToTempFile(MeasurementResult result)
    {
        try
        {
            if (result?.Result != null)
            {
                var exportString = result.Result.Export(string.Empty);
                var path = Path.Combine(_fileSystem.StoragePath, "temp.mmf");
                if (!string.IsNullOrEmpty(exportString))
                {
                    File.WriteAllText(path, exportString);
                    return path;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Singleton.Error(nameof(FileService), $"Error saving Temp File measurement");
            Logger.Singleton.LogException(ex);
        }
        return string.Empty;
    }

    /// <summary>
    /// Counterpart of SaveMeasurementToTempFile: it reads the raw export string and imports it
    /// directly with the given mode, so it does not handle the list or object layouts that
    /// ReadMFile reads. Returns null for an empty path, an empty file or any exception.
    /// </summary>
    public BravodexResult LoadMeasurementFromTempFile(string path, MeasurementMode mode)
    {
        if (string.IsNullOrEmpty(path) == false)
        {
            try
            {
                var data = File.ReadAllText(path);
                if (string.IsNullOrEmpty(data))
                    return null;

                var measurement = BravodexResult.Import(data, string.Empty, mode.ToBravodexMode());
                return measurement;
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(FileService), $"Error loading Temp File measurement");
                Logger.Singleton.LogSilentException(ex);
            }
        }
        return null;
    }

    /// <summary>
    /// Debug data goes straight to the database; no .mmf file is involved.
    /// </summary>
    public Task<int> SaveDebugMeasurementData(DebugMeasurement data)
    {
        if (!_initialised)
            throw new AccessViolationException("SaveDebugMeasurementData call but Database not initialised");

        return _database.AddDebugMeasurementDataAsync(data);
    }

    public Task<List<DebugMeasurement>> GetAllDebugMeasurementData()
    {
        if (!_initialised)
            throw new AccessViolationException("GetAllDebugMeasurementData call but Database not initialised");

        return _database.GetAllDebugMeasurementsAsync();
    }

    /// <summary>
    /// Initialises on demand instead of throwing. It then writes the result as a one-element string
    /// list to "AutoSave.mmf" and updates a single autosave row. Any exception is logged and
    /// swallowed, so autosave failures never reach the caller.
    /// </summary>
    public async Task AutosaveMeasurement(MeasurementResult result, ViewInformation viewInformation)
    {
        if (!_initialised)
            await Initialize();

        try
        {
            if (result?.Result != null)
            {
                // An autosave is always stored under the same name and overwritten on each save
                string name = "AutoSave";
                var serialisedResults = new List<string>
                {
                    result.Result.Export(string.Empty)
                };

                // Save the filename to reference from the database for MFile location
                string path = Path.Combine(_fileSystem.StoragePath, $"{name}.mmf");
                using (var sw = new StreamWriter(path))
                {
                    await sw.WriteAsync(JsonConvert.SerializeObject(serialisedResults));
                }

                var currentAutoSaves = await _database.GetAutoSaveMeasurementsAsync();
                // Reusing the first existing row keeps one autosave record when one already
                // exists. A new row is created only when the database returns none.
                var autosave = currentAutoSaves.Count > 0 ? currentAutoSaves[0] : new AutoSaveMeasurement();
                autosave.Name = name;
                autosave.Date = _dateTimeService.UtcNow;
                autosave.Mode = result.Mode.ToString();
                autosave.Result = _resultTextConverter.Convert(result, true).SummaryString;
                // Only name and visibility are stored for each layer, so on restore the levels,
                // stick, colour and anchor take the defaults of BravodexMeasurementFileLayer.
                autosave.BaseLayerJson = JsonConvert.SerializeObject(new BravodexMeasurementFileLayer
                {
                    Name = result?.Name,
                    Visible = result?.Visible ?? false
                });
                autosave.SubLayersJson =
                    JsonConvert.SerializeObject(result.Layers?.Select(x => new BravodexMeasurementFileLayer
                    {
                        Name = x.Name,
                        Visible = x.Visible
                    }).ToList());

                await _database.SaveAutoSaveMeasurementAsync(autosave);

                // The thumbnail uses the key "AutoSave", the same key as the file.
                result.ViewInformation = viewInformation;
                await GenerateThumbnail(name, result);
            }
        }
        catch (Exception ex)
        {
            Logger.Singleton.Error(nameof(FileService), $"Error saving AutoSave");
            Logger.Singleton.LogException(ex);
        }
    }

    public Task<List<AutoSaveMeasurement>> GetAllAutosaveMeasurements()
    {
        if (!_initialised)
            throw new AccessViolationException("GetAllAutosaveMeasurements call but Database not initialised");

        return _database.GetAutoSaveMeasurementsAsync();
    }

    /// <summary>
    /// Restores the first row the database returns, which is the same row AutosaveMeasurement
    /// reuses. Returns null when no autosave exists.
    /// </summary>
    public async Task<LoadResult> RestoreLastAutosaveMeasurement()
    {
        if (!_initialised)
            await Initialize();

        var currentAutoSaves = await _database.GetAutoSaveMeasurementsAsync();
        if (currentAutoSaves == null || !currentAutoSaves.Any())
            return null;

        var autosave = currentAutoSaves.FirstOrDefault();
        if (autosave == null)
            return null;

        var result = await RestoreAutosaveMeasurement(autosave);
        return result;
    }

    /// <summary>
    /// Unlike RestoreLastAutosaveMeasurement, this neither checks nor runs Initialize. The row's
    /// Name is used as the file key, so the stored "AutoSave" name leads to "AutoSave.mmf". Unlike
    /// Load, it writes nothing back to the database and sets no failure preference.
    /// </summary>
    public async Task<LoadResult> RestoreAutosaveMeasurement(AutoSaveMeasurement autosave)
    {
        var result = await BuildLoadResult(autosave?.Mode, autosave?.Name, autosave?.BaseLayerJson, autosave?.SubLayersJson);
        if (result?.Result == null)
        {
            Logger.Singleton.Error(nameof(FileService), $"Failed restoring AutoSave measurement");
            return null;
        }
        return result;
    }
}
