// Stands in for IxMilia.Dxf's DxfFile, header, layers, points and code pairs: a drawing saved as DXF text (HEADER, TABLES, ENTITIES, EOF).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using IxMilia.Dxf.Entities;
using IxMilia.Dxf.Tables;

namespace IxMilia.Dxf
{
    public enum DxfAcadVersion { R2004 }

    public enum DxfDrawingUnits { English = 0, Metric = 1 }

    public struct DxfPoint
    {
        public DxfPoint(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public static DxfPoint operator +(DxfPoint a, DxfPoint b) => new DxfPoint(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    }

    public struct DxfVector
    {
        public DxfVector(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class DxfCodePair
    {
        public DxfCodePair(int code, object value) { Code = code; Value = value; }
        public int Code { get; }
        public object Value { get; }
    }

    public class DxfLineWeight
    {
        public short Value { get; set; }
    }

    public class DxfLayer
    {
        public DxfLayer(string name) => Name = name;
        public string Name { get; }
        public DxfLineWeight LineWeight { get; set; } = new DxfLineWeight();
    }

    public class DxfHeader
    {
        public DxfAcadVersion Version { get; set; }
        public DxfDrawingUnits DrawingUnits { get; set; }
        public DateTime CreationDateUniversal { get; set; } = DateTime.UtcNow;
        /// <summary>$INSUNITS: any enum whose values are the DXF unit codes.</summary>
        public Enum DefaultDrawingUnits { get; set; }

        public void SetDefaults()
        {
            Version = DxfAcadVersion.R2004;
            DrawingUnits = DxfDrawingUnits.English;
            DefaultDrawingUnits = null;
        }
    }

    public class DxfFile
    {
        public DxfHeader Header { get; } = new DxfHeader();
        public List<DxfLayer> Layers { get; } = new List<DxfLayer> { new DxfLayer("0") };
        public List<DxfViewPort> ViewPorts { get; } = new List<DxfViewPort> { new DxfViewPort("*ACTIVE") };
        public List<DxfEntity> Entities { get; } = new List<DxfEntity>();

        /// <summary>Writes DXF text; the drawing extents go into $EXTMIN/$EXTMAX.</summary>
        public void Save(Stream stream, bool asText)
        {
            var p = new List<DxfCodePair>();
            void Add(int code, object value) => p.Add(new DxfCodePair(code, value));
            var handle = 0;
            void Table(string name, int count) { Add(0, "TABLE"); Add(2, name); Add(5, (++handle).ToString("X")); Add(70, (short)count); }
            void Record(string type, string subclass, string name)
            {
                Add(0, type); Add(5, (++handle).ToString("X")); Add(100, "AcDbSymbolTableRecord"); Add(100, subclass); Add(2, name); Add(70, (short)0);
            }
            void Pt(int code, double x, double y, double z) { Add(code, x); Add(code + 10, y); Add(code + 20, z); }
            var extents = Entities.SelectMany(e => e.ExtentsPoints).ToList();

            Add(0, "SECTION"); Add(2, "HEADER");
            Add(9, "$ACADVER"); Add(1, "AC1018");
            Add(9, "$INSUNITS"); Add(70, Convert.ToInt16(Header.DefaultDrawingUnits ?? (object)0));
            Add(9, "$MEASUREMENT"); Add(70, (short)Header.DrawingUnits);
            Add(9, "$TDUCREATE"); Add(40, Header.CreationDateUniversal.ToOADate() + 2415018.5);
            if (extents.Any())
            {
                Add(9, "$EXTMIN"); Pt(10, extents.Min(e => e.X), extents.Min(e => e.Y), extents.Min(e => e.Z));
                Add(9, "$EXTMAX"); Pt(10, extents.Max(e => e.X), extents.Max(e => e.Y), extents.Max(e => e.Z));
            }
            Add(0, "ENDSEC");

            Add(0, "SECTION"); Add(2, "TABLES");
            Table("VPORT", ViewPorts.Count);
            foreach (var v in ViewPorts)
            {
                Record("VPORT", "AcDbViewportTableRecord", v.Name);
                Pt(16, v.ViewDirection.X, v.ViewDirection.Y, v.ViewDirection.Z);
                Pt(17, v.TargetViewPoint.X, v.TargetViewPoint.Y, v.TargetViewPoint.Z);
                Add(40, v.ViewHeight);
                Add(76, (short)(v.GridOn ? 1 : 0));
                Add(281, (short)v.RenderMode);
            }
            Add(0, "ENDTAB");
            Table("LTYPE", 1);
            Record("LTYPE", "AcDbLinetypeTableRecord", "CONTINUOUS");
            Add(3, "Solid line"); Add(72, (short)65); Add(73, (short)0); Add(40, 0.0);
            Add(0, "ENDTAB");
            Table("LAYER", Layers.Count);
            foreach (var l in Layers)
            {
                Record("LAYER", "AcDbLayerTableRecord", l.Name);
                Add(62, (short)7); Add(6, "CONTINUOUS"); Add(370, l.LineWeight.Value);
            }
            Add(0, "ENDTAB");
            Add(0, "ENDSEC");

            Add(0, "SECTION"); Add(2, "ENTITIES");
            foreach (var e in Entities) e.WritePairs(p, Header.Version);
            Add(0, "ENDSEC");
            Add(0, "EOF");

            using var w = new StreamWriter(stream, new UTF8Encoding(false), 4096, true) { NewLine = "\r\n" };
            foreach (var pair in p)
            {
                w.WriteLine(pair.Code.ToString().PadLeft(3));
                w.WriteLine(pair.Value is double d ? d.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
            }
        }
    }
}
