/*
 * Plain holder for a box's minimum and maximum corners, range, center and centroid vectors.
 */
using System;
using System.Numerics;

namespace BravaFen.Delaunay {
    public class Bounds {
        public Vector3 Minimums;
        public Vector3 Maximums;
        public Vector3 Range;
        public Vector3 Center;
        public Vector3 Centroid;
    }
}
