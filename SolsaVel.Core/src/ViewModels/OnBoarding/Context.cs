/*
 * Context of the onboarding view models: Settings, OnBoarding or NewDevice.
 */
namespace SolsaVel.Core.ViewModels.OnBoarding;

public enum Context
{
    Settings,
    OnBoarding,
    NewDevice
}
