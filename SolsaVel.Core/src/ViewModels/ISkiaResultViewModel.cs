/*
 * Read-only state of a result view: the current result, selected indices, display and mode flags,
 * title, and surface volume and area figures.
 */
using SolsaVel.Core.GarneRio.Models;

namespace SolsaVel.Core.ViewModels;

public interface ISkiaResultViewModel
{
    MeasurementResult CurrentSkiaResult { get; }
    
    int SelectedLayer { get; }
    int SelectedPoint { get; }
    int SelectedEdge { get; }

    bool DisplayResult { get; }
    bool HasMoreThanOneLayer { get; }

    bool CanToggleDistanceMode { get; }

    string CurrentMeasurementTitle { get; }

    bool IsShowingVolume { get; }
    bool IsShowingContours { get; }

    float CurrentSurfaceVolume { get; }
    float CurrentSurfaceArea { get; }

    bool IsTargetMode { get; }
    bool IsFloorplanMode { get; }
}
