using GarvoLix;
using SytaRia.Model.Core;
using SytaRia.Model.Outputs;
using SytaRia.Model.Tools;
using SytaRia.Logging;
using System.Collections.Generic;
using System.Numerics;
using System.Linq;
using System.IO;

namespace SytaRia.Model;
/// <summary>
/// Represents a group of measurements.
/// </summary>
public class MeasurementLayer
{
    #region Simple properties
    /// <summary>
    /// Defines whether the measurement layer is currently being measured.
    /// </summary>
    public bool IsMeasuring { get; internal set; }
    /// <summary>
    /// Defines whether the measurement layer has been completed and doesn't accept any new data.
    /// </summary>
    public bool IsComplete { get; internal set; }
    /// <summary>
    /// Represents the alignment state of a <see cref="MeasurementLayer"/>.
    /// </summary>
    public enum AlignmentStatusEnum
    {
        NotAligned, // Not aligned yet
        Aligned, // Proper alignment achieved
        Failed, // Aligning failed
    }
    /// <summary>
    /// Represents the flat bounding box of this <see cref="MeasurementLayer"/>.
    /// </summary>
    public BoundingBox BoundingBox { get; internal set; }
    /// <summary>
    /// The measurement that owns this layer.
    /// </summary>
    public Measurement Measurement { get; internal set; }
    /// <summary>
    /// The area of this measurement that was actually included in the mesh.
    /// </summary>
    public float Area { get; internal set; }
    #endregion
    #region Data Storage
    /// <summary>
    /// List of points traversed by the pen.
    /// </summary>
    internal List<CorePoint> CorePoints { get; set; }
    internal List<CoreEdge> LayerEntries { get; set; }
    internal List<Edge> GuideEdges { get; set; }
    internal List<Edge> LeadEdges { get; set; }
    internal List<Edge> TrailEdges { get; set; }
    internal List<(Vector2, int)> GuidePoints { get; set; }
    /// <summary>
    /// Measurement direction
    /// </summary>
    internal MeasurementDirection Direction { get; set; }
    internal Anchor? AnchorMode { get; set; }
    internal int? AnchorIndex { get; set; }
    /// <summary>
    /// Anchor point
    /// </summary>
    internal CorePoint AnchorPoint { get; set; }
    internal CoreEdge ReferenceEntry { get; set; }
    /// <summary>
    /// Alignment of measurement layer
    /// </summary>
    internal AlignmentStatusEnum AlignmentStatus { get; set; }
    /// <summary>
    /// The UTC time that this <see cref="MeasurementLayer"/> was created.
    /// </summary>
    public DateTime UtcTime { get; internal set; }
    /// <summary>
    /// The total time that this measurement was recorded for.
    /// </summary>
    public float TotalTime { get; internal set; }
    /// <summary>
    /// Whether or not the <see cref="MeasurementLayer"/> was initialized with a gimbal device.
    /// </summary>
    public bool FlagGimbal { get; internal set; }
    /// <summary>
    /// Whether or not the <see cref="MeasurementLayer"/> data included any flight points.
    /// </summary>
    public bool FlagUsesFlightPoints { get; internal set; }
    internal Quaternion Rotation { get; set; }
    internal bool HasAlignmentIssue { get; set; }
    internal bool IsLocked { get; set; }
    internal bool IsClosed { get; set; }
    internal bool IsHidden { get; set; }
    internal OptionalVectorHolder LayerContext { get; set; }
    internal List<Warning> StoredWarningList { get; set; }
    /// <summary>
    /// Warnings for this specific measurement.
    /// </summary>
    public List<Warning> Warnings
    {
        get
        {
            // A new list is built on each read, so adding to the returned list never changes the
            // stored warnings.
            List<Warning> res = new List<Warning>();
            foreach(Warning w in StoredWarningList)
            {
                // A pen-bounce warning is hidden only while the layer is flagged with an alignment
                // issue; every other warning is always returned.
                if (!HasAlignmentIssue || w.WarningType != WarningTypes.WarningTypesEnum.PenBounceError)
                {
                    res.Add(w);
                }
            }

            return res;
        }
    }
    List<ITool> tools = new List<ITool>();
    /// <summary>
    /// Measurement settings, including warning types and mesh saving options.
    /// </summary>
    public List<ITool> Tools { get => tools; internal set => tools = value; }
    #endregion
    /// <summary>
    /// Constructs a <see cref="MeasurementLayer"/>.
    /// </summary>
    /// <param name="measurement">The <see cref="Measurement"/> that owns this object</param>
    /// <param name="isMeasuring">Whether or not the measurement is currently being measured</param>
    /// <param name="isComplete">Whether or not the measurement has been completed and can no longer be edited</param>
    /// <param name="direction">The anchor of this measurement layer</param>
    internal MeasurementLayer(Measurement measurement, bool isMeasuring = true, bool isComplete = false, Anchor? direction = null)
    {
        Measurement = measurement;
        CorePoints = [];
        LayerEntries = [];
        BoundingBox = default;
        IsMeasuring = isMeasuring;
        IsComplete = isComplete;

        AnchorMode = direction;

        StoredWarningList = [];

        GuideEdges = new List<Edge>();
        GuidePoints = new List<(Vector2, int)>();

        LeadEdges = [];
        TrailEdges = [];

        AnchorPoint = AnchorBuilder.DefaultAnchor;
    }
    /// <summary>
    /// Clears the measurement lines and traversed indices.
    /// </summary>
    internal void ClearGuides()
    {
        GuideEdges.Clear();
        GuidePoints.Clear();
    }
    /// <summary>
    /// Marks a <see cref="MeasurementLayer"/> as not in project anymore. Essentually tells the parent <see cref="Measurement"/> that it's done and ready for output.
    /// </summary>
    /// <returns></returns>
    public bool FinishMeasuring()
    {
        // Returns false without effect when the layer is not measuring, so a second call is a
        // no-op.
        if (IsMeasuring)
        {
            StopMeasuring command = new()
            {
                Measurement = Measurement,
                Layer = this,
            };
            Measurement.Commands.Enqueue(command);

            return true;
        }

        return false;
    }
    /// <summary>
    /// Adds a pause point to the layer, in which the probe should remain stationary for a certain amount of time.
    /// </summary>
    /// <param name="point">The location of the pause</param>
    /// <param name="edgeType">The <see cref="Edge.EdgeType"/> that the resulting edge should be.</param>
    /// <returns></returns>
    public bool AddPausePoint(CorePoint point, Edge.EdgeType? edgeType = null)
    {
        // Points are only accepted while measuring; otherwise nothing is queued and false is
        // returned.
        if (IsMeasuring)
        {
            AddPoint command = new AddPoint()
            {
                Measurement = Measurement,
                Layer = this,
                Point = point,
                EdgeType = edgeType,
            };
            Measurement.Commands.Enqueue(command);

            return true;
        }

        return false;
    }
    /// <summary>
    /// Adds flight points to the layer.
    /// </summary>
    /// <param name="flightPoints">List of flight points to be added</param>
    /// <returns></returns>
    public bool AddFlightPoints(List<CorePoint> flightPoints)
    {
        // The list is handed to the command as is, without a copy.
        if (IsMeasuring)
        {
            AppendPoints command = new AppendPoints()
            {
                Measurement = Measurement,
                Layer = this,
                Points = flightPoints,
            };
            Measurement.Commands.Enqueue(command);

            return true;
        }

        return false;
    }
    /// <summary>
    /// Adds a <see cref="Warning"/> to this layer.
    /// </summary>
    /// <param name="warning">The <see cref="Warning"/> object to add</param>
    /// <param name="layerSpecificWarning">Whether or not this warning is specifically for this measurement layer</param>
    /// <param name="corePoint">The CorePoint to add a warning to</param>
    /// <returns></returns>
    public bool AddWarning(Warning warning, bool layerSpecificWarning, CorePoint corePoint)
    {
        // The base-class Measurement is set through a cast because this command also has its own
        // Measurement member, which receives the warning.
        AddWarning command = new AddWarning();
        command.Measurement = Measurement;
        command.Layer = this;
        command.Warning = warning;
        command.Point = corePoint;

        Measurement.Commands.Enqueue(command);

        // Always returns true, even when the layer is not measuring or is complete.
        return true;
    }
    /// <summary>
    /// Adds a tool to the measurement's chain of measurment tools.
    /// </summary>
    /// <param name="tool">The tool object to add</param>
    /// <exception cref="InvalidOperationException">A tool with the same name was already added</exception>
    public void AddTool(ITool tool)
    {
        // Tools are unique by name: a different object with an existing name is rejected before
        // the reference check runs.
        if (Tools.Any(t => t.Name == tool.Name))
        {
            throw new InvalidOperationException($"Tool {tool.Name} cannot be added twice.");
        }

        // Reached only when no tool shares the name, so the same object is never added twice.
        if (!Tools.Contains(tool))
        {
            Tools.Add(tool);
        }
    }
    /// <summary>
    /// Removes a tool out of the current toolchain.
    /// </summary>
    /// <param name="tool">The tool object to remove</param>
    public void RemoveTool(ITool tool)
    {
        // Removal is by reference; a tool with the same name but a different object stays in the
        // list.
        Tools.Remove(tool);
    }
    /// <summary>
    /// Sets the anchor point of this layer to a copy of the given point.
    /// </summary>
    /// <param name="point">The new anchor point</param>
    internal void SetAnchor(CorePoint point)
    {
        // A copy is stored so later transformations of the anchor never move the caller's point.
        AnchorPoint = AnchorBuilder.CopyPoint(point);
    }

    /// <summary>
    /// Calculates the transformation between the anchor point and the given point and applies it to the layer.
    /// </summary>
    /// <param name="point">The point to align the anchor point to.</param>
    internal void AlignAnchorTo(CorePoint point)
    {
        // The anchor and target are each drawn as a short edge from the point along its normal,
        // only for the diagnostics output.
        Edge anchorEdge = new Edge(VectorExtensions2.ToVector2(AnchorPoint.XYZ), VectorExtensions2.ToVector2(AnchorPoint.XYZ) + VectorExtensions2.ToVector2(AnchorPoint.Normal), Edge.EdgeType.StraightLine);
        Edge pointEdge = new Edge(VectorExtensions2.ToVector2(point.XYZ), VectorExtensions2.ToVector2(point.XYZ) + VectorExtensions2.ToVector2(point.Normal), Edge.EdgeType.StraightLine);

        Measurement.RaiseDiagnostics(
            [VectorExtensions2.ToVector2(AnchorPoint.XYZ), VectorExtensions2.ToVector2(point.XYZ)],
            new List<Edge>(),
            [pointEdge, anchorEdge],
            new List<Edge>());

        // The transformation maps the current anchor onto the given point; it is computed before
        // anything moves.
        CoreTransformation3 transformation = AnchorBuilder.GetTransformation(AnchorPoint, point);

        Diagnostics.LogDetailed($"Calculated transformation: {transformation}");
        // This moves the lead and trail edges and the anchor itself, so the check below compares
        // the moved anchor with the target.
        ApplyTransformation(transformation);

        // A mismatch beyond 0.001 in position or normal is only logged; the transformation stays
        // applied and no status changes.
        if (!AnchorBuilder.IsSamePoint(point, AnchorPoint, 0.001f, 0.001f))
        {
            Diagnostics.LogDetailed($"Layer alignment failed: {point.XYZ}=={AnchorPoint.XYZ} and {point.Normal}=={AnchorPoint.Normal}");
        }
    }

    /// <summary>
    /// Each edge is rotated about the origin first and translated afterwards; reversing the order
    /// would rotate the translation too.
    /// </summary>
    internal void ApplyTransformation(CoreTransformation3 transformation)
    {
        foreach (Edge edge in LeadEdges)
        {
            EdgeConverter.RotateEdge(edge, VectorExtensions2.ToVector2(transformation.Origin), transformation.Rotation);
            EdgeConverter.TranslateEdge(edge, transformation.Translation);
        }
        foreach (Edge edge in TrailEdges)
        {
            EdgeConverter.RotateEdge(edge, VectorExtensions2.ToVector2(transformation.Origin), transformation.Rotation);
            EdgeConverter.TranslateEdge(edge, transformation.Translation);
        }

        Diagnostics.LogDetailed($"Anchor point before: {VectorExtensions2.ToVector2(AnchorPoint.XYZ):0.00}");
        // The anchor gets the same transformation so it keeps matching the edges it was measured
        // with.
        PointExtensions.TransformPoint(AnchorPoint, transformation);
        Diagnostics.LogDetailed($"Anchor point after: {VectorExtensions2.ToVector2(AnchorPoint.XYZ):0.00}");
    }

    /// <summary>
    /// Checks the quality of the current layer's alignment.
    /// </summary>
    internal void EvaluateAlignment()
    {
        // Reset first so a layer without pen-bounce warnings never keeps an earlier issue flag.
        HasAlignmentIssue = false;
        //Check if the pen bounces frequently. If it bounces frequently, it's likely aiming at parallel planes rather than the actual layer pose.
        if (StoredWarningList.Any(x => x.WarningType == WarningTypes.WarningTypesEnum.PenBounceError))
        {
            int penBounceCount = 0;
            int numberofPauseTypes = 0;
            float minAngle = float.MaxValue;
            float maxAngle = float.MinValue;
            Vector3 baseAngle = Vector3.Zero;

            bool first = true;
            foreach (CorePoint point in CorePoints)
            {
                if (point.Type == CorePoint.CorePointTypeEnum.Pause)
                {
                    numberofPauseTypes++;
                    if (first)
                    {
                        // The normal of the first pause point is the reference for every angle
                        // measured below, whether or not that point is vertical.
                        baseAngle = point.Normal;
                        first = false;
                    }
                    if (point.IsVertical)
                    {
                        // Angles are converted from radians to degrees so they can be compared
                        // with the 240 threshold.
                        float signedAngle = VectorExtensions.AngleBetweenXY(point.Normal, baseAngle) * 180 / MathF.PI;

                        maxAngle = MathF.Max(signedAngle, maxAngle);
                        minAngle = MathF.Min(signedAngle, minAngle);
                        penBounceCount++;
                    }
                }
            }
            // Conditionally compute the angle difference
            float angleDif = 0.0f;
            // With no vertical pause points the min and max are still at their start values, so
            // the spread stays 0.
            if (penBounceCount > 0)
            {
                angleDif = maxAngle - minAngle;
            }
            // Flagged when fewer than 60% of pause points are vertical or the angles span under
            // 240 degrees; for example 5 vertical out of 10 pause points is flagged since 5 < 6.
            HasAlignmentIssue = (penBounceCount < .6f * numberofPauseTypes) || (angleDif < 240);
        }
    }

    /// <summary>
    /// Finds all the previous layers the current measurement layer could've referenced for it's alignment. It accounts for the anchor layer.
    /// </summary>
    /// <returns>List that includes an anchored layer and all preceding anchored layers before the current layer.</returns>
    /// <exception cref="InvalidDataException"></exception>
    internal List<MeasurementLayer> GetPrecedingLayers()
    {
        // Layer order in the measurement defines what counts as preceding; matching is by
        // reference.
        List<MeasurementLayer> layers = Measurement.Layers;
        int currentLayerIndex = 0;
        bool foundCurrentIndex = false;

        // Find index of the current layer
        while (currentLayerIndex < layers.Count)
        {
            if (layers[currentLayerIndex] == this)
            {
                foundCurrentIndex = true;
                break;
            }
            else
            {
                currentLayerIndex++;
            }
        }

        if (!foundCurrentIndex)
        {
            // Thrown when the layer is not in its measurement's list.
            throw new InvalidDataException("Did not find current layer in Measurement's list");
        }
        else
        {
            // Only layers before this one are returned; for the first layer the list is empty.
            return layers.GetRange(0, currentLayerIndex);
        }
    }
}
