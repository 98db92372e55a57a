namespace SolsaVel.Core.Settings
{
    /// <summary>
    /// Stored timer bar choice; Extended doubles the movement times.
    /// </summary>
    public enum TimerBarDuration
    {
        Default,
        Extended
    }
}
