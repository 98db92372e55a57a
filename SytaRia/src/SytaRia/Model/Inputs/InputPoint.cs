/*
 * Holds one input point with position, rotation, normal, an optional tag and an optional wall
 * feature type, and converts it into a CorePoint for the core model.
 */
using System.Numerics;
using SytaRia.Model.Core;

namespace SytaRia.Model.Inputs
{
    public class InputPoint
    {
        /// <summary>
        /// Keeps the constructor's id; ToCorePoint reads this field rather than Id, so an Id
        /// changed in an object initializer does not reach the CorePoint.
        /// </summary>
        private int _coreEdgeId;

        public InputPoint
        (
            int id,
            Vector3 xyz,
            Quaternion quaternion,
            Vector3 normal,
            string userTag = null,
            InputFeatureType? featureType = null
        )
        {
            this._coreEdgeId = id;
            this.Id = this._coreEdgeId;
            this.XYZ = xyz;
            this.Quaternion = quaternion;
            this.Normal = normal;
            this.UserTag = userTag;
            this.WallType = featureType;
        }

        public int Id { get; init; }

        public Vector3 XYZ { get; internal set; }
        public Quaternion Quaternion { get; internal set; }

        public Vector3 Normal { get; init; }
        public string UserTag { get; init; }
        
        public InputFeatureType? WallType { get; init; }

        internal CorePoint ToCorePoint()
        {
            var coreGeneratedFromPoint = new CorePoint(this._coreEdgeId)
            {
                XYZ = this.XYZ,
                Quat = this.Quaternion,
                Normal = this.Normal,
                UserTag = this.UserTag,
                RequestedWallType = this.WallType
            };
            // Runs after the initializer, so it works on the copied position, rotation and normal.
            coreGeneratedFromPoint.CalcNormalAndIsVerticalOrientation();
            return coreGeneratedFromPoint;
        }
    }
}
