/*
 * Offers SetupLastChance and an async request for push-notification permission.
 */
namespace SolsaVel.Core.Services.Interfaces;

public interface IPushNotificationService
{
    void SetupLastChance();

    Task RequestPermission();
}
