/*
 * Service behind the edit ribbon. Each operation receives the measurement layer or result it works
 * on, and most also take the current SkiaDrawingEventArgs or a selectable renderer. Two bool
 * events, OnRebuildSkiaResult and OnBusyChanged, report back to callers. Point, corner, square-up,
 * auto-ignore, Z interpolation and reset edits are synchronous, while the complete tool,
 * cut-and-fill, depth mode and starting a background edit return tasks.
 */
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.ViewModels.Measurement.Models;
using BravaFen;

namespace SolsaVel.Core.RibbonState.Services
{
    public interface IRibbonEditService
    {
        event EventHandler<bool> OnRebuildSkiaResult;
        event EventHandler<bool> OnBusyChanged;

        #region Ignore Corners And Points

        bool CornerCanBeExtrapolatedOrUndone(MeasurementResultLayer layer, ISkiaSelectableRenderer renderer);
        Task ToggleCompleteTool(MeasurementResultLayer layer, MeasurementResult result);
        /// <summary>
        /// duringMeasurement defaults to false, and the point to toggle is passed in as
        /// selectedPoint.
        /// </summary>
        void ToggleIgnorePoint(MeasurementResultLayer layer, SkiaDrawingEventArgs currentSkiaArgs, BravodexPoint selectedPoint, bool duringMeasurement = false);
        void ToggleExtrapolateCorner(MeasurementResultLayer layer, SkiaDrawingEventArgs currentSkiaArgs, ISkiaSelectableRenderer renderer);
        void ToggleSquareUp(RibbonTypeEnum type, MeasurementResultLayer layer, SkiaDrawingEventArgs currentSkiaArgs);
        void ToggleAutoIgnore(MeasurementResultLayer layer, SkiaDrawingEventArgs currentSkiaArgs);
        void ToggleInterpolateZTool(MeasurementResultLayer layer, SkiaDrawingEventArgs currentSkiaArgs);
        void ResetEdits(MeasurementResultLayer layer);

        #endregion

        #region Depth Mode and Cut And Fill

        Task StartCutAndFill(MeasurementResult measurement);
        Task StartDepthMode(MeasurementResult measurement);

        #endregion

        #region Background Transformations

        Task StartEditBackground(MeasurementResult result, ViewInformation currentViewInformation, SkiaDrawingEventArgs currentSkiaArgs, ISkiaBackgroundRenderer renderer,
            SkiaSceneExtended skiaScene);

        /// <summary>
        /// Second half of background editing: it takes a ViewModelResultMessage together with the
        /// background renderer and scene of the kind StartEditBackground receives.
        /// </summary>
        void ProcessEditBackground(SolsaVel.Core.Messages.ViewModelResultMessage message, ISkiaBackgroundRenderer renderer, SkiaSceneExtended skiaScene);

        #endregion
    }
}
