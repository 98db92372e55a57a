/*
 * Builds a ground grid of NumGridLines horizontal and NumGridLines vertical lines, plus three
 * short axis segments, sized from a bounding box. The constructor allocates the arrays and calls
 * BuildGrid. BuildGrid takes the longer of the X and Y extents and uses ComputeGridSpacing to get
 * a spacing and the number of lines below zero on that axis. It then uses CountGridLines to lay
 * the same spacing out on the other axis. Coordinates are multiples of the spacing, with zero at
 * the index equal to the count below zero. Every line endpoint is also collected in gridPoints,
 * and the outer vertical lines share their corner points with the horizontal lines.
 */
using System;
using BravaFen.Utils;

namespace BravaFen
{
    public class BravodexLine
    {
        public BravodexPoint P1;

        public BravodexPoint P2;
    }


    /// <summary>
    /// 地平面，GP
    /// </summary>
    public class BravodexGroundPlane
    {
        /// <summary>
        /// The range is multiplied by this factor before it is divided into spacings, which leaves
        /// a margin. ComputeGridSpacing moves the factor halfway toward 1 on each retry.
        /// </summary>
        internal const double GridPadding = 1.1;

        private int numGridLines;

        public BravodexLine[] VerticalLines;

        public BravodexLine[] HorizontalLines;

        public BravodexLine[] AxesLines;

        internal BravodexPoint[] gridPoints;

        internal double gridSpacing;

        /// <summary>
        /// Set by BuildGrid to the larger of the X and Y extents.
        /// </summary>
        internal double origin;

        internal double[] xCoordinates;

        internal double[] yCoordinates;

        public int NumGridLines
        {
            get
            {
                return numGridLines;
            }
            internal set
            {
                numGridLines = value;
            }
        }

        internal BravodexGroundPlane(int gridLineCount, BoundingData bounds)
        {
            NumGridLines = gridLineCount;
            VerticalLines = new BravodexLine[NumGridLines];
            HorizontalLines = new BravodexLine[NumGridLines];
            // Holds 4N points for N grid lines. That is 2N for the horizontal endpoints, 2(N-2)
            // for the inner vertical endpoints, and 4 for the axes (origin plus the three axis
            // tips).
            gridPoints = new BravodexPoint[4 * (NumGridLines - 1) + 4];
            AxesLines = new BravodexLine[3];
            BuildGrid(bounds);
        }

        internal void BuildGrid(BoundingData bounds)
        {
            double x_Extent = bounds.Range[0];
            double y_Extent = bounds.Range[1];

            // The longer axis sets the spacing so that the grid lines span it. The shorter axis
            // reuses that spacing and only decides how many of its lines fall below zero.
            if (x_Extent >= y_Extent)
            {
                origin = x_Extent;
                // Item2 is the number of lines below zero on the longer axis. Item3 is not used
                // here.
                var tuple = ComputeGridSpacing(bounds.MinMax[0, 0], bounds.MinMax[0, 1], this.NumGridLines, GridPadding);

                gridSpacing = tuple.Item1;
                xCoordinates = new double[this.NumGridLines];

                for (int i = 0; i < this.NumGridLines; i++)
                {
                    if (i < tuple.Item2)
                    {
                        // For example, with Item2 = 3 and spacing 2, indices 0 to 2 get -6, -4 and
                        // -2, index 3 gets 0, and later indices get 2, 4 and so on.
                        xCoordinates[i] = -(tuple.Item2 - i) * gridSpacing;
                    }
                    else if (i == tuple.Item2)
                    {
                        xCoordinates[i] = 0d;
                    }
                    else
                    {
                        xCoordinates[i] = (i - tuple.Item2) * gridSpacing;
                    }
                }

                // Only Item1, the number of lines below zero, is used to place the shorter axis'
                // coordinates.
                Tuple<int, int> tuple2 = CountGridLines(bounds.MinMax[1, 0], bounds.MinMax[1, 1], gridSpacing, this.NumGridLines);

                yCoordinates = new double[this.NumGridLines];
                for (int i = 0; i < this.NumGridLines; i++)
                {
                    if (i < tuple2.Item1)
                    {
                        yCoordinates[i] = -(tuple2.Item1 - i) * gridSpacing;
                    }
                    else if (i == tuple2.Item1)
                    {
                        yCoordinates[i] = 0d;
                    }
                    else
                    {
                        yCoordinates[i] = (i - tuple2.Item1) * gridSpacing;
                    }
                }
            }
            else
            {
                origin = y_Extent;
                var tuple = ComputeGridSpacing(bounds.MinMax[1, 0], bounds.MinMax[1, 1], this.NumGridLines, GridPadding);

                gridSpacing = tuple.Item1;
                yCoordinates = new double[this.NumGridLines];

                for (int i = 0; i < this.NumGridLines; i++)
                {
                    if (i < tuple.Item2)
                    {
                        yCoordinates[i] = -(tuple.Item2 - i) * gridSpacing;
                    }
                    else if (i == tuple.Item2)
                    {
                        yCoordinates[i] = 0d;
                    }
                    else
                    {
                        yCoordinates[i] = (i - tuple.Item2) * gridSpacing;
                    }
                }

                Tuple<int, int> tuple2 = CountGridLines(bounds.MinMax[0, 0], bounds.MinMax[0, 1], gridSpacing, this.NumGridLines);

                xCoordinates = new double[this.NumGridLines];
                for (int i = 0; i < this.NumGridLines; i++)
                {
                    if (i < tuple2.Item1)
                    {
                        xCoordinates[i] = -(tuple2.Item1 - i) * gridSpacing;
                    }
                    else if (i == tuple2.Item1)
                    {
                        xCoordinates[i] = 0d;
                    }
                    else
                    {
                        xCoordinates[i] = (i - tuple2.Item1) * gridSpacing;
                    }
                }
            }

            int gridPointIndex = 0;
            // 横线
            for (int i = 0; i < NumGridLines; i++)
            {
                BravodexLine bravodexLine = new BravodexLine();

                bravodexLine.P1 = BravodexPoint.MakeCentrePoint(new double[]
                {
                    xCoordinates[0], yCoordinates[i], 0
                });

                bravodexLine.P2 = BravodexPoint.MakeCentrePoint(new double[]
                {
                    xCoordinates[this.NumGridLines - 1], yCoordinates[i], 0
                });

                gridPoints[gridPointIndex++] = bravodexLine.P1;
                gridPoints[gridPointIndex++] = bravodexLine.P2;
                HorizontalLines[i] = bravodexLine;
            }

            // 纵线
            for (int i = 0; i < NumGridLines; i++)
            {
                BravodexLine bravodexLine = new BravodexLine();

                // Only the inner vertical lines get new endpoints. The two outer ones reuse the
                // corners already stored for the horizontal lines.
                if (i > 0 && i != NumGridLines - 1)
                {
                    bravodexLine.P1 = BravodexPoint.MakeCentrePoint(new double[]
                    {
                        xCoordinates[i], yCoordinates[0],0
                    });
                    bravodexLine.P2 = BravodexPoint.MakeCentrePoint(new double[]
                    {
                        xCoordinates[i], yCoordinates[NumGridLines - 1],0
                    });

                    gridPoints[gridPointIndex++] = bravodexLine.P1;
                    gridPoints[gridPointIndex++] = bravodexLine.P2;
                }
                else if (i == 0)
                {
                    // gridPoints[0] and gridPoints[2N-2] are the P1 ends of the first and last
                    // horizontal lines, both at xCoordinates[0]. So this line runs along the left
                    // edge through the same point objects. Indices 1 and 2N-1 are the matching P2
                    // ends at the right edge.
                    bravodexLine.P1 = gridPoints[0];
                    bravodexLine.P2 = gridPoints[2 * NumGridLines - 2];
                }
                else
                {
                    bravodexLine.P1 = gridPoints[1];
                    bravodexLine.P2 = gridPoints[2 * NumGridLines - 1];
                }
                VerticalLines[i] = bravodexLine;
            }

            // Each axis segment runs from the origin for half a grid spacing. The Y and Z segments
            // share the X segment's P1, so only their tips are added to gridPoints, which fills
            // its last four slots.
            AxesLines[0] = new BravodexLine();
            AxesLines[0].P1 = BravodexPoint.MakeCentrePoint(new double[] { 0, 0, 0 });
            AxesLines[0].P2 = BravodexPoint.MakeCentrePoint(new double[] { this.gridSpacing / 2, 0, 0 });

            gridPoints[gridPointIndex++] = AxesLines[0].P1;
            gridPoints[gridPointIndex++] = AxesLines[0].P2;
            AxesLines[1] = new BravodexLine();
            AxesLines[1].P1 = AxesLines[0].P1;
            AxesLines[1].P2 = BravodexPoint.MakeCentrePoint(new double[] { 0, this.gridSpacing / 2, 0 });

            gridPoints[gridPointIndex++] = AxesLines[1].P2;

            AxesLines[2] = new BravodexLine();
            AxesLines[2].P1 = AxesLines[0].P1;
            AxesLines[2].P2 = BravodexPoint.MakeCentrePoint(new double[] { 0, 0, this.gridSpacing / 2 });

            gridPoints[gridPointIndex++] = AxesLines[2].P2;
        }

        /// <summary>
        /// Given a spacing, returns how many lines lie below and above zero. The range is first
        /// ordered and widened to include zero, so 5..9 becomes 0..9. Each side needs the ceiling
        /// of its length over the spacing, plus one more when the length is an exact multiple, so
        /// zero length gives one line. Worked case: min -3, max 7, spacing 2, lineCount 10 gives 2
        /// and 4, with equal gaps of 1. The loop then adds lines positive first: 5, then 3, then 6,
        /// and returns (3, 6).
        /// </summary>
        internal static Tuple<int, int> CountGridLines(double min, double max, double spacing, int lineCount)
        {
            if (min > max)
            {
                double swap = max;
                max = min;
                min = swap;
            }
            if (max < 0.0)
            {
                max = 0.0;
            }
            if (min > 0.0)
            {
                min = 0.0;
            }
            int negativeCount = (int)Math.Ceiling(Math.Abs(min) / spacing);
            if (Math.Abs(min) % spacing == 0.0)
            {
                negativeCount++;
            }
            int positiveCount = (int)Math.Ceiling(Math.Abs(max) / spacing);
            if (Math.Abs(max) % spacing == 0.0)
            {
                positiveCount++;
            }
            double negativeGap = Math.Abs(negativeCount * spacing - Math.Abs(min));
            double positiveGap = Math.Abs(positiveCount * spacing - Math.Abs(max));
            bool flag = negativeGap < positiveGap;
            // Lines are added alternately, starting on the side with the smaller gap, until the
            // two counts sum to lineCount - 1. Counts that already reach or exceed that sum are
            // returned unchanged.
            while (negativeCount + positiveCount < lineCount - 1)
            {
                if (flag)
                {
                    negativeCount++;
                }
                else
                {
                    positiveCount++;
                }
                flag = !flag;
            }
            return new Tuple<int, int>(negativeCount, positiveCount);
        }

        /// <summary>
        /// Picks a spacing from the padded range and counts lines below and above zero, in the same
        /// way as CountGridLines. The result is (spacing, below, above). For example, min -3, max
        /// 7, lineCount 10 and padding 1.1 give spacing 10 × 1.1 / 8 = 1.375, below = ceil(2.18) =
        /// 3 and above = ceil(5.09) = 6. Those sum to 9 = lineCount - 1, so (1.375, 3, 6) is
        /// returned.
        /// </summary>
        internal static Tuple<double, int, int> ComputeGridSpacing(double min, double max, int lineCount, double padding)
        {
            if (min > max)
            {
                double swap = max;
                max = min;
                min = swap;
            }
            if (max < 0.0)
            {
                max = 0.0;
            }
            if (min > 0.0)
            {
                min = 0.0;
            }
            // lineCount - 2 is the divisor, so the padded range is split into that many equal
            // steps.
            double spacing = Math.Abs(max - min) * padding / (lineCount - 2);
            int negativeCount = (int)Math.Ceiling(Math.Abs(min) / spacing);
            if (Math.Abs(min) % spacing == 0.0)
            {
                negativeCount++;
            }
            int positiveCount = (int)Math.Ceiling(Math.Abs(max) / spacing);
            if (Math.Abs(max) % spacing == 0.0)
            {
                positiveCount++;
            }
            // When the counts do not sum to lineCount - 1, the call repeats with padding halfway
            // toward 1, for example 1.1, then 1.05, then 1.025. Once padding is no longer above 1,
            // the last spacing is returned even if the counts still do not fit.
            if (negativeCount + positiveCount != lineCount - 1 && padding > 1.0)
            {
                double nextPadding = (padding + 1.0) / 2.0;
                return ComputeGridSpacing(min, max, lineCount, nextPadding);
            }
            return new Tuple<double, int, int>(spacing, negativeCount, positiveCount);
        }
    }
}
