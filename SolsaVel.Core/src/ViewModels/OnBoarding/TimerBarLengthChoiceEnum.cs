/*
 * Timer bar length choice: Accurate, the default value, or Long.
 */
namespace SolsaVel.Core.ViewModels.OnBoarding;

public enum TimerBarLengthChoiceEnum
{
    Accurate,
    Long
}
