// Stands in for WW.Cad.Model (WW.Cad library): the CAD model the exporters fill and the DXF reader returns.
using System;
using System.Collections.Generic;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Objects;
using WW.Cad.Model.Tables;

namespace WW.Cad.Model
{
    public enum MeasurementUnits { English = 0, Metric = 1 }

    public enum DrawingUnits : short { }

    /// <summary>A layer colour: ByLayer (default) or 24-bit RGB, held as in EntityColor.</summary>
    public struct Color
    {
        internal readonly int Data;
        internal Color(int data) => Data = data;
        public static readonly Color ByLayer = default;
        public static Color CreateFromRgb(byte r, byte g, byte b) => new Color(EntityColor.CreateFromRgb(r, g, b).Data);
    }

    public class DxfHeader
    {
        public MeasurementUnits MeasurementUnits { get; set; }
        public DateTime CreateUtcDateTime { get; set; } = DateTime.UtcNow;
        public DrawingUnits InsUnits { get; set; }
    }

    public class DxfLayerCollection : List<DxfLayer>
    {
        public DxfLayer this[string name] => Find(l => l.Name == name);
    }

    public class DxfVPortCollection : List<DxfVPort>
    {
        public DxfVPort GetActiveVPort() => Find(v => v.Name == DxfVPort.ActiveName);
    }

    public class DxfModel : IDisposable
    {
        public DxfHeader Header { get; } = new DxfHeader();
        public DxfLayerCollection Layers { get; } = new DxfLayerCollection { new DxfLayer("0") };
        public List<DxfLineType> LineTypes { get; } = new List<DxfLineType>();
        public DxfVPortCollection VPorts { get; } = new DxfVPortCollection { DxfVPort.CreateActiveVPort() };
        public List<DxfEntity> Entities { get; } = new List<DxfEntity>();
        public DxfDictionary DictionaryVisualStyle { get; } = new DxfDictionary();
        public void Dispose() { }
    }
}
