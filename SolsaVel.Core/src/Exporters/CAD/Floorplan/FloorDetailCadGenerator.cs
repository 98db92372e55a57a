/*
 * Base for generators that draw floor-plan features such as doors, windows and stair openings into
 * a DXF model. Build only calls the overridable RestoreFromBundle hook, so a subclass that calls
 * base.Build before drawing has its saved per-feature state in place. The rest are shared helpers:
 * picking opening ends with an optional swap, and adding lines, arrows and mitre outlines, all
 * converted to CAD points through the export unit.
 */
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib.Floorplan;
using SolsaVel.Core.Utilities;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Tables;
using WW.Math;

namespace SolsaVel.Core.Exporters.CAD.Floorplan;

public abstract class FloorDetailCadGenerator : IFloorDetailCadGenerator
{
    protected short LineWeight { get; } = 0;
    protected static EntityColor DefaultColor { get; } = EntityColor.CreateFromRgb(0x0D, 0xD7, 0xB5);
    private ZalleVik.UnitLinear? _unit = null;
    /// <summary>
    /// Resolved on first use from the export unit setting, falling back to the first listed linear
    /// unit; a non-null result is cached for later calls.
    /// </summary>
    protected ZalleVik.UnitLinear Unit => _unit ??=
        ZalleVik.Units.FindLinearWithID(Settings.MeasuringUnitsSettings.ExportId) 
        ?? ZalleVik.Units.ListLinearUnits.FirstOrDefault();

    public virtual void RestoreFromBundle(FloorplanInformation data, FloorPlan plan)
    {
    }

    public virtual void Build(FloorPlan floorPlan, FloorplanInformation information, DxfModel model)
    {
        RestoreFromBundle(information, floorPlan);
    }
    
    /// <summary>
    /// With flip set, start and end swap, which lets a subclass put the hinge or starting point at
    /// the opening's far end.
    /// </summary>
    protected Vector2 GetStart(Door door, bool flip = false) => flip ? door.OpeningEndPoint : door.OpeningStartPoint;
    protected Vector2 GetEnd(Door door, bool flip = false) => flip ? door.OpeningStartPoint : door.OpeningEndPoint;
    protected Vector2 GetStart(Window window, bool flip = false) => flip ? window.OpeningEndPoint : window.OpeningStartPoint;
    protected Vector2 GetEnd(Window window, bool flip = false) => flip ? window.OpeningStartPoint : window.OpeningEndPoint;
    protected Vector2 GetStart(StairOpening stairs, bool flip = false) => flip ? stairs.OpeningEndPoint : stairs.OpeningStartPoint;
    protected Vector2 GetEnd(StairOpening stairs, bool flip = false) => flip ? stairs.OpeningStartPoint : stairs.OpeningEndPoint;
    
    
    protected void AddLine(Vector2 start, Vector2 end, DxfModel model, DxfLayer layer, EntityColor color, short lineWeight = -1, string lineType = "")
    {
        // An empty or null lineType leaves the line type unset; any other string picks the model's
        // dotted line type, or null if the model has none.
        var line = new DxfLine(start.ToPoint2D(Unit), end.ToPoint2D(Unit))
        {
            Color = color,
            Layer = layer,
            LineWeight = lineWeight,
            LineType = string.IsNullOrEmpty(lineType) ? null : model.LineTypes.FirstOrDefault(x => x.Name == BaseCadExporter.DOTTED_LINE),
        };
        model.Entities.Add(line);
    }
    
    protected void AddArrow(Vector2 start, Vector2 end, DxfModel model, DxfLayer layer, EntityColor color, short lineWeight = 20)
    {
        var offset = end - start;
        var length = offset.Length();
        AddLine(start, end, model, layer, color, lineWeight);
        // Each head stroke is a third of the shaft's length, turned 135 degrees either way from
        // the shaft direction so both point back from the tip: a shaft of 3 gets two strokes of 1.
        var arrowUpperMitre = (Vector2.Normalize(offset.Rotate(-3 * Math.PI / 4))) * length / 3;
        var arrowUpperMitreEnd = end + arrowUpperMitre;
        var arrowLowerMitre = (Vector2.Normalize(offset.Rotate(3 * Math.PI / 4))) * length / 3;
        var arrowLowerMitreEnd = end + arrowLowerMitre;
        AddLine(end, arrowUpperMitreEnd, model, layer, color, lineWeight);
        AddLine(end, arrowLowerMitreEnd, model, layer, color, lineWeight);
    }
    
    protected void AddFeatureMitres(DxfModel model, DxfLayer layer, Door door) => AddFeatureMitres(model, layer, door.StartMitreOutline, door.EndMitreOutline);
    protected void AddFeatureMitres(DxfModel model, DxfLayer layer, Window window) => AddFeatureMitres(model, layer, window.StartMitreOutline, window.EndMitreOutline);
    protected void AddFeatureMitres(DxfModel model, DxfLayer layer, StairOpening stairs) => AddFeatureMitres(model, layer, stairs.StartMitreOutline, stairs.EndMitreOutline);

    protected void AddFeatureMitres(
        DxfModel model,
        DxfLayer layer,
        List<Vector2> startMitreOutline, 
        List<Vector2> endMitreOutline)
    {
        var startMitreOutlinePoints = startMitreOutline
            .Select(p => p.ToPoint2D(Unit))
            .ToArray();
        var endMitreOutlinePoints = endMitreOutline
            .Select(p => p.ToPoint2D(Unit))
            .ToArray();
        AddMitreSection(startMitreOutlinePoints, model, layer);
        AddMitreSection(endMitreOutlinePoints, model, layer);
    }

    private void AddMitreSection(Point2D[] outline, DxfModel model, DxfLayer layer)
    {
        // Null or empty outlines add nothing to the model.
        if (outline == null || !outline.Any())
            return;
        // The wall format setting chooses a filled or an outlined shape; any other format adds no
        // entity.
        var mitreCircle = ConfigureCADSettings.CadFloorplanWallFormat switch
        {
            CadFloorplanWallFormat.Filled => 
                SolsaVel.Core.Exporters.CAD.Floorplan.WallCadGenerator.GenerateSolidWall(outline, layer),
            CadFloorplanWallFormat.Outline => 
                SolsaVel.Core.Exporters.CAD.Floorplan.WallCadGenerator.GenerateOutlineWall(outline, layer),
            _ => null
        };
        if (mitreCircle != null)
            model.Entities.Add(mitreCircle);
    }
}
