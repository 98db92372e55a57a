/*
 * The top-level measurement, which is itself a layer and also owns a list of sub-layers, along
 * with selection indices and view, target and floorplan state. Each constructor assigns a new Id
 * from MeasurementUtilities. After loading, OnResultLoaded repairs every layer and recalculates
 * points on the shared Result only when some repair changed it. RemoveInProgressLayers detaches
 * unfinished sub-layer results from that Result before dropping the layers from the list.
 */
using System.Linq;
using BravaFen;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.Utilities;
using SolsaVel.Core.Services.Models;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Services.Models.Target;

namespace SolsaVel.Core.GarneRio.Models;

public class MeasurementResult : MeasurementResultLayer
{
    public int SelectedLayer                    { get; set; }
    /// <summary>
    /// Both selection indices start at -1, which lies outside any valid list index.
    /// </summary>
    public int SelectedPoint                    { get; set; } = -1;
    public int SelectedEdge                     { get; set; } = -1;
    public List<MeasurementResultLayer> Layers	{ get; set; } = new ();
    public Guid Id								{ get; set; }

    public bool StickUsed                       => StickUsedInAnyLayers();

    public ViewInformation ViewInformation      { get; set; }

    public List<TargetPointInformation> TargetsStatus { get; set; } = new ();

    public MeasurementModeOptionSettings.VolumeProjectionEnum VolumeProjectionSelection { get; set; }

    public Services.Models.FileService.FloorplanInformation FloorplanInformation { get; set; }

    public MeasurementResult() => Id = MeasurementUtilities.GenerateMeasurementId();

	/// <summary>
	/// Copies only Result, SpecificResult, Mode, Visible and Name. Warnings, Anchor, the flags and
	/// Layers keep their defaults, and a new Id is generated instead of taking one from the source
	/// layer.
	/// </summary>
	public MeasurementResult(MeasurementResultLayer layer)
	{
		Result = layer.Result;
		SpecificResult = layer.SpecificResult;
		Mode = layer.Mode;
		Visible = layer.Visible;
		Name = layer.Name;
		Id = MeasurementUtilities.GenerateMeasurementId();
	}

	public MeasurementResult(BravodexResult result, BravodexSpecificResult specificResult, MeasurementMode mode)
	{
		Result = result;
		SpecificResult = specificResult;
		Mode = mode;
        Id = MeasurementUtilities.GenerateMeasurementId();
    }

	public void OnResultLoaded(IMeasurementResultHandler handler)
	{
        var recalc = this.RebuildLegacySavedIssues(handler);

        // The compound form always evaluates its right side, so every layer is repaired even after
        // an earlier one has already reported a change.
        foreach (var layer in Layers)
            recalc |= layer.RebuildLegacySavedIssues(handler);

        if (recalc)
            Result?.CalculatePoints(false);
    }

	private bool StickUsedInAnyLayers()
	{
		// A null Layers list counts as having no sub-layers, so only this layer's own flag decides
		// the answer.
		return (Layers?.Any(x => x.StickUsedInLayer) ?? false) || StickUsedInLayer;
	}

	public void ClearInProgressFlags()
	{
        InProgress = false;

        foreach (var item in Layers ?? new ())
            item.InProgress = false;
    }

    public bool RemoveInProgressLayers()
    {
        if (Layers?.Any(x => x.InProgress) != true)
            return false;

        // Each unfinished layer's result is detached from the parent Result before RemoveAll drops
        // the layer, while the layer references are still in the list.
        foreach (var layer in Layers.Where(layer => layer.InProgress))
            Result?.RemoveSubLayer(layer.Result);

        Layers?.RemoveAll(x => x.InProgress);
        return true;
    }

    public override string ToString()
    {
        return $"MeasurementResult -> Id = {Id}, Mode = {Mode}, SelectedLayer = {SelectedLayer}, Total Warnings = {Warnings?.Count}, Total Consolidated Warnings = {ConsolidatedWarnings?.Count}";
    }
}
