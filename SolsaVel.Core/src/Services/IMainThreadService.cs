/*
 * Runs actions or async work on the main thread, either awaited or queued.
 */
namespace SolsaVel.Core.Services
{
    public interface IMainThreadService
    {
        Task InvokeOnMainThreadAsync(Func<Task> task);

        Task InvokeOnMainThreadAsync(Action task);

        void BeginInvokeOnMainThread(Action task);
    }
}
