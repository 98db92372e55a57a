/*
 * File-ribbon contract with a CanSave flag and asynchronous load, import, save and export
 * commands. Save defaults to SaveTypeEnum.Save with no loaded measurement, and multiExport
 * defaults to false.
 */
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.ViewModels.Measurement.Models;

namespace SolsaVel.Core.RibbonState;

public interface IRibbonFile : IRibbonViewModel
{
    #region Properties

    bool CanSave { get; }

    #endregion

    #region Command Methods

    Task OnLoadMeasurement();
    Task OnImportMeasurement();
    Task OnSaveMeasurement(SaveTypeEnum saveType = SaveTypeEnum.Save, MeasurementLoadResult loadedMeasurement = null);
    Task OnExportMeasurements(bool multiExport = false);

    #endregion

}
