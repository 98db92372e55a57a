using System;

namespace BravaFen.Utils
{
    /// <summary>
    /// MinMax starts at MaxValue/MinValue so the first point always replaces both bounds.
    /// </summary>
    internal class BoundingData
    {
        public double[] Centroid = new double[3];     // X, Y, Z
        public double[,] MinMax = new double[3, 2] {{double.MaxValue, double.MinValue},
                                           {double.MaxValue, double.MinValue},
                                           {double.MaxValue, double.MinValue} }; // XMin, XMax, YMin, YMax, ...
        public double[] Range = new double[3];        // X, Y, Z
    }

    /// <summary>
    /// Class to hold the bounding box of a list of points.
    /// </summary>
    public class BoundingBox
    {
        public double[] Centroid = new double[3];     // X, Y, Z
        public double[,] MinMax = new double[3, 2] {{double.MaxValue, double.MinValue},
                                           {double.MaxValue, double.MinValue},
                                           {double.MaxValue, double.MinValue} }; // XMin, XMax, YMin, YMax, ...
        public double[] Range = new double[3];        // X, Y, Z

        /// <summary>
        /// The arrays are shared, not copied. A null input gives the unfilled default box.
        /// </summary>
        internal static BoundingBox FromBoundingData(BoundingData internalBox)
        {
            var bounding = new BoundingBox();
            if (internalBox != null)
            {
                bounding.Centroid = internalBox.Centroid;
                bounding.MinMax = internalBox.MinMax;
                bounding.Range = internalBox.Range;
            }
            return bounding;
        }
        
    }
}
