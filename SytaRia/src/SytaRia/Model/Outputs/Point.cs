using System.Numerics;

namespace SytaRia.Model.Outputs
{
    /// <summary>
    /// A value type, so copies are independent. Rotate returns a new point, while Translate changes
    /// the variable it is called on; on a copy held in a list, that change is lost.
    /// </summary>
    public struct Point
    {
        /// <summary>
        /// ProjectedXY starts at zero and is not taken from the core point; it must be set later.
        /// </summary>
        internal static Point FromCorePoint(Core.CorePoint corePoint)
        {
            return new()
            {
                CoreId = corePoint.Id,
                Timestamp = corePoint.Timestamp,
                XYZ = corePoint.XYZ,
                Normal = corePoint.Normal,
                ProjectedXY = Vector2.Zero,
                RequestedWallType = corePoint.RequestedWallType
            };
        }

        /// <summary>
        /// The identifier of the source core point.
        /// </summary>
        public int CoreId { readonly get; set; }
        /// <summary>
        /// The timestamp of the point.
        /// </summary>
        public float Timestamp { readonly get; set; }
        /// <summary>
        /// The XYZ coordinates of the point.
        /// </summary>
        public Vector3 XYZ { readonly get; set; }
        /// <summary>
        /// The normal to where the point is projected on.
        /// </summary>
        public Vector3 Normal { readonly get; set; }
        /// <summary>
        /// The XY coordinate of the projected point.
        /// </summary>
        public Vector2 ProjectedXY { readonly get; set; }
        /// <summary>
        /// The requested wall feature mapped from <see cref="Core.CorePoint.RequestedWallType"/>
        /// </summary>
        public Inputs.InputFeatureType? RequestedWallType { readonly get; set; }

        #region ########## Functions ##########
        public void Translate(Vector3 translation)
        {
            XYZ += translation;
        }

        public Point Rotate(Vector2 pivotPoint, Quaternion rotation)
        {
            var p = this;

            // XYZ and ProjectedXY turn around the pivot. Normal is only rotated, since a direction
            // has no position to move.
            p.XYZ = VectorExtensions2.RotateAroundPoint3D(XYZ, pivotPoint, rotation);
            p.Normal = VectorExtensions2.RotateBy(Normal, rotation);
            p.ProjectedXY = VectorExtensions2.RotateAroundPoint2D(ProjectedXY, pivotPoint, rotation);

            return p;
        }
        #endregion

        /// <summary>
        /// A shared static field, not readonly, so assigning to it changes the value for every
        /// user.
        /// </summary>
        internal static Point Zero = new()
        {
            XYZ = Vector3.Zero,
            ProjectedXY = Vector2.Zero,
        };
    }
}
