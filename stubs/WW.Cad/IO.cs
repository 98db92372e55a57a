// Stands in for WW.Cad.IO (WW.Cad library): writes the model as DXF text (R2000 sections HEADER, TABLES, ENTITIES, EOF) and reads
// LINE, POINT and LWPOLYLINE entities back. DWG needs the commercial binary format, so DwgWriter writes the same DXF content.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using WW.Cad.Base;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Tables;
using WW.Math;

namespace WW.Cad.IO
{
    internal sealed class DxfOut
    {
        private readonly TextWriter _w;
        internal DxfOut(TextWriter w) => _w = w;

        internal static double Deg(double radians) => (radians * 180 / System.Math.PI % 360 + 360) % 360;

        internal void P(int code, object value)
        {
            _w.WriteLine(code.ToString().PadLeft(3));
            _w.WriteLine(value is double d ? d.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        internal void Pt(int code, Point3D p) { P(code, p.X); P(code + 10, p.Y); P(code + 20, p.Z); }

        internal void Color(int data)
        {
            if ((data & EntityColor.RgbFlag) != 0) P(420, data & 0xFFFFFF);
            else P(62, (short)256);
        }

        private int _handle;
        internal void Table(string name, int count) { P(0, "TABLE"); P(2, name); P(5, (++_handle).ToString("X")); P(70, (short)count); }

        internal void Record(string type, string subclass, string name)
        {
            P(0, type); P(5, (++_handle).ToString("X")); P(100, "AcDbSymbolTableRecord"); P(100, subclass); P(2, name); P(70, (short)0);
        }
    }

    public static class DxfWriter
    {
        public static void Write(Stream stream, DxfModel model)
        {
            using var w = new StreamWriter(stream, new UTF8Encoding(false), 4096, true) { NewLine = "\r\n" };
            var o = new DxfOut(w);
            o.P(0, "SECTION"); o.P(2, "HEADER");
            o.P(9, "$ACADVER"); o.P(1, "AC1015");
            o.P(9, "$INSUNITS"); o.P(70, (short)model.Header.InsUnits);
            o.P(9, "$MEASUREMENT"); o.P(70, (short)model.Header.MeasurementUnits);
            o.P(9, "$TDUCREATE"); o.P(40, model.Header.CreateUtcDateTime.ToOADate() + 2415018.5);
            o.P(0, "ENDSEC");

            o.P(0, "SECTION"); o.P(2, "TABLES");
            o.Table("VPORT", model.VPorts.Count);
            foreach (var v in model.VPorts)
            {
                o.Record("VPORT", "AcDbViewportTableRecord", v.Name);
                o.P(10, 0.0); o.P(20, 0.0); o.P(11, 1.0); o.P(21, 1.0); o.P(12, 0.0); o.P(22, 0.0);
                o.Pt(16, new Point3D(v.Direction.X, v.Direction.Y, v.Direction.Z));
                o.Pt(17, v.Target);
                o.P(40, v.Height);
                o.P(41, v.AspectRatio);
                o.P(76, (short)(v.ShowGrid ? 1 : 0));
                o.P(281, (short)v.RenderMode);
            }
            o.P(0, "ENDTAB");
            var lineTypes = model.LineTypes.Prepend(new DxfLineType("CONTINUOUS", "Solid line", new double[0])).ToList();
            o.Table("LTYPE", lineTypes.Count);
            foreach (var lt in lineTypes)
            {
                o.Record("LTYPE", "AcDbLinetypeTableRecord", lt.Name);
                o.P(3, lt.Description);
                o.P(72, (short)65);
                o.P(73, (short)lt.Elements.Length);
                o.P(40, lt.Elements.Sum(System.Math.Abs));
                foreach (var e in lt.Elements) { o.P(49, e); o.P(74, (short)0); }
            }
            o.P(0, "ENDTAB");
            o.Table("LAYER", model.Layers.Count);
            foreach (var l in model.Layers)
            {
                o.Record("LAYER", "AcDbLayerTableRecord", l.Name);
                o.P(62, (short)7);
                if ((l.Color.Data & EntityColor.RgbFlag) != 0) o.P(420, l.Color.Data & 0xFFFFFF);
                o.P(6, "CONTINUOUS");
                o.P(370, l.LineWeight);
            }
            o.P(0, "ENDTAB");
            o.P(0, "ENDSEC");

            o.P(0, "SECTION"); o.P(2, "ENTITIES");
            foreach (var e in model.Entities) e.Write(o);
            o.P(0, "ENDSEC");
            o.P(0, "EOF");
        }
    }

    public static class DwgWriter
    {
        public static void Write(Stream stream, DxfModel model) => DxfWriter.Write(stream, model);
    }

    public static class CadReader
    {
        public static DxfModel Read(string path)
        {
            var lines = File.ReadAllLines(path);
            var pairs = new List<(int Code, string Value)>();
            for (var i = 0; i + 1 < lines.Length; i += 2)
            {
                if (!int.TryParse(lines[i].Trim(), out var code)) throw new DxfException($"Line {i + 1}: group code expected, found '{lines[i]}'");
                pairs.Add((code, lines[i + 1].Trim()));
            }

            var model = new DxfModel();
            var start = pairs.FindIndex(p => p.Code == 2 && p.Value == "ENTITIES") + 1;
            if (start == 0) throw new DxfException("No ENTITIES section");
            for (var i = start; i < pairs.Count && pairs[i].Value != "ENDSEC";)
            {
                var type = pairs[i].Value;
                var next = pairs.FindIndex(i + 1, p => p.Code == 0);
                var group = pairs.GetRange(i + 1, (next < 0 ? pairs.Count : next) - i - 1);
                i = next < 0 ? pairs.Count : next;
                double G(int c) => double.Parse(group.FirstOrDefault(p => p.Code == c).Value ?? "0", CultureInfo.InvariantCulture);
                DxfEntity entity = type switch
                {
                    "LINE" => new DxfLine(new Point3D(G(10), G(20), G(30)), new Point3D(G(11), G(21), G(31))),
                    "POINT" => new DxfPoint(new Point3D(G(10), G(20), G(30))),
                    "LWPOLYLINE" => ReadLwPolyline(group, ((int)G(70) & 1) != 0),
                    _ => null
                };
                if (entity == null) continue;
                var layer = group.FirstOrDefault(p => p.Code == 8).Value ?? "0";
                if (model.Layers[layer] == null) model.Layers.Add(new DxfLayer(layer));
                entity.Layer = model.Layers[layer];
                model.Entities.Add(entity);
            }
            return model;
        }

        private static DxfLwPolyline ReadLwPolyline(List<(int Code, string Value)> group, bool closed)
        {
            var polyline = new DxfLwPolyline { Closed = closed };
            for (var i = 0; i + 1 < group.Count; i++)
                if (group[i].Code == 10 && group[i + 1].Code == 20)
                    polyline.Vertices.Add(new DxfLwPolyline.Vertex(new Point2D(
                        double.Parse(group[i].Value, CultureInfo.InvariantCulture), double.Parse(group[i + 1].Value, CultureInfo.InvariantCulture))));
            return polyline;
        }
    }
}
