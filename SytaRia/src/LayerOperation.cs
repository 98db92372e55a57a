/*
 * Applies edits to a measurement and its layers. Each operation subclass carries its parameters in
 * properties, and Apply performs one change: switching projection mode, adding a layer, point or
 * warning, ending measuring, or regrouping edges into segments. Callers set Measurement or Layer
 * before Apply. Most operations do nothing when the one they need is null, while AddWarning throws
 * instead. Point operations grow a layer's CorePoints and, for pause points, its LayerEntries edge
 * list. MergeEdges and DetachEdge walk the Next and Previous links of those edges and rewrite
 * their Segment values through VisitStamp.
 */
using SytaRia.Model;
using SytaRia.Model.Core;
using SytaRia.Model.Outputs;
using static SytaRia.Model.Core.CorePoint;
using static SytaRia.Model.Measurement;
using static SytaRia.Model.Outputs.Edge;

/// <summary>
/// Base for all operations; its Apply is empty, so calling base.Apply has no effect, and each
/// override decides which of Measurement or Layer it needs.
/// </summary>
internal class LayerOperation
{
	public Measurement Measurement { get; set; }
	public MeasurementLayer Layer { get; set; }

	public virtual void Apply() { }
}

internal class ProjectionModeChange : LayerOperation
{
	private ProjectionModeEnum projectionMode;

	public ProjectionModeEnum ProjectionMode
	{
		get => this.projectionMode;
		set => this.projectionMode = value;
	}

	public override void Apply()
	{
		base.Apply();
		if (base.Measurement != null)
		{
			base.Measurement.ProjectionMode = this.ProjectionMode;
		}
	}
}

internal class AddLayer : LayerOperation
{
	private bool isEnabled;

	private bool isHidden;

	public bool IsEnabled
	{
		get => this.isEnabled;
		set => this.isEnabled = value;
	}

	public bool IsHidden
	{
		get => this.isHidden;
		set => this.isHidden = value;
	}

	public override void Apply()
	{
		base.Apply();
		if (this.Measurement != null)
		{
			// The new layer is built against the owning measurement with the requested flags and
			// appended after any existing layers; Layer is not used here.
			var layer = new MeasurementLayer(this.Measurement, this.IsEnabled, this.IsHidden, null);
			this.Measurement.Layers.Add(layer);
		}
	}
}

internal class AddPoint : LayerOperation
{
	private CorePoint point;

	private EdgeType? edgeType;

	public CorePoint Point
	{
		get => this.point;
		set => this.point = value;
	}

	public EdgeType? EdgeType
	{
		get => this.edgeType;
		set => this.edgeType = value;
	}

	public override void Apply()
	{
		base.Apply();
		// Flight points are dropped entirely, and a missing point or layer makes the call a no-op.
		if (this.Point != null && this.Layer != null && this.Point.Type != CorePointTypeEnum.Flight)
		{
			if (this.Point.Type == CorePointTypeEnum.Origin)
			{
				// An origin point goes to the front of CorePoints and sets the layer's rotation
				// from its quaternion, which is why CorePoints[0] is where the code below looks
				// for an origin.
				this.Layer.CorePoints.Insert(0, this.Point);
				this.Layer.Rotation = this.Point.Quat;
			}
			else
			{
				this.Layer.CorePoints.Add(this.Point);
			}

			// Only pause points create an edge; all other accepted points are just stored.
			if (this.Point.Type == CorePointTypeEnum.Pause)
			{
				if (this.Layer.LayerEntries.Count > 0)
				{
					// When earlier edges exist, the new edge is built with the last one, chaining
					// it after the end of LayerEntries.
					var last = this.Layer.LayerEntries.Last();
					this.Layer.LayerEntries.Add(new CoreEdge(this.Point, this.EdgeType, last));
				}
				else
				{
					// CorePoints holds at least the point just added, so index 0 exists; if it is
					// an origin the first edge is built from it, otherwise with no predecessor.
					if (this.Layer.CorePoints[0].Type == CorePointTypeEnum.Origin)
					{
						this.Layer.LayerEntries.Add(new CoreEdge(this.Point, this.Layer.CorePoints[0], this.EdgeType));
					}
					else
					{
						this.Layer.LayerEntries.Add(new CoreEdge(this.Point, this.EdgeType, null));
					}
				}
			}
		}
	}
}

internal class AppendPoints : LayerOperation
{
	private List<CorePoint> points;

	public List<CorePoint> Points
	{
		get => this.points;
		set => this.points = value;
	}

	public override void Apply()
	{
		base.Apply();
		// Points[0] is read without a count check, so Points must hold at least one point; with no
		// edges in the layer there is nothing to attach to.
		if (Points is not null && Layer is not null && Layer.LayerEntries.Count > 0)
		{
			CorePoint first = Points[0];
			// The target edge is looked up by the first point's timestamp with a tolerance of 5 /
			// 10E3f, which is 0.0005; if none is found, the points are discarded.
			CoreEdge? edge = CoreLookupExtensions.FindLastWithinTolerance(Layer.LayerEntries, first.Timestamp, 5 / 10E3f);
			if (edge is not null)
			{
				// All points go to that one edge's IntermediatePoints, created on first use,
				// appended in list order.
				edge.IntermediatePoints ??= [];
				edge.IntermediatePoints.AddRange(Points);
			}
		}
	}
}

internal class AddWarning : LayerOperation
{
	private CorePoint point;

	private bool isLayerWarning;

	private Warning warning;

	public CorePoint Point
	{
		get => this.point;
		set => this.point = value;
	}

	public bool IsLayerWarning
	{
		get => this.isLayerWarning;
		set => this.isLayerWarning = value;
	}

	/// <summary>
	/// The warning to add; base.Apply is not called.
	/// </summary>
	public Warning Warning
	{
		get => this.warning;
		set => this.warning = value;
	}

	public override void Apply()
	{
		// Unlike the other operations, missing input here is an error rather than a silent skip.
		if (this.Layer == null) throw new NullReferenceException("Layer must not be null");
		if (this.Warning == null) throw new NullReferenceException("Warning must not be null");

		Warning warning = this.Warning;
		// The warning is stored on the layer in every case, even when its point is not in the
		// layer.
		this.Layer.StoredWarningList.Add(warning);
		if (this.Point != null)
		{
			// The warning is linked both ways to the point only if that exact point belongs to
			// this layer; either way, a warning given a point is marked as not a layer warning and
			// IsLayerWarning is ignored.
			if (this.Layer.CorePoints.Contains(this.Point))
			{
				this.Point.Warnings ??= [];
				this.Point.Warnings.Add(warning);
				warning.Point = this.Point;
			}
			warning.LayerWarning = false;
			return;
		}

		// With no point, LayerWarning is set to true only when requested; otherwise its existing
		// value is left unchanged.
		if (this.IsLayerWarning)
		{
			warning.LayerWarning = true;
		}
	}
}

internal class StopMeasuring : LayerOperation
{
	public override void Apply()
	{
		base.Apply();
		if (this.Layer is not null)
		{
			// Only the flag is cleared; points and edges already recorded stay in place.
			this.Layer.IsMeasuring = false;
		}
	}
}

internal class MergeEdges : LayerOperation
{
	private int startEdgeId;

	public int StartEdgeId
	{
		get => this.startEdgeId;
		set => this.startEdgeId = value;
	}

	private int endEdgeId;

	public int EndEdgeId
	{
		get => this.endEdgeId;
		set => this.endEdgeId = value;
	}

	private EdgeType? edgeType;

	/// <summary>
	/// The optional new edge kind; Measurement holds the measurement.
	/// </summary>
	public EdgeType? NewEdgeKind
	{
		get => this.edgeType;
		set => this.edgeType = value;
	}

	public MergeEdges(Measurement measurement, Edge first, Edge second, EdgeType? edgeType)
	{
		base.Measurement = measurement;
		this.StartEdgeId = first.Id;
		this.EndEdgeId = second.Id;
		// The ids are ordered so StartEdgeId is never greater than EndEdgeId, letting Apply walk
		// forward along Next links whatever order the edges were passed in.
		if (this.StartEdgeId > this.EndEdgeId)
		{
			this.StartEdgeId = second.Id;
			this.EndEdgeId = first.Id;
		}

		this.NewEdgeKind = edgeType;
	}

	public override void Apply()
	{
		base.Apply();
		if (base.Measurement is null) return;

		CoreEdge? start = null, end = null;
		foreach (var layer in base.Measurement.Layers)
		{
			// A layer is chosen by whether StartEdgeId lies between the ids of its first and last
			// entries, which relies on entry ids rising within each layer; only the first matching
			// layer is searched.
			if (layer.LayerEntries.Count > 0 && this.StartEdgeId >= layer.LayerEntries.First().Id && this.StartEdgeId <= layer.LayerEntries.Last().Id)
			{
				start = layer.LayerEntries.Find(IsStartEdge);
				break;
			}
		}
		if (start is null) return;
		List<CoreEdge> selected = [start];
		// Edges are collected along Next until EndEdgeId is reached. With start 3 and end 5, the
		// chain 3, 4, 5 selects all three; the chain 3, 4, 6 passes 5, so the selection is cleared
		// and nothing changes; a chain that ends before 5 leaves end null with the same result.
		for (CoreEdge? e = start.Next; e != null; e = e.Next)
		{
			if (e.Id < this.EndEdgeId)
			{
				selected.Add(e);
			}
			else if (e.Id == this.EndEdgeId)
			{
				selected.Add(e);
				end = e;
				break;
			}
			else
			{
				selected.Clear();
				break;
			}
		}

		if (selected.Count > 0 && end != null)
		{
			// A fresh stamp becomes the merged segment; it is taken before any neighbours are
			// restamped.
			ulong newGroup = VisitStamp.NextStamp;
			// When the edge before the start or after the end carries the same segment, that
			// neighbour is handed to StampForward or StampBackward before the selected edges
			// receive the new stamp.
			if (start.Previous is not null && start.Previous.Segment == start.Segment)
			{
				VisitStamp.StampForward(start.Previous, start.Segment);
			}

			if (end.Next is not null && end.Next.Segment == end.Segment)
			{
				VisitStamp.StampBackward(end.Next, end.Segment);
			}
			// Every selected edge, both ends included, gets the new segment and, when NewEdgeKind
			// is set, the new edge kind.
			foreach (CoreEdge e in selected)
			{
				if (this.NewEdgeKind.HasValue)
				{
					e.EdgeKind = this.NewEdgeKind.Value;
				}

				e.Segment = newGroup;
			}
		}
	}

	private bool IsStartEdge(CoreEdge e) => e.Id == this.StartEdgeId;
}

internal class DetachEdge : LayerOperation
{
	private int edgeId;

	private int EdgeId
	{
		get => this.edgeId;
		set => this.edgeId = value;
	}

	public DetachEdge(Measurement measurement, Edge edge)
	{
		this.Measurement = measurement;
		this.EdgeId = edge.Id;
	}

	public override void Apply()
	{
		base.Apply();
		if (this.Measurement is null) return;

		CoreEdge? start = null;
		foreach (var layer in this.Measurement.Layers)
		{
			// The owning layer is found as in MergeEdges, by the id range of its first and last
			// entries.
			if (layer.LayerEntries.Count > 0 && this.EdgeId >= layer.LayerEntries.First().Id && this.EdgeId <= layer.LayerEntries.Last().Id)
			{
				start = layer.LayerEntries.Find(IsDetachedEdge);
				break;
			}
		}
		if (start is null) return;

		// If the edge has no successor, or its successor is already in another segment, nothing is
		// restamped.
		if (start.Next is null || start.Next.Segment != start.Segment) return;

		// The edge goes to StampForward and its successor to StampBackward, each with the segment
		// value they share.
		VisitStamp.StampForward(start, start.Segment);
		if (start.Next != null)
		{
			VisitStamp.StampBackward(start.Next, start.Next.Segment);
		}
	}

	private bool IsDetachedEdge(CoreEdge e) => e.Id == this.EdgeId;
}
