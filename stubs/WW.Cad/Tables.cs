// Stands in for WW.Cad.Model.Tables (WW.Cad library): layers, line types and the viewport.
using WW.Cad.Model.Objects;
using WW.Math;

namespace WW.Cad.Model.Tables
{
    public class DxfLayer
    {
        public DxfLayer(string name) => Name = name;
        public string Name { get; }
        public short LineWeight { get; set; }
        public Color Color { get; set; }
    }

    public class DxfLineType
    {
        /// <summary>Pattern elements: positive dash, zero dot, negative gap.</summary>
        public DxfLineType(string name, string description, double[] elements)
        {
            Name = name; Description = description; Elements = elements;
        }
        public string Name { get; }
        public string Description { get; }
        public double[] Elements { get; }
    }

    public enum RenderMode { Classic2D = 0, Wireframe = 1, FlatShadedWithWireframe = 5 }

    public class DxfVPort
    {
        internal const string ActiveName = "*ACTIVE";
        public static DxfVPort CreateActiveVPort() => new DxfVPort { Name = ActiveName };
        public string Name { get; private set; }
        public Vector3D Direction { get; set; } = new Vector3D(0, 0, 1);
        public Point3D Target { get; set; }
        public double Height { get; set; } = 1;
        public double AspectRatio { get; set; } = 1;
        public bool ShowGrid { get; set; }
        public bool GridDisplayBeyondLimits { get; set; }
        public RenderMode RenderMode { get; set; }
        public DxfVisualStyle VisualStyle { get; set; }
    }
}
