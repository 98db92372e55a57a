using System;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;

namespace SolsaVel.Core.Services
{
    /// <summary>
    /// Runs work on the UI thread through MAUI Essentials.
    /// </summary>
    public class MainThreadService : IMainThreadService
    {
        public Task InvokeOnMainThreadAsync(Func<Task> task) => MainThread.InvokeOnMainThreadAsync(task);

        public Task InvokeOnMainThreadAsync(Action task) => MainThread.InvokeOnMainThreadAsync(task);

        public void BeginInvokeOnMainThread(Action task) => MainThread.BeginInvokeOnMainThread(task);
    }
}
