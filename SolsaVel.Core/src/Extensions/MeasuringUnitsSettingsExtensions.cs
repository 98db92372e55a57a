/*
 * Formats a square-metre area for display in the unit set in settings, or as two decimals in m²
 * when no unit matches that setting.
 */
using SolsaVel.Core.Settings;
using ZalleVik;

namespace SolsaVel.Core.Extensions;

public static class MeasuringUnitsSettingsExtensions
{
    public static string ToAreaString(this double area)
    {
        var text = $"{area:0.00} m²";

        var targetAreaId = MeasuringUnitsSettings.AreaId;
        UnitArea? targetAreaUnit = Units.FindAreaWithID(targetAreaId);
        if (targetAreaUnit != null)
        {
            text = targetAreaUnit.Convert(area, true);
        }

        return text;
    }
}
