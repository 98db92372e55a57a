// Stands in for WW.Cad.Model.Entities (WW.Cad library): colours and the entities the exporters add; each writes its DXF group codes.
using System.Collections.Generic;
using WW.Cad.IO;
using WW.Cad.Model.Tables;
using WW.Math;

namespace WW.Cad.Model.Entities
{
    /// <summary>ByLayer (default) or a 24-bit RGB colour marked by bit 24.</summary>
    public struct EntityColor
    {
        internal const int RgbFlag = 0x1000000;
        internal readonly int Data;
        internal EntityColor(int data) => Data = data;
        public static readonly EntityColor ByLayer = default;
        public static EntityColor CreateFromRgb(int rgb) => new EntityColor(RgbFlag | (rgb & 0xFFFFFF));
        public static EntityColor CreateFromRgb(byte r, byte g, byte b) => CreateFromRgb((r << 16) | (g << 8) | b);
        public Color ToColor() => new Color(Data);
    }

    public static class EntityColors
    {
        public static readonly EntityColor LightBlue = EntityColor.CreateFromRgb(173, 216, 230);
    }

    public abstract class DxfEntity
    {
        public EntityColor Color { get; set; }
        public DxfLayer Layer { get; set; }
        /// <summary>-1 is ByLayer.</summary>
        public short LineWeight { get; set; } = -1;
        public DxfLineType LineType { get; set; }

        internal abstract void Write(DxfOut o);

        internal void Head(DxfOut o, string type, string subclass, EntityColor? color = null)
        {
            o.P(0, type);
            o.P(100, "AcDbEntity");
            o.P(8, Layer?.Name ?? "0");
            if (LineType != null) o.P(6, LineType.Name);
            o.Color((color ?? Color).Data);
            o.P(370, LineWeight);
            if (subclass != null) o.P(100, subclass);
        }
    }

    public class DxfLine : DxfEntity
    {
        public DxfLine(Point2D start, Point2D end) : this(new Point3D(start.X, start.Y, 0), new Point3D(end.X, end.Y, 0)) { }
        public DxfLine(Point3D start, Point3D end) { Start = start; End = end; }
        public Point3D Start { get; set; }
        public Point3D End { get; set; }
        internal override void Write(DxfOut o) { Head(o, "LINE", "AcDbLine"); o.Pt(10, Start); o.Pt(11, End); }
    }

    public class DxfPoint : DxfEntity
    {
        public DxfPoint(Point2D position) : this(new Point3D(position.X, position.Y, 0)) { }
        public DxfPoint(Point3D position) => Position = position;
        public Point3D Position { get; set; }
        internal override void Write(DxfOut o) { Head(o, "POINT", "AcDbPoint"); o.Pt(10, Position); }
    }

    public enum TextHorizontalAlignment : short { Left = 0, Middle = 4 }

    public class DxfText : DxfEntity
    {
        public Point3D AlignmentPoint1 { get; set; }
        public Point3D AlignmentPoint2 { get; set; }
        public string Text { get; set; }
        public double Height { get; set; } = 1;
        /// <summary>Radians.</summary>
        public double Rotation { get; set; }
        public double WidthFactor { get; set; } = 1;
        public TextHorizontalAlignment HorizontalAlignment { get; set; }

        internal override void Write(DxfOut o)
        {
            Head(o, "TEXT", "AcDbText");
            o.Pt(10, AlignmentPoint1);
            o.P(40, Height);
            o.P(1, Text ?? "");
            o.P(50, DxfOut.Deg(Rotation));
            o.P(41, WidthFactor);
            o.P(72, (short)HorizontalAlignment);
            o.Pt(11, AlignmentPoint2);
            o.P(100, "AcDbText");
        }
    }

    public class DxfCircle : DxfEntity
    {
        public DxfCircle() { }
        public DxfCircle(Point3D center, double radius) { Center = center; Radius = radius; }
        public Point3D Center { get; set; }
        public double Radius { get; set; }
        internal override void Write(DxfOut o) { Head(o, "CIRCLE", "AcDbCircle"); o.Pt(10, Center); o.P(40, Radius); }
    }

    /// <summary>Angles in radians, counter-clockwise from StartAngle to EndAngle.</summary>
    public class DxfArc : DxfCircle
    {
        public DxfArc() { }
        public DxfArc(Point3D center, double radius, double startAngle, double endAngle) : base(center, radius)
        {
            StartAngle = startAngle; EndAngle = endAngle;
        }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }

        /// <summary>
        /// Arc of the given radius from start to end through middle (in the XY plane at start's Z). The centre
        /// lies on the chord's bisector, on the side whose circle passes nearest middle. A chord longer than the
        /// diameter fails, unless growRadius lets the radius grow to half the chord.
        /// </summary>
        public bool InitializeFromThreePointsAndRadius(Point3D start, Point3D middle, Point3D end, double radius, bool growRadius)
        {
            double dx = end.X - start.X, dy = end.Y - start.Y, half = System.Math.Sqrt(dx * dx + dy * dy) / 2;
            if (half == 0 || radius <= 0 || half > radius && !growRadius) return false;
            radius = System.Math.Max(radius, half);
            double h = System.Math.Sqrt(radius * radius - half * half), mx = (start.X + end.X) / 2, my = (start.Y + end.Y) / 2;
            double nx = -dy / (2 * half) * h, ny = dx / (2 * half) * h;
            var c1 = new Point3D(mx + nx, my + ny, start.Z);
            var c2 = new Point3D(mx - nx, my - ny, start.Z);
            Center = System.Math.Abs(Dist(middle, c1) - radius) <= System.Math.Abs(Dist(middle, c2) - radius) ? c1 : c2;
            Radius = radius;
            double a0 = Angle(start), a1 = Angle(end), am = Angle(middle);
            bool ccw = Norm(am - a0) <= Norm(a1 - a0);
            StartAngle = ccw ? a0 : a1;
            EndAngle = ccw ? a1 : a0;
            return true;
        }

        private static double Dist(Point3D a, Point3D b) => System.Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        private double Angle(Point3D p) => System.Math.Atan2(p.Y - Center.Y, p.X - Center.X);
        private static double Norm(double a) => (a % (2 * System.Math.PI) + 2 * System.Math.PI) % (2 * System.Math.PI);

        internal override void Write(DxfOut o)
        {
            Head(o, "ARC", "AcDbCircle");
            o.Pt(10, Center);
            o.P(40, Radius);
            o.P(100, "AcDbArc");
            o.P(50, DxfOut.Deg(StartAngle));
            o.P(51, DxfOut.Deg(EndAngle));
        }
    }

    /// <summary>Written as LWPOLYLINE.</summary>
    public class DxfLwPolyline : DxfEntity
    {
        public class Vertex
        {
            public Vertex(Point2D position) => Position = position;
            public Point2D Position { get; set; }
        }

        public List<Vertex> Vertices { get; } = new List<Vertex>();
        public bool Closed { get; set; }

        internal override void Write(DxfOut o)
        {
            Head(o, "LWPOLYLINE", "AcDbPolyline");
            o.P(90, Vertices.Count);
            o.P(70, (short)(Closed ? 1 : 0));
            foreach (var v in Vertices) { o.P(10, v.Position.X); o.P(20, v.Position.Y); }
        }
    }

    public class DxfPolyline2D : DxfLwPolyline
    {
        public DxfPolyline2D(Point2D[] points)
        {
            foreach (var p in points) Vertices.Add(new Vertex(p));
        }
    }

    public enum BoundaryPathType { Polyline = 2 }

    /// <summary>Solid fill bounded by polyline paths.</summary>
    public class DxfHatch : DxfEntity
    {
        public class BoundaryPath
        {
            public class Polyline
            {
                public Polyline(bool closed, Point2D[] vertices) { Closed = closed; Vertices = vertices; }
                public bool Closed { get; }
                public Point2D[] Vertices { get; }
            }

            public BoundaryPath(BoundaryPathType type) => Type = type;
            public BoundaryPathType Type { get; }
            public bool IsNotClosed { get; set; }
            public Polyline PolylineData { get; set; }
        }

        public Point3D ElevationPoint { get; set; }
        public List<BoundaryPath> BoundaryPaths { get; } = new List<BoundaryPath>();

        internal override void Write(DxfOut o)
        {
            Head(o, "HATCH", "AcDbHatch");
            o.Pt(10, ElevationPoint);
            o.Pt(210, new Point3D(0, 0, 1));
            o.P(2, "SOLID");
            o.P(70, (short)1);
            o.P(71, (short)0);
            o.P(91, BoundaryPaths.Count);
            foreach (var path in BoundaryPaths)
            {
                var pl = path.PolylineData;
                o.P(92, (int)path.Type);
                o.P(72, (short)0);
                o.P(73, (short)(pl.Closed ? 1 : 0));
                o.P(93, pl.Vertices.Length);
                foreach (var v in pl.Vertices) { o.P(10, v.X); o.P(20, v.Y); }
                o.P(97, 0);
            }
            o.P(75, (short)0);
            o.P(76, (short)1);
            o.P(98, 0);
        }
    }

    public class DxfVertex3D
    {
        public DxfVertex3D(double x, double y, double z) => Position = new Point3D(x, y, z);
        public Point3D Position { get; }
    }

    /// <summary>A triangle of 0-based indices into the mesh's Vertices.</summary>
    public class DxfMeshFace
    {
        public DxfMeshFace(EntityColor color, short a, short b, short c) { Color = color; Corners = new[] { a, b, c }; }
        public EntityColor Color { get; }
        public short[] Corners { get; }
    }

    /// <summary>Written as a polyface-mesh POLYLINE with VERTEX records and SEQEND.</summary>
    public class DxfPolyfaceMesh : DxfEntity
    {
        public List<DxfVertex3D> Vertices { get; } = new List<DxfVertex3D>();
        public List<DxfMeshFace> Faces { get; } = new List<DxfMeshFace>();

        internal override void Write(DxfOut o)
        {
            Head(o, "POLYLINE", "AcDbPolyFaceMesh");
            o.P(66, (short)1);
            o.Pt(10, default);
            o.P(70, (short)64);
            o.P(71, (short)Vertices.Count);
            o.P(72, (short)Faces.Count);
            foreach (var v in Vertices)
            {
                Head(o, "VERTEX", "AcDbVertex");
                o.P(100, "AcDbPolyFaceMeshVertex");
                o.Pt(10, v.Position);
                o.P(70, (short)192);
            }
            foreach (var f in Faces)
            {
                Head(o, "VERTEX", "AcDbFaceRecord", f.Color);
                o.Pt(10, default);
                o.P(70, (short)128);
                for (var i = 0; i < f.Corners.Length; i++) o.P(71 + i, (short)(f.Corners[i] + 1));
            }
            Head(o, "SEQEND", null);
        }
    }
}
