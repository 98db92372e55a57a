/*
 * Builds a sample measurement with one layer whose core edges join the given points in order. Each
 * edge ends at a pause point and can hold evenly spaced intermediate flight points between its
 * ends. Every point is added to the layer's CorePoints and every edge to its LayerEntries.
 */
using SytaRia.Model;
using SytaRia.Model.Core;
using SytaRia.Model.Outputs;
using System.Dynamic;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace SytaRia.Support
{
    public static class CreateExampleMeasurement
    {
        /// <summary>
        /// A null array throws ArgumentNullException and fewer than 2 points throws
        /// InvalidDataException.
        /// </summary>
        public static Measurement CreateMeasurementWithPoints(Vector3[] points, int numberOfFlightPoints, Edge.EdgeType edgeType)
        {
            if (points == null)
            {
                throw new ArgumentNullException("points");
            }
            if (points.Length < 2)
            {
                throw new InvalidDataException("Need at least 2 points");
            }
            Measurement measurement = new Measurement();
            MeasurementLayer measurementLayer = new MeasurementLayer(measurement, isMeasuring: false, isComplete: false);
            measurement.Layers.Add(measurementLayer);
            int num = 0;
            CoreEdge previous = null;
            CorePoint corePoint = null;
            float timestamp = 0f;
            // A leading origin point is skipped, since the first edge already gets an explicit
            // start at the origin.
            if (points[0] == Vector3.Zero)
            {
                num++;
            }
            for (; num < points.Length; num++)
            {
                CorePoint item;
                CoreEdge coreEdge = new CoreEdge(item = new CorePoint
                {
                    XYZ = points[num],
                    Type = CorePoint.CorePointTypeEnum.Pause,
                    Timestamp = timestamp + 10f,
                    StepCount = num,
                    Quat = Quaternion.Identity
                }, edgeType, previous);
                // The first edge and any IgnorePoint edge get a new segment stamp.
                if (coreEdge.EdgeKind == Edge.EdgeType.IgnorePoint || previous == null)
                {
                    coreEdge.Segment = VisitStamp.NextStamp;
                }
                // Only the first edge gets an explicit start point, at the origin with the base
                // timestamp and step 0.
                if (corePoint == null)
                {
                    coreEdge.StartPoint = new CorePoint
                    {
                        XYZ = Vector3.Zero,
                        Type = CorePoint.CorePointTypeEnum.Pause,
                        Timestamp = timestamp,
                        StepCount = 0,
                        Quat = Quaternion.Identity
                    };
                }
                if (numberOfFlightPoints > 0)
                {
                    Vector3 from = Vector3.Zero;
                    if (corePoint != null)
                    {
                        from = corePoint.XYZ;
                    }
                    // The step splits the edge into numberOfFlightPoints + 1 equal parts. Example:
                    // from the origin to (4,0,0) with 3 flight points gives a step of (1,0,0) and
                    // intermediates at x = 1, 2 and 3.
                    Vector3 vector = (item.XYZ - from) / (numberOfFlightPoints + 1);
                    for (int i = 0; i < numberOfFlightPoints; i++)
                    {
                        coreEdge.IntermediatePoints.Add(new CorePoint
                        {
                            XYZ = from + vector * (i + 1),
                            Type = CorePoint.CorePointTypeEnum.Pause,
                            Timestamp = timestamp + (item.Timestamp - timestamp) * i / (numberOfFlightPoints + 1),
                            Quat = Quaternion.Identity
                        });
                    }
                }
                // This edge and its end point become the previous edge and start position for the
                // next point.
                previous = coreEdge;
                corePoint = item;
                measurementLayer.CorePoints.Add(item);
                measurementLayer.LayerEntries.Add(coreEdge);
            }
            return measurement;
        }
    }
}
