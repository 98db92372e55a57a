using System;
using System.Collections.Generic;
using System.Numerics;

namespace SytaRia.Model.Outputs
{
    /// <summary>
    /// Running min, max and sum of points, plus a best-fit plane normal; call Reset before adding
    /// points.
    /// </summary>
    public struct BoundingBox // Struct because of faster copying (vs classes) - it should be value by design too
    {
        public Vector3 Centroid;            // usually no precision needed 
        public Vector3 MinValues;           // usually no precision needed
        public Vector3 MaxValues;           // usually no precision needed
        public Vector3 Range;               // usually no precision needed

        public Vector3 SumOfVectors;        // dual single float inputs: distances between edges is less than 10 meters
        public UInt32 NumberOfVectors;      // 4,294,967,295 vertices for a mesh is plenty
        public Vector3 PlaneFitNormalVector;

        public void Reset()
        {
            // Min starts at MaxValue and max at MinValue so the first added point sets both.
            MinValues = new Vector3(float.MaxValue,float.MaxValue,float.MaxValue);
            MaxValues = new Vector3(float.MinValue,float.MinValue,float.MinValue);
            Range = Vector3.Zero;
            SumOfVectors = Vector3.Zero;
            NumberOfVectors = 0;
            Centroid = Vector3.Zero;
            // Defaults to +Z, the same normal the plane fit returns when no orientation stands
            // out.
            PlaneFitNormalVector = new Vector3(0f, 0f, 1f);
        }

        /// <summary>
        /// Combine two BoundingBoxes together to extend the range of the bounding box.
        /// This is a simple sum operation. As no edges are attached the plane fit normal
        /// vector is not calculated and has to be calculated on the outside.
        /// </summary>
        /// <param name="box1">Self-like BoundingBox structure</param>
        /// <param name="box2">Self-like BoundingBox structure to be added</param>
        /// <returns>Self-like BoundingBox structure</returns>
        [Obsolete]
        public static BoundingBox operator +(BoundingBox box1, BoundingBox box2)
        {
            var b = new BoundingBox();
            b.MinValues = Vector3.Min(box1.MinValues, box2.MinValues);
            b.MaxValues = Vector3.Max(box1.MaxValues, box2.MaxValues);
            b.Range = b.MaxValues - b.MinValues;
            b.SumOfVectors = box1.SumOfVectors + box2.SumOfVectors;
            b.NumberOfVectors = box1.NumberOfVectors + box2.NumberOfVectors;
            // Two empty boxes give a zero count, and the float division then gives NaN components.
            b.Centroid = b.SumOfVectors / b.NumberOfVectors;
            return b;
        }

        /// <summary>
        /// Create a BoundingBox from a list of Edges.
        /// </summary>
        /// <param name="edges">List of Edge data</param>
        /// <returns>BoundingBox</returns>
        public static BoundingBox FromListEdges(List<Edge> edges)
        {
            var b = new BoundingBox();
            b.Reset();
            foreach (var edge in edges)
            {
                // Only the first edge of a chain contributes its start point; in later edges it
                // equals the end of the previous edge and would be counted twice.
                if (edge.Previous == null)
                {
                    if (edge.StartXyz != null) // can remove this check but keep anyway for safety
                    {
                        b.AddVector3((Vector3)edge.StartXyz);
                    }
                }
                b.AddVector3(edge.EndXyz);
            }
            // An empty list gives a zero count, so the centroid becomes NaN and Range stays at
            // MinValue minus MaxValue.
            b.Centroid = b.SumOfVectors / b.NumberOfVectors;
            b.Range = b.MaxValues - b.MinValues;
            // Runs after the centroid is known, because the plane fit accumulates offsets from it.
            b.PlaneFitNormalVector = ComputePlaneNormal(edges,b.Centroid);
            return b;
        }

		/// <summary>
		/// Recalculate the BoundingBox from a list of Edges - this is useful after massive changes
		/// to a list of Edges.
		/// </summary>
		/// <param name="edges">List of Edge data</param>
		public void RecalculateFromListEdges(List<Edge> edges)
		{
            // Resets the box first so points from earlier calls are not mixed in.
            this.Reset();
			foreach (var edge in edges)
			{
                if (edge.Previous == null)
                {
                    if (edge.StartXyz != null) // can remove this check but keep anyway for safety
                    {
                        this.AddVector3((Vector3)edge.StartXyz);
                    }
                }
                this.AddVector3(edge.EndXyz);
			}
			this.Centroid = this.SumOfVectors / this.NumberOfVectors;
			this.Range = this.MaxValues - this.MinValues;
            this.PlaneFitNormalVector = ComputePlaneNormal(edges, this.Centroid);
		}
        /// <summary>
        /// Add a vector3 to the bounding box.
        /// </summary>
        /// <param name="v">Vector3 lat,lon,alt</param>
        public void AddVector3(Vector3 v)
        {
            MinValues = Vector3.Min(MinValues, v);
            MaxValues = Vector3.Max(MaxValues, v);
            SumOfVectors += v;
            NumberOfVectors++;
        }
        
        /// <summary>
        /// Cofactors smaller than this count as degenerate and the normal falls back to +Z.
        /// </summary>
        private static readonly double epsilon = 1e-08; // Our point clouds are very flat so it's better to use a smaller value here

        // we will solve [A]{x} = {b} problem using Cramer's rule
        // where [A] is 3 x 3 matrix,
        // and {x} = { a, b, c } is a normal vector of our plane
        internal static Vector3 ComputePlaneNormal(List<Edge> edges, Vector3 centroid)
        {
            var cp = new CovarianceAccumulator();
            foreach (var edge in edges) // we have to go through set of Vector3 values for each Edge in a specific order
            { // skip hidden edges
                // Hidden edges add no points to the plane fit but still count toward the centroid
                // passed in.
                if (edge.Type == Edge.EdgeType.Hidden) continue;
                
                if (edge.Previous == null)
                { // first edge - read the start point
                    if (edge.StartXyz != null)
                    {
                        cp.Accumulate((Vector3)edge.StartXyz,centroid);
                    }
                }
                // then read the end point
                cp.Accumulate(edge.EndXyz, centroid);

                // Only curved edges that have curve points add them; for other edges the end point
                // is enough.
                if (!(Edge.IsCurved(edge.Type) && edge.CurvePoints_XYZ != null)) continue;
                
                // but if there are curve points - read them
                foreach (var v in edge.CurvePoints_XYZ)
                {
                    cp.Accumulate(v, centroid);
                }
                // before continue with the next edge
            }

            // calculate  determinants
            var (detA0, detAX, detAY) = cp.ComputeCofactors(); 

            // get our normal vector {a, b, c}
            Vector3 normal;
            // Solves with the largest cofactor, the best-conditioned choice; it fixes one normal
            // component at 1 and solves for the other two.
            if (detA0 >= detAX && detA0 >= detAY && detA0 >= epsilon)
            {
                normal = new Vector3((float)1.0, (float)(-(cp.SumXY * cp.SumZZ - cp.SumXZ * cp.SumYZ) / detA0), (float)(-(cp.SumXZ * cp.SumYY - cp.SumXY * cp.SumYZ) / detA0));
            }
            else if (detAX >= detA0 && detAX >= detAY && detAX >= epsilon)
            {
                normal = new Vector3((float)(-(cp.SumXY * cp.SumZZ - cp.SumYZ * cp.SumXZ) / detAX), (float)1.0, (float)(-(cp.SumXX * cp.SumYZ - cp.SumXZ * cp.SumXY) / detAX));
            }
            else if (detAY >= detA0 && detAY >= detAX && detAY >= epsilon)
            {
                normal = new Vector3((float)((cp.SumYZ * cp.SumXY - cp.SumXZ * cp.SumYY) / detAY), (float)((cp.SumXY * cp.SumXZ - cp.SumXX * cp.SumYZ) / detAY), (float)1.0);
            }
            else
			{
				normal = new Vector3(0.0f,0.0f,1.0f);
			}

			// Normalisation is safe because one component is always 1.
			return Vector3.Normalize( normal );
        }
        /// <summary>
        /// Sums of products of point offsets from the centroid, kept in double to limit rounding
        /// over many points.
        /// </summary>
        internal struct CovarianceAccumulator
        {
            public double SumXX;
            public double SumYY;
            public double SumZZ;
            public double SumXY;
            public double SumYZ;
            public double SumXZ;
            public (double,double,double) ComputeCofactors()
            {
                // The three determinants of the 2x2 minors, one for each axis whose normal
                // component is fixed at 1.
                var detA0 = SumYY * SumZZ - SumYZ * SumYZ;
                var detAX = SumXX * SumZZ - SumXZ * SumXZ;
                var detAY = SumXX * SumYY - SumXY * SumXY;
                return (detA0,detAX,detAY);
            }
            public void Accumulate(Vector3 V, Vector3 Centroid)
            {
                var v = V - Centroid;
                SumXX += v.X * v.X;
                SumYY += v.Y * v.Y;
                SumZZ += v.Z * v.Z;
                SumXY += v.X * v.Y;
                SumYZ += v.Y * v.Z;
                SumXZ += v.X * v.Z;
            }
        }
    }
}
