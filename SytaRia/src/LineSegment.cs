/*
 * Holds a 2D segment as a start point plus an end kept as an offset from that start, and turns it
 * into an Edge lying at z = 0.
 */
using SytaRia.Model.Outputs;
using System.Numerics;

class LineSegment
{
    private Vector2 startPosition; //Explicit Backing Field 
    private Vector2 endPosition; //Explicit Backing Field 

     public LineSegment(Vector2 startPosition, Vector2 endPosition, SnapMode mode = SnapMode.None)
     {
         this.startPosition = startPosition;
         this.endPosition = endPosition;
         this.Mode = mode;
     }


    public Vector2 Start
    {
        get => startPosition;
        private set => startPosition = value;
    }


    public Vector2 End
    {
        get => endPosition;
        private set => endPosition = value;
    }


    public SnapMode Mode { get; private set; }

    public Edge ToEdge()
    {
        Vector2 start = this.Start;
        // End is an offset, so Start (1,2) with End (3,0) gives an edge ending at (4,2).
        Vector2 end = this.Start + this.End;

        return new Edge
        {
            StartXy = start,
            StartXyz = VectorExtensions2.ToVector3(start, 0f),
            EndXy = end,
            EndXyz = VectorExtensions2.ToVector3(end, 0f)
        };
    }


    public void Transform(Vector2 location, Vector2 translation, Quaternion rotation)
    {
        Start = VectorExtensions2.RotateAroundPoint2D(Start, location, rotation);
        // The offset rotates about the origin and is not translated, so the segment keeps its
        // shape while Start alone moves.
        End = VectorExtensions2.RotateAroundPoint2D(End, Vector2.Zero, rotation);
        Start += translation;
    }
}
