/*
 * Models an infinite 2D line through two points, held as ax + by + c = 0 together with a slope, a
 * unit vector along the line and a unit vector perpendicular to it. Every constructor except the
 * coefficient one derives these values through Recalculate. Reverse, ToggleFlipped and the
 * rotations change the points and then recalculate. The Set methods only move points, and the aux
 * points take no part in the line's math.
 */
using System;
using System.Numerics;

internal class LinearFunction : IHasKind
{
    private Vector2 _startPoint;
    private Vector2 _startAuxPoint;
    private Vector2 _midPoint;
    private Vector2 _endPoint;
    private Vector2 _endAuxPoint;
    private float _coefficientA;
    private float _coefficientB;
    private float _coefficientC;
    private float _slope;
    private Vector2 _unitNormal;
    private Vector2 _unitDirection;
    private bool _flipped;

    public FunctionKind Kind
    {
        get => FunctionKind.Line;
    }

    public Vector2 StartPoint
    {
        get => _startPoint;
        private set => _startPoint = value;
    }

    public Vector2 StartAuxPoint
    {
        get => _startAuxPoint;
        private set => _startAuxPoint = value;
    }

    public Vector2 MidPoint
    {
        get => _midPoint;
        private set => _midPoint = value;
    }

    public Vector2 EndPoint
    {
        get => _endPoint;
        private set => _endPoint = value;
    }

    public Vector2 EndAuxPoint
    {
        get => _endAuxPoint;
        private set => _endAuxPoint = value;
    }

    public float CoefficientA
    {
        get => _coefficientA;
        private set => _coefficientA = value;
    }

    public float CoefficientB
    {
        get => _coefficientB;
        private set => _coefficientB = value;
    }

    public float CoefficientC
    {
        get => _coefficientC;
        private set => _coefficientC = value;
    }

    public float Slope
    {
        get => _slope;
        private set => _slope = value;
    }

    public Vector2 UnitNormal
    {
        get => _unitNormal;
        private set => _unitNormal = value;
    }

    public Vector2 UnitDirection
    {
        get => _unitDirection;
        private set => _unitDirection = value;
    }

    public bool Flipped
    {
        get => _flipped;
        private set => _flipped = value;
    }

    public bool IsDegenerate
    {
        get => CoefficientA == 0.0 && CoefficientB == 0.0 && CoefficientC == 0.0;
    }

    public LinearFunction(Vector2 startPoint, Vector2 endPoint)
    {
        // Points closer than 1e-05 are rejected, because equal points give all-zero coefficients
        // and a NaN unit vector.
        if (VectorExtensions2.ApproximatelyEquals2D(startPoint, endPoint, 1e-05f))
        {
            throw new ArgumentException(
                $"{nameof(startPoint)} and {nameof(endPoint)} cannot be the same for a LinearFunction: {startPoint:0.00}");
        }

        StartPoint = startPoint;
        StartAuxPoint = startPoint;
        MidPoint = (startPoint + endPoint) / 2;
        EndPoint = endPoint;
        EndAuxPoint = endPoint;
        Recalculate();
    }

    public LinearFunction(float slope, float yIntercept)
    {
        // Positive infinity marks a vertical line, and yIntercept is then read as its x position;
        // for example, slope 2 and intercept 1 give the points (0, 1) and (1, 3). Aux points stay
        // at the zero vector.
        if (!float.IsPositiveInfinity(slope))
        {
            // y = mx + b
            Vector2 po0 = new Vector2(0, 0 * slope + yIntercept); // x = 0
            Vector2 po1 = new Vector2(1, 1 * slope + yIntercept); // x = 1
            StartPoint = po0;
            MidPoint = (po0 + po1) / 2;
            EndPoint = po1;
            Recalculate();
        } else
        {
            // Vertical line
            Vector2 p0 = new Vector2(yIntercept, 0);
            Vector2 p1 = new Vector2(yIntercept, 1);
            StartPoint = p0;
            MidPoint = (p0 + p1) / 2;
            EndPoint = p1;
            Recalculate();
        }
    }

    public LinearFunction(Vector2 startPoint, Vector2 endPoint, Vector2 closedPoint, Vector2 header)
    {
        // Only exactly equal points are rejected here; closedPoint and header become the start and
        // end aux points.
        if (startPoint == endPoint)
        {
            throw new ArgumentException(
                $"{nameof(startPoint)} and {nameof(endPoint)} cannot be the same for a LinearFunction: {startPoint:0.00}");
        }

        StartPoint = startPoint;
        StartAuxPoint = closedPoint;
        MidPoint = (startPoint + endPoint) / 2;
        EndPoint = endPoint;
        EndAuxPoint = header;
        Recalculate();
    }


    // x cos θ + y sin θ = p
    public LinearFunction(Vector2 point, Vector3 polar)
    {
        // direction is the normal turned by minus 90 degrees; the line runs from point to one
        // direction length beyond it.
        Vector2 normal = VectorExtensions2.ToVector2(polar);
        Vector2 direction = new Vector2(normal.Y, -normal.X);

        StartPoint = point;
        var nextPoint = point + direction;
        StartAuxPoint = point;
        MidPoint = (point + nextPoint) / 2;
        EndPoint = nextPoint;
        this.EndAuxPoint = nextPoint;
        Recalculate();
    }

    // ax + by + c = 0
    public LinearFunction(float coefficientA, float coefficientB, float constantC)
    {
        CoefficientA = coefficientA;
        CoefficientB = coefficientB;
        CoefficientC = constantC;
        Slope = -CoefficientA / CoefficientB;
        ComputeUnitNormal();
        ComputeUnitDirection();
        // The start is the point on the line closest to the origin, and the end lies one unit
        // along UnitNormal; for 0x + 1y - 2 = 0 the start is (0, 2) and the end is (1, 2).
        Vector2 pointOnLine = new Vector2(CoefficientA, CoefficientB)
            * (-CoefficientC / (CoefficientA * CoefficientA + CoefficientB * CoefficientB));
        StartPoint = pointOnLine;
        StartAuxPoint = pointOnLine;
        EndPoint = pointOnLine + UnitNormal;
        EndAuxPoint = pointOnLine + UnitNormal;
    }

    public float? XIntercept()
    {
        // Gives null when a is zero (a horizontal line); for the line through (0, 2) and (2, 0), a
        // = 2 and c = -4, which gives 2.
        if (CoefficientA != 0)
        {
            return -CoefficientC / CoefficientA;
        }

        return default;
    }

    public float? YIntercept()
    {
        if (CoefficientB != 0)
        {
            return -CoefficientC / CoefficientB;
        }

        return default;
    }

    public float AngleToXAxis()
    {
        // Measured against UnitNormal, which points from start to end.
        return VectorExtensions2.SignedAngle2D(new Vector2(1, 0), UnitNormal);
    }

    public void Reverse()
    {
        // Swapping both pairs and recalculating negates all three coefficients and reverses both
        // unit vectors; MidPoint is unchanged.
        Vector2 temp = EndPoint;
        Vector2 temp2 = StartPoint;

        StartPoint = temp;
        EndPoint = temp2;

        temp2 = EndAuxPoint;
        temp = StartAuxPoint;
        StartAuxPoint = temp2;
        EndAuxPoint = temp;

        Recalculate();
    }

    public void ToggleFlipped()
    {
        // Only UnitDirection depends on Flipped, so the coefficients and UnitNormal stay the same.
        Flipped = !Flipped;
        Recalculate();
    }

    /// <summary>
    /// Neither this method nor the other Set methods call Recalculate or update MidPoint, so
    /// coefficients, slope and unit vectors keep describing the old line until a recalculating
    /// method runs.
    /// </summary>
    public void SetStartAndEnd(Vector2 start, Vector2 end)
    {
        StartPoint = start;
        EndPoint = end;
    }

    public void SetAuxEndpoints(Vector2 start, Vector2 end)
    {
        StartAuxPoint = start;
        EndAuxPoint = end;
    }

    public void SetStart(Vector2 start)
    {
        StartPoint = start;
    }

    public void SetEnd(Vector2 end)
    {
        EndPoint = end;
    }

    // ax + by + c = 0
    private void Recalculate()
    {
        ComputeCoefficients();
        ComputeUnitNormal();
        ComputeUnitDirection();
    }

    private void ComputeCoefficients()
    {
        // From start (x1, y1) and end (x2, y2), a = y1 - y2, b = x2 - x1 and c = x1 y2 - x2 y1;
        // (0,0) to (2,2) gives a = -2, b = 2, c = 0 and slope 1, while a vertical line has b = 0
        // and an infinite slope.
        CoefficientA = StartPoint.Y - EndPoint.Y;
        CoefficientB = EndPoint.X - StartPoint.X;
        CoefficientC = StartPoint.X * EndPoint.Y - EndPoint.X * StartPoint.Y;
        Slope = -CoefficientA / CoefficientB;
    }

    private void ComputeUnitNormal()
    {
        // (b, -a) equals end minus start, so for the example above this is (0.71, 0.71).
        UnitNormal = Vector2.Normalize(new Vector2(CoefficientB, -CoefficientA));
    }

    private void ComputeUnitDirection()
    {
        // -(a, b) is the start-to-end vector turned by minus 90 degrees, here (0.71, -0.71);
        // Flipped reverses it.
        UnitDirection = -Vector2.Normalize(new Vector2(CoefficientA, CoefficientB));
        if (Flipped)
        {
            UnitDirection = -UnitDirection;
        }
    }

    public void RotateAroundMidpoint(float angle)
    {
        // Positive angles in radians turn the ends counterclockwise about MidPoint, which
        // therefore stays valid.
        Vector2 start = StartPoint - MidPoint;
        Vector2 end = EndPoint - MidPoint;
        Quaternion rotation =
            Quaternion.CreateFromAxisAngle(new Vector3(0, 0, 1), angle);
        start = Vector2.Transform(start, rotation);
        end = Vector2.Transform(end, rotation);
        StartPoint = start + MidPoint;
        EndPoint = end + MidPoint;

        Recalculate();
    }

    public void RotateAroundStart(float angle)
    {
        Vector2 end = EndPoint - StartPoint;
        Quaternion rotation =
            Quaternion.CreateFromAxisAngle(new Vector3(0, 0, 1), angle);
        end = Vector2.Transform(end, rotation);
        EndPoint = end + StartPoint;
        MidPoint = (StartPoint + EndPoint) / 2;

        Recalculate();
    }

    public float YAtX(float x)
    {
        // Divides by b, so a vertical line gives an infinity or NaN.
        return (-CoefficientA * x - CoefficientC) / CoefficientB;
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        LinearFunction other = obj as LinearFunction;
        if (other == null)
        {
            return false;
        }

        // Equality means the same line as judged by LineIntersections.AreSameLine, not equal end
        // points.
        return LineIntersections.AreSameLine(this, other);
    }

    public override int GetHashCode()
    {
        return (int)(CoefficientA * CoefficientB);
    }

    public override string ToString()
    {
        return $"({CoefficientA:0.00}X + {CoefficientB:0.00}Y + {CoefficientC:0.00} = 0)";
    }
}
