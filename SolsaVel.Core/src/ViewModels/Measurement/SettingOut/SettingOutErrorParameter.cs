/*
 * Declares SettingOutErrorParameter, a class with no members.
 */
namespace SolsaVel.Core.ViewModels.Measurement.SettingOut
{
    public class SettingOutErrorParameter
    {
    }
}
