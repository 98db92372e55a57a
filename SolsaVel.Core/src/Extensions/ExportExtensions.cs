/*
 * Draws measurement results, edge-length lists and PDF headers and footers onto a SkiaSharp
 * canvas. Each method wraps the given renderer in a new SkiaSceneExtended and resets the scene to
 * the target width and height. Where needed it then zooms and hands the renderer its drawing data,
 * and finally renders the scene into the canvas. Drawing data passed in is reused. When it is
 * null, a new one is built from the measurement with ResetProjection set.
 */
using SolsaVel.Core.Geometry;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SkiaLib.Renderers.PDF;
using BravaFen;
using SkiaSharp;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using SytaRia.Model.EventArgs;

namespace SolsaVel.Core.Extensions
{
    public static class ExportExtensions
    {
        public static void DrawResultWithTranspose(this SKCanvas canvas, SkiaRenderer skiaRenderer, string filename, MeasurementResult measurement,
            int width, int height, SkiaDrawingEventArgs currentDrawingData, ViewInformation viewInformation = null, float canvasScale = 0.0f, Vector3? cameraTranslation = null)
        {
            skiaRenderer.IsExporting = true;
            var skScene = new SkiaSceneExtended(skiaRenderer);
            var drawingData = currentDrawingData ?? new SkiaDrawingEventArgs { Measurement = measurement, ResetProjection = true };
            // Only the bare name is kept, so "out/plan.pdf" becomes "plan".
            if (!string.IsNullOrEmpty(filename)) drawingData.FileName = Path.GetFileNameWithoutExtension(filename);


            skScene.Reset(width, height, false);

            // A canvasScale of 0 is the default and means no zoom. Any other value zooms about the
            // point (0,0).
            if (canvasScale != 0.0f)
                skScene.Zoom(SKPoint.Empty, canvasScale);


            skiaRenderer.OnDrawingDataChanged(drawingData);

            // Orientation, projection and translation are applied only when the renderer is an
            // export wrapper whose inner renderer is a camera renderer. In every other case they
            // are skipped.
            if (skiaRenderer is IExportMeasurementWrapper expWrap &&
                expWrap.MeasurementRenderer is ISkiaCameraRenderer measurementRenderer)
            {
                if (viewInformation != null)
                    measurementRenderer.SetOrientation(viewInformation);
                // The projection is set only for results whose mode is not Target. PlanView is
                // kept and any other projection mode becomes Free3D, fitted to the measurement's
                // bounds. A null Camera skips the call.
                if (drawingData.Measurement.Result != null && drawingData.Measurement.Mode != MeasurementMode.Target)
                    measurementRenderer.Camera?.SetProjection(
                        drawingData.Measurement.Result.ProjectionMode == ProjectionModeEnum.PlanView
                            ? ProjectionModeEnum.PlanView
                            : ProjectionModeEnum.Free3D, BravodexResultExtensions.GetBounds(drawingData.Measurement), viewInformation, false);
                // The translation is applied only when the active camera is a Camera2D.
                if (cameraTranslation.HasValue && measurementRenderer.Camera?.ActiveCamera is Camera2D camera)
                {
                    camera?.SetTranslation(cameraTranslation.Value);
                }
            }

            skScene.Render(canvas);
        }

        /// <summary>
        /// When the renderer is not a PDFEdgeLengthsPageRenderer, nothing is drawn and currentIndex
        /// comes back unchanged. Otherwise the index is read back from the renderer after Render,
        /// so any change the render makes to it is returned.
        /// </summary>
        public static int DrawEdgeSidesToCanvas(this SKCanvas canvas, string filename, List<string> edgeLengths,
            int width, int height, int currentIndex, SkiaRenderer skiaRenderer)
        {
            if (!(skiaRenderer is PDFEdgeLengthsPageRenderer skiaEdgeLengthsRenderer))
            {
                return currentIndex;
            }
            skiaEdgeLengthsRenderer.CurrentIndex = currentIndex;
            skiaEdgeLengthsRenderer.Edges = edgeLengths;
            skiaEdgeLengthsRenderer.ImageInfo = new SKImageInfo(width, height);
            if (!string.IsNullOrEmpty(filename)) skiaEdgeLengthsRenderer.FileName = Path.GetFileNameWithoutExtension(filename);
            var skScene = new SkiaSceneExtended(skiaEdgeLengthsRenderer);

            skScene.Reset(width, height, false);

            skScene.Render(canvas);
            return skiaEdgeLengthsRenderer.CurrentIndex;
        }

        /// <summary>
        /// Draws a page renderer at the page size without zoom or drawing data.
        /// </summary>
        public static void DrawPDFHeaderAndFooter(this SKCanvas canvas, PDFPageRenderer skiaRenderer, int width, int height)
        {
            skiaRenderer.ImageInfo = new SKImageInfo(width, height);
            var skScene = new SkiaSceneExtended(skiaRenderer);

            skScene.Reset(width, height, false);
            skScene.Render(canvas);
        }

        /// <summary>
        /// Unlike DrawResultWithTranspose, this always zooms by scale and passes on a value of 0 as
        /// well. A floor-plan renderer also receives the floor-plan data. Its inner floor-plan
        /// renderer is restored from the measurement's FloorplanInformation.
        /// </summary>
        public static void DrawPDFHeaderAndFooterWithTranspose(this SKCanvas canvas, PDFPageRenderer skiaRenderer, MeasurementResult measurement, SkiaDrawingEventArgs currentDrawingData, FloorPlanEventArgs currentFloorplanData,
            int width, int height, float scale)
        {
            var drawingData = currentDrawingData ?? new SkiaDrawingEventArgs { Measurement = measurement, ResetProjection = true };

            skiaRenderer.ImageInfo = new SKImageInfo(width, height);
            var skScene = new SkiaSceneExtended(skiaRenderer);

            skScene.Reset(width, height, false);
            skScene.Zoom(SKPoint.Empty, scale);

            skiaRenderer.OnDrawingDataChanged(drawingData);
            if (skiaRenderer is PDFFloorplanRenderer floorplanRenderer)
            {
                floorplanRenderer.OnFloorPlanChanged(currentFloorplanData);
                if (floorplanRenderer.MeasurementRenderer is ISkiaFloorPlanRenderer measurementRenderer)
                    measurementRenderer.RestoreFromBundle(measurement.FloorplanInformation);
            }

            skScene.Render(canvas);
        }
    }
}
