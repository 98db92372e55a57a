using BravaFen.Utils;
using System;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// Result type for a Pitch and Roll measurement
    /// 
    /// <remarks>Derived from <see cref="BravodexSpecificResult"/></remarks>
    /// </summary>
    public class BravodexPitchRollResult : BravodexSpecificResult
    {
        /// <summary>
        /// Pitch (degrees)
        /// </summary>
        public double Pitch;

        /// <summary>
        /// Roll (degrees)
        /// </summary>
        public double Roll;

        /// <summary>
        /// Magnitude of the gravity vector.
        /// </summary>
        public double Gravity;

        /// <summary>
        /// The gravity vector the pitch and roll were taken from.
        /// </summary>
        public double[] GravityVector;

        public BravodexPitchRollResult()
        {
            Pitch = 0;
            Roll = 0;
            Gravity = 0;
            GravityVector = new double[3];
        }

        /// <summary>
        /// Internal - called by the <see cref="BravodexSystem"/> to process an
        /// array of results into a Pitch and Roll result
        /// </summary>
        internal BravodexPitchRollResult(BravodexResult Result)
        {
            // This uses only the last gravity sample. With no samples, all values stay zero
            // instead of throwing.
            if (Result.GravityVectors.Count > 0)
            {
                double[] G = Result.GravityVectors.Last();

                // Roll is atan2(Gy, Gz). Pitch is atan2(-Gx, √(Gy²+Gz²)). A gravity vector of (0,
                // 0, 1) gives 0 for both.
                double RollRad = Math.Atan2(G[1], G[2]);
                double PitchRad = Math.Atan2(-1.0 * G[0], Math.Sqrt(Math.Pow(G[1], 2.0) + Math.Pow(G[2], 2.0)));

                Pitch = PitchRad * 180.0 / Math.PI;
                Roll = RollRad * 180.0 / Math.PI;
                Gravity = QuaternionMath.Norm(G);
                // GravityVector holds the same array as the sample, not a copy.
                GravityVector = G;
            }
            else
            {
                Pitch = 0;
                Roll = 0;
                Gravity = 0;
                GravityVector = new double[3];
            }
        }
    }
}
