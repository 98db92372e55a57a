/*
 * Startup and onboarding stage contract. SetupCompletionSource exposes a
 * TaskCompletionSource<bool> whose Task can be awaited. TriggerNewOnBoarding's stage count
 * defaults to 1.
 */
namespace SolsaVel.Core.Services
{
    public interface IAppStartupService
    {
        TaskCompletionSource<bool> SetupCompletionSource { get; }
        bool Complete { get; }

        Task SetupLastChance();
        Task Start();

        Task GoToNextStage();
        Task GoBackStage();
        Task GoToCurrentStage();
        Task GoToOnBoardingStart();
        Task TriggerNewOnBoarding(int stages = 1);
    }
}
