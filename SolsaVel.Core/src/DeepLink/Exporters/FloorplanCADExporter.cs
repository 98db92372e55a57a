/*
 * Exports a floor plan as CAD text in DWG or DXF, chosen by the subclass through IsDWG. Because
 * IsFloorplanExporter is true, the base routing sends calls that carry a floor plan here, and the
 * rest go to a new DefaultExporter. With a floor plan, the CAD library license is set on the main
 * thread and CadFloorplanExporter writes a file. That file is read back as text and added with its
 * title to the base status object. Any failure in the export is logged and reported as a
 * DeepLinkException.
 */
using SolsaVel.Core.DeepLink.Models;
using SolsaVel.Core.Exporters.CAD;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using SytaRia.Model.EventArgs;
using SytaRia.Model.Outputs;
using Newtonsoft.Json.Linq;
using WW;

namespace SolsaVel.Core.DeepLink.Exporters
{
    public abstract class FloorplanCADExporter : DeepLinkExporter
    {
        #region Protected -
        #region Constructors -
        protected FloorplanCADExporter(IFileSystem fileSystem,
                        IDateTimeService dateTimeService,
                        IMainThreadService mainThreadService)
        {
            _fileSystem = fileSystem;
            _dateTimeService = dateTimeService;
            _mainThreadService = mainThreadService;
        }
        #endregion
        #region Properties -
        public override bool IsFloorplanExporter => true;
        /// <summary>
        /// True selects DWG output; false turns on ExportDXF and the DXF_NEW format flag.
        /// </summary>
        public abstract bool IsDWG { get; } // either DWG or DXF
        #endregion
        #region Functions -
        /// <summary>
        /// Calls without a floor plan produce exactly the DefaultExporter JSON.
        /// </summary>
        public override Task<JObject> Export(MeasurementResult measurement) => new DefaultExporter().Export(measurement);

        public override async Task<JObject> Export(MeasurementResult measurement, FloorPlan floorPlan)
        {
            using var cadExporter = new CadFloorplanExporter(_fileSystem, _dateTimeService)
            {
                ExportDXF = !IsDWG
            };

            // measurement.Name is read here, before the try, so a null measurement throws without
            // being logged or wrapped.
            var settings = new ExportSettings
            {
                Measurement = measurement,
                FloorPlan = new FloorPlanEventArgs(floorPlan),
                Format = ExportFormat.Floorplan | (IsDWG ? ExportFormat.DWG : ExportFormat.DXF_NEW),
                MeasurementName = measurement.Name
            };

            try
            {
                // The license call is posted to the main thread, and it is skipped when no
                // main-thread service was given.
                _mainThreadService?.BeginInvokeOnMainThread(() => WWLicense.SetLicense("YOUR_WW_CAD_LICENSE_KEY"));

                var export = await cadExporter.ExportAsync(settings);
                // The exported file at export.Path is read back whole, and its text becomes the
                // "Data" value.
                var data = await System.IO.File.ReadAllTextAsync(export.Path);

                var result = GenerateBaseObject(measurement);
                result.Add("Title", export.Title);
                result.Add("Data", data);

                return result;
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(FloorplanCADExporter), "Error exporting API result to CAD -> " + ex.Message);
                Logger.Singleton.LogSilentException(ex);
                // The original exception is logged but not attached, so callers see only the error
                // code.
                throw new DeepLinkException(DeepLinkErrorCode.ExceptionOccured);
            }
        }
        #endregion
        #endregion

        #region Private -
        #region Fields -
        /// <summary>
        /// These services are injected through the constructor. The file system and date-time
        /// service go to CadFloorplanExporter, and the main-thread service may be null.
        /// </summary>
        private readonly IFileSystem _fileSystem;
        private readonly IDateTimeService _dateTimeService;
        private readonly IMainThreadService _mainThreadService;
        #endregion
        #endregion
    }


    /// <summary>
    /// Fixes IsDWG to true so the shared export writes DWG.
    /// </summary>
    public class FloorplanDWGExporter : FloorplanCADExporter
    {
        #region Public -
        #region Constructors -
        public FloorplanDWGExporter(IFileSystem fileSystem,
                                        IDateTimeService dateTimeService,
                                        IMainThreadService mainThreadService) : base(fileSystem, dateTimeService, mainThreadService)
        {
        }
        #endregion
        #region Properties -
        public override bool IsDWG => true;
        #endregion
        #endregion
    }

    /// <summary>
    /// Fixes IsDWG to false so the shared export writes DXF.
    /// </summary>
    public class FloorplanDXFExporter : FloorplanCADExporter
    {
        #region Public -
        #region Constructors -
        public FloorplanDXFExporter(IFileSystem fileSystem,
                                        IDateTimeService dateTimeService,
                                        IMainThreadService mainThreadService) : base(fileSystem, dateTimeService, mainThreadService)
        {
        }
        #endregion
        #region Properties -
        public override bool IsDWG => false;
        #endregion
        #endregion
    }
}
