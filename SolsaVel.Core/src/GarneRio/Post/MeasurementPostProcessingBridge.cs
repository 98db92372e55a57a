/*
 * Converts a measurement result into a floor plan request and reports the outcome through events.
 * ProcessMeasurement counts pause points across the base result and its sub-layers, turns each
 * into a post layer (limited to the current replay point when replay is on), and starts floor plan
 * creation on a new Measurement. That Measurement reports back through CalculationReady and
 * FloorPlanReady, which raise this class's own events. GenerateFloorplanAsync wraps the process in
 * a task completion source completed by those events. Prev and Next step the replay point that
 * ProcessMeasurement reads.
 */
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using BravaFen;
using SytaRia.Model;
using SytaRia.Model.EventArgs;
using SytaRia.Model.Inputs;
using Layer = SytaRia.Model.Inputs.InputLayer;
using LoggingEventArgs = SytaRia.Model.EventArgs.LoggingEventArgs;
using Diagnostics = SytaRia.Logging.Diagnostics;

namespace SolsaVel.Core.GarneRio.Post
{
	public class MeasurementPostProcessingBridge : IMeasurementPostProcessingBridge
	{
		TaskCompletionSource<FloorPlanEventArgs>? _floorplanGenerationCompletionSource;
		public event EventHandler<FloorPlanEventArgs>? OnFloorplanReady;
		public event EventHandler<string>? OnFloorplanFailed;
		public event EventHandler? OnCalculationReady;

		public void ProcessMeasurement(MeasurementResult measurementResult)
		{
			try
			{
				if (measurementResult?.Result is BravaFen.BravodexResult unifiedResult)
				{
					// Counts pause points in the base result and in every layer. For example, 10
					// base points and 4 layer points give 14, so the replay point cycles through 1
					// to 15.
					TotalPoints = unifiedResult?.Paths?.Sum(x => x.m_PointsPause?.Count ?? 0) ?? 0;
					TotalPoints += measurementResult?.Layers?.Sum(layer => layer?.Result?.Paths?.Sum(x => x.m_PointsPause?.Count ?? 0) ?? 0) ?? 0;
					// At replay point 1 nothing is shown yet. Both ready events fire with a null
					// floor plan, and no Measurement is built.
					if (ReplayActive && CurrentPoint == 1)
					{
						OnCalculationReady?.Invoke(this, EventArgs.Empty);
						OnFloorplanReady?.Invoke(this, new FloorPlanEventArgs(null));
						return;

					}
					var layers = new List<Layer>();

					var baseLayerName = 
						string.IsNullOrEmpty(measurementResult?.Name) ? Strings.Localisation.Measurement_Layer_Base_Layer_Name_Default : measurementResult.Name;

					// Reset Path data otherwise the myPointsPaintDataList is stuffed.
					measurementResult.Result?.ResetToolsAndIgnore();
					measurementResult.Result?.ResetPaths(BravodexPath.BravodexPathType.Dot2Dot);
					// Each layer's replay limit is CurrentPoint less the points in earlier layers.
					// With CurrentPoint 12 and a base of 10 points, layer 1 gets a limit of 2.
					var pointIndexAccumulator = 0;
					// Points are limited while recording, or while replay has not gone past the
					// last point. A replay point of TotalPoints + 1 shows every point.
					var restrictPoints = measurementResult.InProgress || (ReplayActive && !(CurrentPoint > TotalPoints));
					layers.Add(
						unifiedResult.ToPostLayer(
							0, baseLayerName, restrictPoints, null, (ReplayActive ? (CurrentPoint - pointIndexAccumulator) : null)
						)
					);
					pointIndexAccumulator += unifiedResult?.Paths?.Sum(x => x.m_PointsPause?.Count ?? 0) ?? 0;

					for (var i = 0; i < measurementResult.Layers?.Count; i++)
					{
						var layer = measurementResult.Layers[i];
						if (layer != null)
						{
							// Reset Path data otherwise the myPointsPaintDataList is stuffed.
							layer.Result?.ResetToolsAndIgnore();
							layer.Result?.ResetPaths(BravodexPath.BravodexPathType.Dot2Dot);

							var subLayerRestrictPoints = layer.InProgress || (ReplayActive && !(CurrentPoint > TotalPoints));
							var layerName = string.IsNullOrEmpty(layer?.Name) ? string.Format(Strings.Localisation.Measurement_Layer_Sub_Layer_Name_Default, i + 1) : layer.Name;
							layers.Add(
								layer.Result?.ToPostLayer(
									i + 1, layerName, subLayerRestrictPoints, layer.Anchor, (ReplayActive ? (CurrentPoint - pointIndexAccumulator) : null)
								)
							);
							pointIndexAccumulator += layer?.Result?.Paths?.Sum(x => x.m_PointsPause?.Count ?? 0) ?? 0;
						}
					}
					var mr = new Measurement(layers);
					mr.SetUpForFloorPlan();

					// Removing each handler before adding it keeps at most one subscription when
					// this method runs again.
					mr.FloorPlanReady -= FloorPlanReady;
					mr.FloorPlanReady += FloorPlanReady;
					mr.CalculationReady -= CalculationReady;
					mr.CalculationReady += CalculationReady;

					// Forwarding of SytaRia log lines starts here. FloorPlanReady removes it once
					// the outcome arrives.
					Diagnostics.LogLineAvailable -= LogLineAvailable;
					Diagnostics.LogLineAvailable += LogLineAvailable;
					mr.CreateFloorPlan();
				}
			}
			catch (Exception ex) 
			{ 
				Logger.Singleton.Error("MeasurementPostProcessingBridge.ProcessMeasurement", $"Error processing measurement -> {ex.Message}");
				Logger.Singleton.LogSilentException(ex);
				// Reporting the exception through the failure event also completes any task
				// awaited in GenerateFloorplanAsync.
				OnFloorplanFailed?.Invoke(this, ex.Message);
			}
		}

		public async Task<FloorPlanEventArgs?> GenerateFloorplanAsync(MeasurementResult measurementResult)
		{
			if (measurementResult?.Mode != MeasurementMode.Floorplan)
				return null;
			if (!(measurementResult.Result is BravaFen.BravodexResult))
				return null;
			// An earlier source whose task has not completed successfully is canceled before this
			// one replaces it.
			if (_floorplanGenerationCompletionSource?.Task.IsCompletedSuccessfully == false)
				_floorplanGenerationCompletionSource.SetCanceled();
			_floorplanGenerationCompletionSource = new TaskCompletionSource<FloorPlanEventArgs>();
			OnFloorplanReady -= FloorplanGenerated;
			OnFloorplanReady += FloorplanGenerated;
			OnFloorplanFailed -= FloorplanGenerationFailed;
			OnFloorplanFailed += FloorplanGenerationFailed;
			ProcessMeasurement(measurementResult);
			//This will either be success or failure depending on the measurement outcome.
			var floorplan = await _floorplanGenerationCompletionSource.Task;
			OnFloorplanReady -= FloorplanGenerated;
			OnFloorplanFailed -= FloorplanGenerationFailed;
			return floorplan;
		}

		void CalculationReady(object sender, CalculationEventArgs e)
		{
			if (e.Success)
				OnCalculationReady?.Invoke(this, EventArgs.Empty);
			else
				OnFloorplanFailed?.Invoke(this, "Calculation Failed");
		}

		void FloorPlanReady(object sender, SytaRia.Model.EventArgs.FloorPlanEventArgs e)
		{
			Diagnostics.LogLineAvailable -= LogLineAvailable;

			if (e.Success)
				OnFloorplanReady?.Invoke(this, new FloorPlanEventArgs(e.FloorPlan));
			else
			{
				var error = $"FloorPlan creation failed. {e.FailureReason}: {e.FailureDetail}";
				Logger.Singleton.Info("Measurement", error);
				OnFloorplanFailed?.Invoke(this, error);
			}
		}

		void LogLineAvailable(object sender, LoggingEventArgs e)
		{
			Logger.Singleton.Info("SytaRia", e.LogLine);
		}

		public int TotalPoints { get; private set; }
		public int CurrentPoint { get; set; } = 1;
		public bool ReplayActive { get; set; }

		/// <summary>
		/// Prev and Next wrap CurrentPoint within 1 to TotalPoints + 1. With 14 points, Prev from 1
		/// gives 15, and Next from 15 gives 1.
		/// </summary>
		public void Prev()
		{
			CurrentPoint--;
			if (CurrentPoint < 1)
				CurrentPoint = TotalPoints + 1;
		}

		public void Next()
		{
			CurrentPoint++;
			if (CurrentPoint > TotalPoints + 1)
				CurrentPoint = 1;
		}

		void FloorplanGenerated(object? sender, FloorPlanEventArgs e)
		{
			_floorplanGenerationCompletionSource?.SetResult(e);
		}

		void FloorplanGenerationFailed(object? sender, string e)
		{
			// A failure completes the task with null, and TrySetResult does nothing if the task
			// has already completed.
			_floorplanGenerationCompletionSource?.TrySetResult(default(FloorPlanEventArgs));
		}
	}
}
