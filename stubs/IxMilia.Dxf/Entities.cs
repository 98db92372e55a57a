// Stands in for IxMilia.Dxf.Entities: the entities the DXF exporters add, each giving its DXF code pairs and extents.
using System;
using System.Collections.Generic;

namespace IxMilia.Dxf.Entities
{
    public enum DxfEntityType { Arc, Circle, Line, Point, Text, Vertex }

    public enum DxfHorizontalTextJustification : short { Left = 0, Middle = 4 }

    public abstract class DxfEntity
    {
        public abstract DxfEntityType EntityType { get; }
        public string Layer { get; set; } = "0";
        /// <summary>0xRRGGBB, written as group 420 when set.</summary>
        public int? Color24Bit { get; set; }
        public short LineweightEnumValue { get; set; } = -1;

        internal IEnumerable<DxfPoint> ExtentsPoints => GetExtentsPoints();
        protected abstract IEnumerable<DxfPoint> GetExtentsPoints();

        internal void WritePairs(List<DxfCodePair> pairs, DxfAcadVersion version) => AddValuePairs(pairs, version, false, false);

        /// <summary>Adds the entity type and the AcDbEntity pairs; subclasses add theirs after.</summary>
        protected virtual void AddValuePairs(List<DxfCodePair> pairs, DxfAcadVersion version, bool outputHandles, bool writeXData)
        {
            pairs.Add(new DxfCodePair(0, EntityType.ToString().ToUpperInvariant()));
            pairs.Add(new DxfCodePair(100, "AcDbEntity"));
            pairs.Add(new DxfCodePair(8, Layer));
            pairs.Add(new DxfCodePair(370, LineweightEnumValue));
            if (Color24Bit.HasValue) pairs.Add(new DxfCodePair(420, Color24Bit.Value & 0xFFFFFF));
        }

        protected static void AddPoint(List<DxfCodePair> pairs, int code, DxfPoint p)
        {
            pairs.Add(new DxfCodePair(code, p.X));
            pairs.Add(new DxfCodePair(code + 10, p.Y));
            pairs.Add(new DxfCodePair(code + 20, p.Z));
        }
    }

    public class DxfLine : DxfEntity
    {
        public DxfLine(DxfPoint p1, DxfPoint p2) { P1 = p1; P2 = p2; }
        public DxfPoint P1 { get; set; }
        public DxfPoint P2 { get; set; }
        public override DxfEntityType EntityType => DxfEntityType.Line;
        protected override IEnumerable<DxfPoint> GetExtentsPoints() => new[] { P1, P2 };

        protected override void AddValuePairs(List<DxfCodePair> pairs, DxfAcadVersion version, bool outputHandles, bool writeXData)
        {
            base.AddValuePairs(pairs, version, outputHandles, writeXData);
            pairs.Add(new DxfCodePair(100, "AcDbLine"));
            AddPoint(pairs, 10, P1);
            AddPoint(pairs, 11, P2);
        }
    }

    public class DxfVertex : DxfEntity
    {
        public DxfVertex(DxfPoint location) => Location = location;
        public DxfPoint Location { get; set; }
        public override DxfEntityType EntityType => DxfEntityType.Vertex;
        protected override IEnumerable<DxfPoint> GetExtentsPoints() => new[] { Location };

        protected override void AddValuePairs(List<DxfCodePair> pairs, DxfAcadVersion version, bool outputHandles, bool writeXData)
        {
            base.AddValuePairs(pairs, version, outputHandles, writeXData);
            pairs.Add(new DxfCodePair(100, "AcDbVertex"));
            AddPoint(pairs, 10, Location);
        }
    }

    public class DxfText : DxfEntity
    {
        public DxfPoint Location { get; set; }
        public DxfPoint SecondAlignmentPoint { get; set; }
        public string Value { get; set; } = "";
        public double TextHeight { get; set; } = 1;
        public DxfHorizontalTextJustification HorizontalTextJustification { get; set; }
        public override DxfEntityType EntityType => DxfEntityType.Text;
        protected override IEnumerable<DxfPoint> GetExtentsPoints() => new[] { Location };

        protected override void AddValuePairs(List<DxfCodePair> pairs, DxfAcadVersion version, bool outputHandles, bool writeXData)
        {
            base.AddValuePairs(pairs, version, outputHandles, writeXData);
            pairs.Add(new DxfCodePair(100, "AcDbText"));
            AddPoint(pairs, 10, Location);
            pairs.Add(new DxfCodePair(40, TextHeight));
            pairs.Add(new DxfCodePair(1, Value));
            pairs.Add(new DxfCodePair(72, (short)HorizontalTextJustification));
            AddPoint(pairs, 11, SecondAlignmentPoint);
            pairs.Add(new DxfCodePair(100, "AcDbText"));
        }
    }

    public class DxfCircle : DxfEntity
    {
        public DxfCircle() { }
        public DxfCircle(DxfPoint center, double radius) { Center = center; Radius = radius; }
        public DxfPoint Center { get; set; }
        public double Radius { get; set; }
        public override DxfEntityType EntityType => DxfEntityType.Circle;

        protected override IEnumerable<DxfPoint> GetExtentsPoints() => new[]
        {
            new DxfPoint(Center.X - Radius, Center.Y - Radius, Center.Z), new DxfPoint(Center.X + Radius, Center.Y + Radius, Center.Z)
        };

        protected override void AddValuePairs(List<DxfCodePair> pairs, DxfAcadVersion version, bool outputHandles, bool writeXData)
        {
            base.AddValuePairs(pairs, version, outputHandles, writeXData);
            pairs.Add(new DxfCodePair(100, "AcDbCircle"));
            AddPoint(pairs, 10, Center);
            pairs.Add(new DxfCodePair(40, Radius));
        }
    }

    /// <summary>Angles in degrees, counter-clockwise from StartAngle to EndAngle.</summary>
    public class DxfArc : DxfCircle
    {
        public DxfArc() { }
        public DxfArc(DxfPoint center, double radius, double startAngle, double endAngle) : base(center, radius)
        {
            StartAngle = startAngle; EndAngle = endAngle;
        }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public override DxfEntityType EntityType => DxfEntityType.Arc;

        protected override void AddValuePairs(List<DxfCodePair> pairs, DxfAcadVersion version, bool outputHandles, bool writeXData)
        {
            base.AddValuePairs(pairs, version, outputHandles, writeXData);
            pairs.Add(new DxfCodePair(100, "AcDbArc"));
            pairs.Add(new DxfCodePair(50, StartAngle));
            pairs.Add(new DxfCodePair(51, EndAngle));
        }
    }
}
