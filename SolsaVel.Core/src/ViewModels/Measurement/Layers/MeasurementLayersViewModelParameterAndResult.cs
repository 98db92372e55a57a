/*
 * Plain data passed into and out of a layers screen: the parameter carries a measurement result
 * and two background flags, and the result carries add, export and layout flags, an exported layer
 * number and a visibility-change flag.
 */
using SolsaVel.Core.GarneRio.Models;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace SolsaVel.Core.ViewModels.Measurement.Layers;

public class MeasurementLayersViewModelParameter
{
    public MeasurementResult MeasurementResult { get; set; }
    
    public bool HasBackground { get; set; }
    
    public bool BackgroundVisible { get; set; }
}

public class MeasurementLayersViewModelResult
{
    public bool AddLayer { get; set; }
    
    public bool ExportLayer { get; set; }
    
    public bool LayoutLayer { get; set; }
    
    public int ExportedLayer { get; set; }
    
    public bool LayerVisibilityChanges { get; set; }
}
