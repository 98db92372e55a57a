/*
 * Immutable pair of double readings whose difference is exposed as DatumOffset, computed on each
 * read rather than stored.
 */
namespace SolsaVel.Core.Services.Essentials
{
    public struct CompassAlignmentData
    {
        public CompassAlignmentData(double magneticNorth, double datumReference)
        {
            this.MagneticNorth = magneticNorth;
            this.DatumReference = datumReference;
        }

        public double MagneticNorth { get; }
        public double DatumReference { get; }
        /// <summary>
        /// For example, 12.5 and 2.0 give 10.5, and the sign flips when DatumReference is the
        /// larger value.
        /// </summary>
        public double DatumOffset => MagneticNorth - DatumReference;
    }
}
