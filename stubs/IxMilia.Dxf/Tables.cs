// Stands in for IxMilia.Dxf's view port table entry.
namespace IxMilia.Dxf.Tables
{
    public enum DxfViewRenderMode { Classic2D = 0, Wireframe = 1 }

    public class DxfViewPort
    {
        public DxfViewPort(string name) => Name = name;
        public string Name { get; }
        public DxfVector ViewDirection { get; set; } = new DxfVector(0, 0, 1);
        public DxfPoint TargetViewPoint { get; set; }
        public double ViewHeight { get; set; } = 1;
        public bool GridOn { get; set; }
        public DxfViewRenderMode RenderMode { get; set; }
    }
}
