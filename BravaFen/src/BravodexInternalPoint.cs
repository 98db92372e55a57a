/*
 * Mutable record of one internal point: public fields hold its id, timing, state flags, position
 * arrays in several frames, orientation quaternions, tags, a gyro integral and warnings, and
 * PrepDeserialization rewrites a JSON string through a fixed set of text substitutions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen
{
    internal class BravodexInternalPoint
    {
        public int ID;
        public double Timestamp;
        public double MovementTime;
        public bool IsPausePoint;
        public bool IsFlightPoint;
        public bool IsIgnored;
        public bool IsAutoIgnored;
        public double[] XYZ_RawPreHS;
        public double[] XYZ_RawPostHS;
        public double[] XYZ_BF; // body frame measurement
        public double[] XYZ_LF; // local frame
        public double[] Quat_PreHS;
        public double[] Quat; // quaternion measurement
        public int Tag;
        public string UserTag;
        /// <summary>
        /// Applies thirteen Replace calls in a fixed chain, each on the output of the one before,
        /// so a later pair can match text an earlier pair produced and reordering them can change
        /// the result; every search and replacement string comes from StringTable.Lookup by numeric
        /// key.
        /// </summary>
        public static string PrepDeserialization(string json)
        {
            return json.Replace(StringTable.Lookup(16066), StringTable.Lookup(13863))
                .Replace(StringTable.Lookup(13869), StringTable.Lookup(13278))
                .Replace(StringTable.Lookup(13263), StringTable.Lookup(12459))
                .Replace(StringTable.Lookup(12440), StringTable.Lookup(12410))
                .Replace(StringTable.Lookup(12387), StringTable.Lookup(12357))
                .Replace(StringTable.Lookup(12305), StringTable.Lookup(12787))
                .Replace(StringTable.Lookup(12769), StringTable.Lookup(12739))
                .Replace(StringTable.Lookup(12725), StringTable.Lookup(12700))
                .Replace(StringTable.Lookup(12659), StringTable.Lookup(12629))
                .Replace(StringTable.Lookup(12611), StringTable.Lookup(12563))
                .Replace(StringTable.Lookup(12545), StringTable.Lookup(12006))
                .Replace(StringTable.Lookup(11988), StringTable.Lookup(11964))
                .Replace(StringTable.Lookup(11926), StringTable.Lookup(11896));
        }
        public double GyroZIntegral;
        /// <summary>
        /// Starts as an empty list, so a newly created point never has a null Warnings.
        /// </summary>
        public List<BravodexWarning> Warnings = new List<BravodexWarning>();
    }
}
