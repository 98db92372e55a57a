namespace SolsaVel.Core.Constants;

public static class PreferencesConstants
{
    public const string LastSavedMeasurementFailedToOpen = nameof(LastSavedMeasurementFailedToOpen);
}
