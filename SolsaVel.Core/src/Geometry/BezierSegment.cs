/*
 * Holds a segment's start and end points and two control points as float arrays. The arrays are
 * stored by reference, not copied. The two-point constructor leaves both control points null.
 */
namespace SolsaVel.Core.Geometry
{
    public class BezierSegment
    {
        public float[] StartPoint { get; private set; }
        public float[] ControlPoint1 { get; private set; }
        public float[] ControlPoint2 { get; private set; }
        public float[] EndPoint { get; private set; }

        public BezierSegment(float[] startPoint, float[] controlPoint1, float[] controlPoint2, float[] endPoint)
        {
            StartPoint = startPoint;
            ControlPoint1 = controlPoint1;
            ControlPoint2 = controlPoint2;
            EndPoint = endPoint;
        }
        public BezierSegment(float[] startPoint, float[] endPoint)
        {
            StartPoint = startPoint;
            ControlPoint1 = null;
            ControlPoint2 = null;
            EndPoint = endPoint;
        }
    }
}
