namespace SolsaVel.Core.Audio
{
    /// <summary>
    /// The sound effects played while measuring.
    /// </summary>
    public enum BravodexSFX
    {
        StartMeasurement,
        ClearCancel,
        EndConfirm
    }
}
