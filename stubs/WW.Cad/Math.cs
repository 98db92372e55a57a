// Stands in for WW.Math (WW.Cad library): the points and vectors the CAD exporters build.
namespace WW.Math
{
    public struct Point2D
    {
        public double X, Y;
        public Point2D(double x, double y) { X = x; Y = y; }
    }

    public struct Point3D
    {
        public double X, Y, Z;
        public Point3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public void Add(double x, double y, double z) { X += x; Y += y; Z += z; }
    }

    public struct Vector3D
    {
        public double X, Y, Z;
        public Vector3D(double x, double y, double z) { X = x; Y = y; Z = z; }
    }

    public static class MathUtil
    {
        public static bool AreApproxEqual(double a, double b) => System.Math.Abs(a - b) < 1e-6;
    }
}

namespace WW.Math.Geometry { internal static class Namespace { } }
