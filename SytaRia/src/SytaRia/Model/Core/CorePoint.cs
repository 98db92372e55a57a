using System;
using System.Collections.Generic;
using System.Numerics;
using SytaRia.Model.Inputs;
using SytaRia.Model.Outputs;

namespace SytaRia.Model.Core
{
    public class CorePoint
    {
        /// <summary>
        /// Shared by all points; ids come from this counter, so it is not safe to bump from several
        /// threads at once.
        /// </summary>
        public static int MaxId { get; set; }

        public int Id { get; private set; }
        public CorePointTypeEnum Type { get; set; }
        public float Timestamp { get; set; }
        public float MovementTime { get; set; }
        public int StepCount { get; set; }
        public Vector3 XYZ { get; set; }
        public Vector3 Normal { get; set; }
        public Quaternion Quat { get; set; }
        //If manually ignored in the Review page.
        public bool IsIgnored { get; set; }
        //If automatically ignored.
        public bool IsAutoIgnored { get; set; }
        //Debug tag for colorizing points
        public int Tag { get; set; }
        //User-supplied tags separated by commas
        public string UserTag { get; set; }
        public List<Warning> Warnings { get; set; }
        internal bool IsVertical { get; set; }
        public InputFeatureType? RequestedWallType { get; set; }

        public CorePoint()
        {
            // Ids start at 1 for a fresh counter.
            MaxId++;
            Id = MaxId;
        }
        
        //Used to recreate CorePost with same ID. Also manages MaxId for adding CorePoints in the future.
        internal CorePoint(int id)
        {
            Id = id;
            // Keeps MaxId above any id set by hand; afterwards the next new point skips one id,
            // e.g. id 5 sets MaxId 6 and the next point gets 7.
            if (MaxId <= id)
                MaxId = id + 1;
        }

        public override string ToString()
        {
            return $"CorePoint ({Id}) ({Type}) TS:{Timestamp} XYZ:{XYZ}";
        }

        internal static int NextId()
        {
            CorePoint.MaxId++;
            return CorePoint.MaxId;
        }

        internal void SetId(int id)
        {
            Id = id;
            if (MaxId <= id)
                MaxId = id + 1;            
        }
        
        
        /// <summary>
        /// Only Origin and Pause points get a normal; other types keep their earlier Normal and
        /// IsVertical.
        /// </summary>
        public void CalcNormalAndIsVerticalOrientation()
        {
            switch (Type)
            {
                case CorePointTypeEnum.Origin:
                case CorePointTypeEnum.Pause:
                    //detect whether it's a wall or not;
                    var normal =
                        Vector3.Normalize(
                            Vector3.Transform(
                                Vector3.Normalize(Vector3.Transform(VectorExtensions.UpVector, Quat)),
                                VectorExtensions.FlipAroundY));
                    Normal = normal;

                    float dot = Vector3.Dot(normal, (VectorExtensions.UpVector));
                    // Rounding can push the dot product just past 1 or -1, where Acos returns NaN.
                    if (dot > 1.0f) dot = 1.0f;
                    if (dot < -1.0f) dot = -1.0f;
                    float degree = MathF.Acos(dot) * 180.0f / 3.1415926535f;
 
                    // A normal between 70 and 110 degrees from up lies close to horizontal, so the
                    // point counts as on a wall.
                    IsVertical = (degree > 70 && degree < 110);
                    break;
            }
        }


        public void AddWarning(Warning warning)
        {
            // The list is created only when the first warning arrives, so Warnings is null for a
            // point without warnings.
            Warnings ??= new List<Warning>();
            Warnings.Add(warning);
        }
        
        /// <summary>
        /// Tyoe of point captured. Captures a timestamp when the point was captured and the imu instruments position and rotation
        /// </summary>
        public enum CorePointTypeEnum
        {
            /// <summary>
            /// First Point in the list
            /// </summary>
            Origin,
            
            /// <summary>
            /// Location where the computer was held still while moving around a wall
            /// </summary>
            Pause,
            
            /// <summary>
            /// Location where flight mode was the only tracking mechanism 
            /// </summary>
            Flight,
            
            /// <summary>
            /// Location where anchor mode snapped the a mark did not need to be moved around it 
            /// </summary>
            Anchor
        }
    }
}
