/*
 * Defines the shared marker text that IsSelected returns for selected units.
 */
namespace ZalleVik
{
    public partial class Unit
    {
        public static string SelectedMarker = "🡄";
    }
}
