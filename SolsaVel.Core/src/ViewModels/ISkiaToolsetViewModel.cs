/*
 * Contract a canvas toolset view model exposes to its view. It covers the projection mode with
 * current orbit and elevation, capability flags gating each tool, selected point, edge, path and
 * layer indices, the current result, and the toggle modes for angles, arcs and area. Commands open
 * the tool, projection, distance, area, angle, arc, path, layer and cross-section menus or toggle
 * point ignoring. The view sets orbit and elevation through one command that takes a pair of
 * doubles.
 */
using System;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.ViewModels.Measurement.Models;
using BravaFen;
using MvvmCross.Commands;

namespace SolsaVel.Core.ViewModels
{
        /// <summary>
        /// The attribute has no message and no error flag, so every use compiles with a warning
        /// only.
        /// </summary>
        [Obsolete]
        public interface ISkiaToolsetViewModel
        {

            ProjectionModeEnum ProjectionMode { get; }
            double CurrentOrbit { get; }
            double CurrentElevation { get; }
            bool CanChangeProjection { get; }
            bool CanShowArea { get; }
            bool CanToggleAngles { get; }
            bool CanToggleCircleArc { get; }
            bool CanToggleDistanceMode { get; }
            bool CanShowTools { get; }
            bool CanToggleIgnorePoint { get; }
            bool CanShowPaths { get; }
            bool CanSupportLayers { get; }
            bool CanShowCrossSection { get; }
            bool HasMoreThanOneLayer { get; }
            int SelectedPoint { get; }
            int SelectedEdge { get; }
            int SelectedPath { get; }
            int SelectedLayer { get; }
            /// <summary>
            /// Holds the measurement result that the toolset currently works on.
            /// </summary>
            MeasurementResult CurrentSkiaResult { get; }
            MeasurementToggleOption CurrentAnglesLinesMode { get; }
            MeasurementToggleOption CurrentArcCircleMode { get; }
            MeasurementToggleOption CurrentAreaMode { get; }
            bool CurrentIgnorePoint { get; }
            IMvxCommand ShowToolsCommand { get; }
            IMvxCommand ShowProjectionMenuCommand { get; }
            IMvxCommand ShowDistanceProjectionMenuCommand { get; }
            IMvxCommand ShowAreaMenuCommand { get; }
            IMvxCommand ShowAnglesMenuCommand { get; }
            IMvxCommand ShowCircleArcMenuCommand { get; }
            IMvxCommand ToggleIgnorePointCommand { get; }
            IMvxCommand ShowPathsCommand { get; }
            IMvxCommand ShowLayersCommand { get; }
            IMvxCommand ShowCrossSectionCommand { get; }
            /// <summary>
            /// Orbit and elevation arrive as one pair, so a single command execution can change
            /// both of the values read back through CurrentOrbit and CurrentElevation.
            /// </summary>
            IMvxCommand<Tuple<double, double>> CanvasSetOrbitAndElevationCommand { get; }

    }
}
