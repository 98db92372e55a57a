/*
 * Data shapes for saving and transferring measurements. MeasurementTransferFile carries a mode as
 * text and its measurements as a string list. BravodexMeasurementFile holds a typed mode, one
 * result string, background and view information, a volume projection choice, a base layer with
 * sublayers, and serialisable target statuses. Its two constructors build it either from separate
 * values or from a MeasurementSaveInformation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravaFen;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib;
using WW.Math;
using WW.Math.Geometry;
using static SolsaVel.Core.Settings.MeasurementModeOptionSettings;
using MvvmCross;
using SytaRia.Model;

namespace SolsaVel.Core.Services.Models.Transfer
{
    public class MeasurementTransferFile
    {
        public string Name { get; set; }

        public DateTime Date { get; set; }

        public string Mode { get; set; }

        public string Result { get; set; }

        public List<string> Measurements { get; set; }
    }

    public class BravodexMeasurementFileLayer
    {
        public string Name { get; set; }

        public bool StickUsed { get; set; }

        public float CutAndFillLevel { get; set; }

        public float DepthLevel { get; set; }

        /// <summary>
        /// A layer starts visible unless a value is given.
        /// </summary>
        public bool Visible { get; set; } = true;

        public string LayerColour { get; set; }

        /// <summary>
        /// Nullable, so a layer may have no anchor.
        /// </summary>
        public Anchor? Anchor { get; set; }
    }

    public class BravodexMeasurementFile
    {
        public string Name { get; set; }

        public BravodexModes Mode { get; set; }

        public string Result { get; set; }

        public BackgroundImage BackgroundInformation { get; set; }
        
        public ViewInformation ViewInformation { get; set; }
        
        public VolumeProjectionEnum? VolumeProjectionSelection { get; set; }
        
        public BravodexMeasurementFileLayer BaseLayer { get; set; }
        
        /// <summary>
        /// Starts as an empty list, so items can be added without a null check; neither constructor
        /// assigns it. BaseLayer has no default and stays null unless set.
        /// </summary>
        public List<BravodexMeasurementFileLayer> SubLayers { get; set; } = new List<BravodexMeasurementFileLayer>();

        public List<SerialisableTargetPoint> TargetsStatus { get; set; }
        
        public BravodexMeasurementFile()
        { }
        
        public BravodexMeasurementFile(string name, BravodexModes mode, string result, BackgroundImage backgroundInformation = null, ViewInformation viewInfomation = null, VolumeProjectionEnum? volumeProjectionSelection = null, List<TargetPointInformation> targetStatus = null)
        {
            Name = name;
            Mode = mode;
            Result = result;
            BackgroundInformation = backgroundInformation;
            ViewInformation = viewInfomation;
            VolumeProjectionSelection = volumeProjectionSelection;
            // Each TargetPointInformation becomes a SerialisableTargetPoint. A null list stays
            // null, and an empty list gives an empty list.
            TargetsStatus = targetStatus?.Select(x => new SerialisableTargetPoint(x))?.ToList();
        }
        public BravodexMeasurementFile(string name, BravodexModes mode, MeasurementSaveInformation saveInformation)
        {
            Name = name;
            Mode = mode;
            // Only the first serialised result is kept; a null saveInformation or an empty result
            // list gives a null Result. This constructor sets no volume projection or target
            // statuses, so those stay null.
            Result = saveInformation?.SerialsedResults?.FirstOrDefault();
            BackgroundInformation = saveInformation?.Background;
            ViewInformation = saveInformation?.ViewInformation;
        }
    }
}
