/*
 * Grades a measurement's quality from Good through Adequate to Poor.
 */
namespace SolsaVel.Core.ViewModels.Measurement
{
    public enum MeasurementRating
    {
        Good,
        Adequate,
        Poor,
    }
}
