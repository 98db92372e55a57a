/*
 * Holds one room's mutable state: its edges, measurement direction, anchoring to another room's
 * edge, frames, placement as origin plus rotation, outline and wall junctions. The constructor
 * sets the identifying and measurement fields and works out IsClosed from the edges. The remaining
 * collections start empty and are filled by other code.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using SytaRia.Model;
using SytaRia.Model.Outputs;
using Exception = System.Exception;


    internal class RoomData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<Edge> Edges { get; set; }
        public Dictionary<Edge, float> EdgeLengths { get; set; } = new();
        public bool IsMeasuring { get; set; }
        public bool IsClosed { get; set; }
        public MeasurementDirection Direction { get; set; }
        public int? AnchorEdge { get; set; }
        public int? AnchorRoom { get; set; }
        public LineSegment PrimaryFrame { get; set; }
        public LineSegment SecondaryFrame { get; set; }
        public Dictionary<int, LineSegment> FrameByIndex { get; set; } = new();
        public Vector2 Origin { get; set; } = Vector2.Zero;
        public Quaternion Rotation { get; set; } = Quaternion.Identity;
        public List<Vector2> Outline { get; set; } = new();
        public List<WallJunction> Junctions { get; set; } = new();

        public RoomData(
            int id, 
            string label, 
            List<Edge> edges, 
            MeasurementDirection direction,
            bool isMeasuring = false,
            int? anchorEdgeId = null,
            LineSegment primaryFrame = null)
        {
            Id = id;
            Name = label;
            Edges = edges;
            Direction = direction;
            IsMeasuring = isMeasuring;
            AnchorEdge = anchorEdgeId;
            PrimaryFrame = primaryFrame;
            // IsClosed is computed only here, so it does not change if Edges is replaced or
            // modified later.
            IsClosed = EdgeConverter.IsMeasurementClosed(edges);
        }
    }
