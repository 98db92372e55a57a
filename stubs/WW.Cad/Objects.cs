// Stands in for WW.Cad.Model.Objects (WW.Cad library): visual styles and the dictionary holding them (kept in the model; R2000 DXF has no visual styles, so they are not written).
using System;
using System.Collections.Generic;

namespace WW.Cad.Model.Objects
{
    public enum VisualStyleType { Wireframe, Basic, ShadedWithEdges }
    public enum FaceLightingModel { Phong }
    public enum FaceLightingQuality { PerFace }
    public enum FaceColorMode { Custom }
    public enum ShadowType { Full }
    [Flags] public enum EdgeStyleFlags { Visible = 1, Silhouette = 2 }
    [Flags] public enum DisplayFlags { Backgrounds = 1, Lights = 2, Textures = 4 }

    public class DxfFaceStyle
    {
        public FaceLightingModel LightingModel { get; set; }
        public FaceLightingQuality LightingQuality { get; set; }
        public FaceColorMode ColorMode { get; set; }
        public Color MonoColor { get; set; }
    }

    public class DxfEdgeStyle
    {
        public EdgeStyleFlags EdgeStyleFlags { get; set; }
        public Color EdgeColor { get; set; }
        public short EdgeWidth { get; set; }
    }

    public class DxfDisplayStyle
    {
        public ShadowType ShadowType { get; set; }
        public DisplayFlags DisplayFlags { get; set; }
    }

    public class DxfVisualStyle
    {
        public string Name { get; set; }
        public VisualStyleType Type { get; set; }
        public bool LightingEnabled { get; set; }
        public DxfFaceStyle FaceStyle { get; } = new DxfFaceStyle();
        public DxfEdgeStyle EdgeStyle { get; } = new DxfEdgeStyle();
        public DxfDisplayStyle DisplayStyle { get; } = new DxfDisplayStyle();
    }

    public class DxfDictionaryEntry
    {
        public DxfDictionaryEntry(string name, object value) { Name = name; Value = value; }
        public string Name { get; }
        public object Value { get; }
    }

    public class DxfDictionary
    {
        public List<DxfDictionaryEntry> Entries { get; } = new List<DxfDictionaryEntry>();
    }
}
