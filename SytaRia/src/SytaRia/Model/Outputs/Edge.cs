namespace SytaRia.Model.Outputs
{
    using global::SytaRia.Model.Sortables;
    using global::SytaRia.Model.Outputs.Walls;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Numerics;

    /// <summary>
    /// An edge that connects two <see cref="Point"/>s in a <see cref="Measurement"/> and is mapped to a certain <see cref="MeasurementLayer"/>.
    /// </summary>
    public class Edge : ISortable2
    {
        #region Enumerated types

        /// <summary>
        /// The type of an output <see cref="Edge"/>.
        /// </summary>
        public enum EdgeType
        {
            /// <summary>A straight line segment.</summary>
            StraightLine,
            TraceLine,
            /// <summary>
            /// A curve's length is the path from the start through each intermediate point to the
            /// end, so the result depends on the order of the intermediate points.
            /// </summary>
            Curve,
            Circle,
            IgnoreLine,
            Wall,
            Hidden,
            Point,
            IgnorePoint,
            Gap,
        }

        #endregion

        #region Fields - Backing - Interface

        private int m_id;
        private EdgeType m_type;
        internal int startCoreId;
        internal int endCoreId;
        private ulong m_segment_id;
        private Edge m_prev_edge;
        private Edge m_next_edge;

        #endregion

        #region Fields - Core
        private float m_timestamp;
        private Vector3[] m_pointsXYZ;
        private Vector2[] m_points;
        private Vector3? m_startPointXYZ;
        private Vector3 m_endPointXYZ;
        private Vector2? m_startPoint;
        private Vector2 m_endPoint;
        private List<Warning> m_warnings;
        private Measurement m_measurement;
        private MeasurementLayer m_layer;
        private bool m_completeEdge;
        private List<Point> m_linked_points;
        private FeatureType? m_requested_wall_type;
        private Vector3 m_edge_normal;
        private bool m_inferred_edge;
        private float m_wall_thickness_offset;

        /// <inheritdoc/>
        public int Id { get => m_id; internal set => m_id = value; }
        public EdgeType Type { get => m_type; internal set => m_type = value; }
        /// <inheritdoc/>
        public ulong SegmentId { get => m_segment_id; internal set => m_segment_id = value; }
        public Edge Previous { get => m_prev_edge; internal set => m_prev_edge = value; }
        public Edge Next { get => m_next_edge; internal set => m_next_edge = value; }

        public float Timestamp { get => m_timestamp; internal set => m_timestamp = value; }
        public Vector3[] CurvePoints_XYZ { get => m_pointsXYZ; internal set => m_pointsXYZ = value; }
        public Vector2[] CurvePoints_XY { get => m_points; internal set => m_points = value; }
        public Vector3? StartXyz { get => m_startPointXYZ; internal set => m_startPointXYZ = value; }
        public Vector3 EndXyz { get => m_endPointXYZ; internal set => m_endPointXYZ = value; }
        public Vector2? StartXy { get => m_startPoint; internal set => m_startPoint = value; }
        public Vector2 EndXy { get => m_endPoint; internal set => m_endPoint = value; }
        public List<Warning> Warnings { get => m_warnings; internal set => m_warnings = value; }
        public Measurement Measurement { get => m_measurement; internal set => m_measurement = value; }
        public MeasurementLayer Layer { get => m_layer; internal set => m_layer = value; }
        public bool IsCompleteEdge { get => m_completeEdge; internal set => m_completeEdge = value; }

        public Vector2? StartPoint => StartXy;
        public Vector2 EndPoint => EndXy;

        internal List<Point> SourcePoints { get => m_linked_points; set => m_linked_points = value; }
        internal FeatureType? WallFeature { get => m_requested_wall_type; set => m_requested_wall_type = value; }
        public Vector3 EdgeNormal { get => m_edge_normal; internal set => m_edge_normal = value; }
        public bool IsInferred { get => m_inferred_edge; internal set => m_inferred_edge = value; }
        public float WallThicknessOffset { get => m_wall_thickness_offset; internal set => m_wall_thickness_offset = value; }

        #endregion

        #region Init

        internal Edge() { }

        /// <summary>
        /// Builds a flat edge: each 2D point gets a 3D copy with Z set to 0. A null start stays
        /// null in both forms, so the edge has only an end point.
        /// </summary>
        internal Edge(int id, Vector2? start, Vector2 end, EdgeType type = EdgeType.StraightLine)
        {
            Id = id;
            StartXy = start;
            StartXyz = start == null ? null : VectorExtensions2.ToVector3(start.Value, 0f);
            EndXy = end;
            EndXyz = VectorExtensions2.ToVector3(end, 0f);
            Type = type;
        }

        /// <summary>
        /// Same as the constructor that takes an id, but draws the next id from
        /// EdgeConverter.NextEdgeId().
        /// </summary>
        internal Edge(Vector2? start, Vector2 end, EdgeType type = EdgeType.StraightLine)
        {
            Id = EdgeConverter.NextEdgeId();
            StartXy = start;
            StartXyz = start == null ? null : VectorExtensions2.ToVector3(start.Value, 0f);
            EndXy = end;
            EndXyz = VectorExtensions2.ToVector3(end, 0f);
            Type = type;
        }

        #endregion

        #region Functions - Internal

        /// <summary>
        /// Clears links, position and ownership but leaves Id, Type, curve points, warnings, normal
        /// and source points unchanged. The start becomes a zero vector rather than null, so after
        /// a reset the length is 0 instead of NaN.
        /// </summary>
        internal void Reset()
        {
            Previous = null;
            Next = null;
            Timestamp = default;
            StartXyz = Vector3.Zero;
            EndXyz = Vector3.Zero;
            StartXy = Vector2.Zero;
            EndXy = Vector2.Zero;
            Measurement = null;
            Layer = null;
            SegmentId = 0;
        }

        /// <summary>
        /// Flattens Z first and then projects to XY, so the 2D and 3D coordinates agree. This order
        /// matters: projecting first would read the old Z. A null start stays null.
        /// </summary>
        internal void RefreshPlanarCoordinates()
        {
            StartXyz = StartXyz.HasValue ? VectorExtensions2.FlattenZ(StartXyz.Value) : null;
            StartXy = StartXyz.HasValue ? VectorExtensions2.ToVector2(StartXyz.Value) : null;

            EndXyz = VectorExtensions2.FlattenZ(EndXyz);
            EndXy = VectorExtensions2.ToVector2(EndXyz);

            EdgeNormal = VectorExtensions2.FlattenZ(EdgeNormal);
        }

        /// <summary>
        /// Link ids are -1 when there is no previous or next core edge.
        /// </summary>
        internal void LoadFrom(CoreEdge edgeNS)
        {
            // Set values from input Edge
            Id = edgeNS.Id;
            Type = edgeNS.EdgeKind;
            startCoreId = edgeNS.Previous?.Id ?? -1;
            endCoreId = edgeNS.Next?.Id ?? -1;
            Timestamp = edgeNS.EndPoint.Timestamp;

            // Where the start comes from, in order: the edge's own start point, then the previous
            // edge's end point. If neither exists the start is null and the edge's lengths are
            // NaN.
            if (edgeNS.StartPoint is not null)
            {
                StartXyz = edgeNS.StartPoint.XYZ;
            }
            else if (edgeNS.Previous is not null)
            {
                StartXyz = edgeNS.Previous.EndPoint.XYZ;
            }
            else
            {
                StartXyz = null;
            }

            EndXyz = edgeNS.EndPoint.XYZ;
            // Only curved types keep intermediate points; any earlier 3D curve points are dropped.
            // Only the 3D array is filled here; CurvePoints_XY stays unset until something else
            // fills it.
            if (IsCurved(Type) && edgeNS.IntermediatePoints.Count > 0)
            {
                CurvePoints_XYZ = new Vector3[edgeNS.IntermediatePoints.Count];
                for (int i = 0; i < edgeNS.IntermediatePoints.Count; i++)
                {
                    CurvePoints_XYZ[i] = edgeNS.IntermediatePoints[i].XYZ;
                }
            }
            else
            {
                CurvePoints_XYZ = null;
            }
            SegmentId = edgeNS.Segment;
        }

        /// <summary>
        /// These three types are measured along their curve points. All other types are measured as
        /// a straight chord.
        /// </summary>
        internal static bool IsCurved(EdgeType type)
        {
            return type == EdgeType.TraceLine || type == EdgeType.Curve || type == EdgeType.Circle;
        }

        internal void AddWarning(Warning warning)
        {
            // The warnings list is created on the first warning, so Warnings is null until then.
            if (Warnings == null) Warnings = [];

            Warnings.Add(warning);
        }

        #endregion

        #region Functions - Edge Length (3D & 2D) Checks

        /// <summary>
        /// Calculate edge length on either in 2D (when flag3D is <c>false</c>) or 3D.
        /// The lengths account for all curves if they exist.
        /// </summary>
        /// <returns>The edge length</returns>
        public float CalculateEdgeLength(bool flag3D = true)
        {
            float edgeLength = 0;

            if (flag3D)
                edgeLength = Length3D();
            else
                edgeLength = Length2D();

            return edgeLength;
        }

        /// <summary>
        /// Calculate edge length - segment sum, if available
        /// </summary>
        /// <returns>The sum of edge lengths in the segment</returns>
        public float CalculateEdgeSegmentLength(bool flag3D = true)
        {
            // Sums the lengths of this edge and of every linked edge next to it with the same
            // nonzero SegmentId. The walk stops at the first edge with a different id. Example:
            // neighbours of 2, NaN and 3 give 5. The result is NaN only when nothing finite adds
            // up to more than 0.
            float totalLength = 0;
            bool hasNaN = false;

            // Attempt to calculate for the current edge. This may yield NaN for lines with no length defined.
            float edgeLength = CalculateEdgeLength(flag3D);
            if (float.IsNaN(edgeLength))
            {
                hasNaN = true;
            }
            else
            {
                totalLength = edgeLength;
            }

            // If the edge is segmented
            if (SegmentId != 0)
            {
                // Traverse previous edges within the same segment
                Edge prevEdge = this.Previous;
                while (prevEdge != null && prevEdge.SegmentId == SegmentId)
                {
                    edgeLength = prevEdge.CalculateEdgeLength(flag3D);
                    if (float.IsNaN(edgeLength))
                    {
                        hasNaN = true;
                    }
                    else
                    {
                        totalLength += edgeLength;
                    }
                    prevEdge = prevEdge.Previous;
                }

                // Traverse next edges within the same segment
                Edge nextEdge = this.Next;
                while (nextEdge != null && nextEdge.SegmentId == SegmentId)
                {
                    edgeLength = nextEdge.CalculateEdgeLength(flag3D);
                    if (float.IsNaN(edgeLength))
                    {
                        hasNaN = true;
                    }
                    else
                    {
                        totalLength += edgeLength;
                    }
                    nextEdge = nextEdge.Next;
                }
            }

            // Return NaN only if totalLength is 0 and there was an NaN value
            return (totalLength == 0 && hasNaN) ? float.NaN : totalLength;
        }

        /// <summary>
        /// With curve points, the length is start→p0 + p0→p1 + … + pn→end. With no start, the
        /// start→p0 leg is skipped and the result is a number, not NaN. Without curve points and
        /// without a start, the result is NaN.
        /// </summary>
        internal float Length3D()
        {
            float length = 0;
            // If more than 2 points exists, add distance from each point for a higher accuracy.
            if (IsCurved(Type) && CurvePoints_XYZ != null && CurvePoints_XYZ.Length > 0)
            {
                if (StartXyz != null)
                    length = (CurvePoints_XYZ[0] - StartXyz.Value).Length();

                for (int p = 1; p < CurvePoints_XYZ.Length; p++)
                {
                    length += (CurvePoints_XYZ[p] - CurvePoints_XYZ[p - 1]).Length();
                }
                length += (EndXyz - CurvePoints_XYZ[CurvePoints_XYZ.Length - 1]).Length();
            }
            else if (StartXyz != null)
            {
                length = (EndXyz - StartXyz.Value).Length();
            }
            else
            {
                length = float.NaN;
            }

            return length;
        }

        /// <summary>
        /// The same rule as Length3D, but on the XY arrays. These can differ from the 3D arrays,
        /// because LoadFrom only fills the XYZ points.
        /// </summary>
        internal float Length2D()
        {
            float length = 0;

            // If more than 2 points exists, add distance from each point for a higher accuracy.
            if (IsCurved(Type) && CurvePoints_XY != null && CurvePoints_XY.Length > 0)
            {
                if (StartXy != null)
                    length = (CurvePoints_XY[0] - StartXy.Value).Length();

                for (int p = 1; p < CurvePoints_XY.Length; p++)
                {
                    length += (CurvePoints_XY[p] - CurvePoints_XY[p - 1]).Length();
                }
                length += (EndXy - CurvePoints_XY[CurvePoints_XY.Length - 1]).Length();
            }
            else if (StartXy != null)
            {
                length = (EndXy - StartXy.Value).Length();
            }
            else
            {
                length = float.NaN;
            }

            return length;
        }

        public bool HasCurvePoints3D()
        {
            return CurvePoints_XYZ != null && CurvePoints_XYZ.Length > 0;
        }

        public bool HasCurvePoints2D()
        {
            return CurvePoints_XY != null && CurvePoints_XY.Length > 0;
        }

        #endregion

        #region Functions - Edit

        /// <summary>
        /// Does nothing unless both forms of the start exist. The normal is negated so it stays on
        /// the same side of the now-reversed edge, and the curve points run from the new start.
        /// </summary>
        public void Reverse()
        {
            if (StartXyz != null && StartXy != null)
            {
                // Swap XYZ 0 with 1
                var tempXYZ = this.StartXyz;
                this.StartXyz = this.EndXyz;
                this.EndXyz = tempXYZ!.Value;

                // Swap XY 0 with 1
                var tempXY = this.StartXy;
                this.StartXy = this.EndXy;
                this.EndXy = tempXY!.Value;

                this.EdgeNormal = -this.EdgeNormal;
                if (CurvePoints_XYZ != null) Array.Reverse(CurvePoints_XYZ);
                if (CurvePoints_XY != null) Array.Reverse(CurvePoints_XY);
            }
        }

        /// <summary>
        /// Rotates first, then translates. Swapping the order would rotate the translation as well.
        /// Translation adds no Z, so heights are kept. An edge without a start moves only its end
        /// and its curve and source points.
        /// </summary>
        public void Transpose(Vector2 origin, Vector2 translation, Quaternion rotation)
        {
            EdgeConverter.RotateEdge(this, origin, rotation);

            if (StartXyz != null && StartXy != null)
            {
                // Apply the translation vector to both StartXyz and StartXy
                StartXyz += VectorExtensions2.ToVector3(translation, 0f);
                StartXy += translation;
            }

            // Apply the translation vector to both EndXyz and EndXy
            EndXyz += VectorExtensions2.ToVector3(translation, 0f);
            EndXy += translation;

            // Curve and source points move with the edge, as they were rotated with it.
            CurvePoints_XYZ = CurvePoints_XYZ?.Select(p => p + VectorExtensions2.ToVector3(translation, 0f)).ToArray();
            CurvePoints_XY = CurvePoints_XY?.Select(p => p + translation).ToArray();
            for (var i = 0; i < SourcePoints?.Count; i++)
            {
                var point = SourcePoints[i];
                point.Translate(VectorExtensions2.ToVector3(translation, 0f));
                SourcePoints[i] = point;
            }
        }

        /// <summary>
        /// The start is pushed back by distance along the edge direction, so the edge gets longer
        /// at its start. Only StartXy moves; StartXyz is rebuilt from it with Z set to 0.
        /// </summary>
        public void ExtendStart(float distance)
        {
            if (StartXy is null) return;

            Vector2 a_xy;
            // A zero-length edge has no direction. The direction then comes from the normal of its
            // single source point, and if there is not exactly one source point the method does
            // nothing.
            var flag_clipped = VectorExtensions2.ApproximatelyEquals2D(StartXy.Value, EndXy, null);
            if (!flag_clipped)
            {
                a_xy = VectorExtensions2.Normalized2D(EdgeConverter.ToDirection2D(this));
            }
            else
            {
                if (this.m_linked_points is null || this.m_linked_points.Count != 1) return;
                var point = m_linked_points.Single();
                var lineDir = VectorExtensions2.ToVector2(point.Normal);

                // Rotating by identity leaves lineDir unchanged.
                var projectionQuaternion = Quaternion.Identity;
                a_xy = VectorExtensions2.RotateAroundPoint2D(lineDir, Vector2.Zero, projectionQuaternion);
            }

            var offset = -(a_xy * distance);
            StartXy = StartXy + offset;
            StartXyz = VectorExtensions2.ToVector3(StartXy.Value, 0f);
        }

        /// <summary>
        /// Moves the end forward by distance along the edge direction. It returns early when there
        /// is no start, because the direction is taken from start to end. EndXyz is rebuilt with Z
        /// set to 0.
        /// </summary>
        public void ExtendEnd(float distance)
        {
            if (StartXy is null) return;

            Vector2 a_xy;
            var flag_clipped = VectorExtensions2.ApproximatelyEquals2D(StartXy.Value, EndXy, null);
            if (!flag_clipped)
            {
                a_xy = VectorExtensions2.Normalized2D(EdgeConverter.ToDirection2D(this));
            }
            else
            {
                if (this.m_linked_points is null || this.m_linked_points.Count != 1) return;
                var point = m_linked_points.Single();
                var lineDir = VectorExtensions2.ToVector2(point.Normal);

                var projectionQuaternion = Quaternion.Identity;
                a_xy = VectorExtensions2.RotateAroundPoint2D(lineDir, Vector2.Zero, projectionQuaternion);
            }

            var offset = a_xy * distance;
            EndXy = EndXy + offset;
            EndXyz = VectorExtensions2.ToVector3(EndXy, 0f);
        }

        #endregion

        public override string ToString()
        {
            // The count covers the end, the curve points and the start if present. Example: a
            // start, 3 curve points and an end give 5.
            int numPoints = 1; // Always start with end, segments only draw end points

            if (CurvePoints_XYZ != null) numPoints += CurvePoints_XYZ.Length;
            if (StartXyz != null) numPoints += 1;

            return $"{nameof(Edge)} (" +
                $"{Id}) " +
                $"({Type}) " +
                $"SP:({StartXyz?.ToString("0.00") ?? "N/A"}) " +
                $"EP:({EndXyz.ToString("0.00")}) " +
                $"NumPoints:{numPoints} " +
                $"Segment:{SegmentId}";
        }
    }
}
