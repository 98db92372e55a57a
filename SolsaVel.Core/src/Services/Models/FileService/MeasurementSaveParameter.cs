using System.Collections.Generic;
using SolsaVel.Core.Database.Models;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.ViewModels.Measurement.Models;
using static SolsaVel.Core.Settings.MeasurementModeOptionSettings;

namespace SolsaVel.Core.Services.Models.FileService
{
    /// <summary>
    /// Everything a save needs. Without a stored entry (a first save or Save As) it is a new file.
    /// </summary>
    public class MeasurementSaveParameter
    {
        public SaveTypeEnum SaveType { get; }
        public MeasurementMode Mode { get; }
        public string ResultDisplay { get; }
        public string CurrentName { get; }
        public List<MeasurementResult> Results { get; }
        public MeasurementResult BaseLayer { get; }
        public List<MeasurementResultLayer> Layers { get; }
        public MeasurementEntry DatabaseEntries { get; }
        public Grouping CurrentProject { get; }
        public BackgroundImage Background { get; }
        public ViewInformation ViewInformation { get; }
        public VolumeProjectionEnum? VolumeProjectionSelection { get; }
        public List<TargetPointInformation> TargetsStatus { get; }
        public FloorplanInformation FloorplanInformation { get; }

        public bool IsNewFile => DatabaseEntries?.MeasurementDto == null;

        public MeasurementSaveParameter(SaveTypeEnum saveType, MeasurementMode mode, string resultDisplay, string currentName,
            List<MeasurementResult> results, MeasurementResult baseLayer, List<MeasurementResultLayer> layers, MeasurementEntry databaseEntries,
            Grouping currentProject, BackgroundImage background, ViewInformation viewInformation, VolumeProjectionEnum? volumeProjectionSelection,
            List<TargetPointInformation> targetsStatus, FloorplanInformation floorplanInformation)
        {
            (SaveType, Mode, ResultDisplay, CurrentName, Results, BaseLayer, Layers) = (saveType, mode, resultDisplay, currentName, results, baseLayer, layers);
            (DatabaseEntries, CurrentProject, Background, ViewInformation, VolumeProjectionSelection, TargetsStatus, FloorplanInformation)
                = (databaseEntries, currentProject, background, viewInformation, volumeProjectionSelection, targetsStatus, floorplanInformation);
        }
    }
}
