/*
 * Represents a mesh point that carries both a 3D position and a 2D Flat projection; the 2D-only
 * constructors mark it IsFlat and leave XYZ at zero. IsFlat decides how every comparison works.
 * DistanceTo measures in the plane when either side is flat. The equality operators match flat
 * vertices by Flat exactly and others by XYZ within 1e-05. The Triangles set is filled by
 * Triangle's constructor and read when finding neighbours.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace BravaFen.Delaunay
{
    public class Vertex
    {
        private int index;
        private Vector3 xyz;
        private Vector2 xy;
        private Vector3 offset;
        private Vector3 shift;
        private Vector3 anchor;
        private Vector2 flat;

        private bool isFlat;

        /// <summary>
        /// Holds by reference each Triangle that uses this vertex. Triangle's constructor adds
        /// itself here, and FindNeighbour searches one vertex's set for a triangle also in the
        /// other's to find the triangle across an edge.
        /// </summary>
        private readonly HashSet<Triangle> triangles = new HashSet<Triangle>();
        private bool isLocked;

        internal int Index
        {
            get => index;
            set => index = value;
        }

        public Vector3 XYZ
        {
            get { return xyz; }
            set { xyz = value; }
        }

        /// <summary>
        /// None of the constructors set XY, so it stays (0,0) until assigned. Flat is the 2D value
        /// the geometry code reads.
        /// </summary>
        public Vector2 XY
        {
            get { return xy; }
            set { xy = value; }
        }

        internal Vertex(float x, float y)
        {
            Flat = new Vector2(x, y);

            // is a superTriangle point
            IsFlat = true;
        }

        internal Vertex(Vector2 xy)
        {
            Flat = xy;

            // is a superTriangle point
            IsFlat = true;
        }

        internal Vertex(Vector3 vector3)
        {
            XYZ = vector3;
            Flat = new Vector2(vector3.X, vector3.Y);
            IsFlat = false;
        }

        /// <summary>
        /// Flat is set from the measured point's XY.
        /// </summary>
        internal Vertex(BravodexPoint mpeasurePoint)
        {
            // Only the first three entries of the point's XYZ are read, each narrowed to float.
            XYZ = new Vector3((float)mpeasurePoint.XYZ[0], (float)mpeasurePoint.XYZ[1], (float)mpeasurePoint.XYZ[2]);
            Flat = new Vector2(XYZ.X, XYZ.Y);
            IsFlat = false;
        }

        internal Vector3 Offset
        {
            get => offset;
            set => offset = value;
        }
        internal Vector3 Shift
        {
            get => shift;
            set => shift = value;
        }
        internal Vector3 Anchor
        {
            get => anchor;
            set => anchor = value;
        }

        internal Vector2 Flat
        {
            get { return flat; }
            set { flat = value; }
        }

        internal bool IsFlat
        {
            get => isFlat;
            set => isFlat = value;
        }

        internal HashSet<Triangle> Triangles => triangles;

        internal bool IsLocked
        {
            get => isLocked;
            set => isLocked = value;
        }

        /// <summary>
        /// A flat vertex's constructor never sets XYZ, so this returns 0 for it.
        /// </summary>
        internal float GetHeight() => XYZ.Z;

        /// <summary>
        /// Example: (0,0,0) to (3,4,12) is 13, but if either vertex is flat only X and Y count,
        /// giving 5.
        /// </summary>
        public float DistanceTo(Vertex v)
        {
            if (this.IsFlat || v.IsFlat)
                return (this.Flat - v.Flat).Length();
            return (this.XYZ - v.XYZ).Length();
        }

        public static bool operator ==(Vertex v1, Vertex v2)
        {
            // they are the same if they are null!!! :-/ 
            if ((object)v1 == null && (object)v2 == null)
                return true;

            // if only one is null then no 
            if ((object)v1 == null || (object)v2 == null)
                return false;

            // A flat vertex never equals a non-flat one, even with the same X and Y.
            if (v1.IsFlat != v2.IsFlat)
                return false;

            if (v1.IsFlat)
            {
                if (v1.Flat != v2.Flat)
                    return false;
            }
            else
            {
                var xx = v1.XYZ;
                var yy = v2.XYZ;
                // Non-flat vertices match when their XYZ are identical or lie within 1e-05 in 3D,
                // so (1,1,1) and (1,1,1.000005) compare equal. Triangle's constructor relies on
                // this to reject corners that coincide.
                if (xx != yy && v1.DistanceTo(v2) > 1e-05f)
                    return false;
            }

            return true;
        }

        public static bool operator !=(Vertex v1, Vertex v2)
        {
            // they are the same if they are null!!! :-/ 
            if ((object)v1 == null && (object)v2 == null)
                return false;

            // if only one is null then no 
            if ((object)v1 == null || (object)v2 == null)
                return true;

            // Mirrors the == operator case by case, so a != b is always the negation of a == b.
            if (v1.IsFlat != v2.IsFlat)
                return true;

            if (v1.IsFlat)
            {
                if (v1.Flat != v2.Flat)
                    return true;
            }
            else
            {
                var xx = v1.XYZ;
                var yy = v2.XYZ;
                if (xx != yy && v1.DistanceTo(v2) > 1e-05f)
                    return true;
            }
            return false;
        }

        public override string ToString()
        {
            return this.IsFlat ? $"{Flat.X:00.0},{Flat.Y:00.0}" : $"{XYZ.X:00.0},{XYZ.Y:00.0} {XYZ.Z:00.0}";
        }

        /// <summary>
        /// I'll just leave this here to remind us of how .NET decided to implement equality 
        /// and hence for us using List<> then Vertex needs to implement IEquatable<Vertex> and have GetHash working 
        /// <see cref="https://geektimes.com/post/189341/"/>
        /// </summary>
        public override bool Equals(object obj)
        {
            //Check for null.
            if (obj == null) return false;

            var a = this;
            var b = obj as Vertex;

            // Unlike ==, non-flat vertices match here only on exactly equal XYZ, with no 1e-05
            // tolerance, the same coordinates GetHashCode hashes.
            if (a.IsFlat != b.IsFlat)
                return false;

            if (a.IsFlat)
            {
                if (a.Flat != b.Flat)
                    return false;
            }
            else
            {
                var xx = a.XYZ;
                var yy = b.XYZ;
                if (xx != yy)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Hashes the same coordinates Equals compares, so equal vertices hash alike.
        /// </summary>
        public override int GetHashCode() => IsFlat ? Flat.GetHashCode() : XYZ.GetHashCode();
    }
}
