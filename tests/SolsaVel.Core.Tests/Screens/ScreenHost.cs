// Test host for the screen tests: boots SolsaVel.Core's App through MvvmCross setup as the Android
// head does, with in-memory preferences, key-echoing strings and do-nothing, call-recording
// stand-ins for the other platform services.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Core;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using SolsaVel.Core.Services;
using Xunit;

namespace SolsaVel.Core.Tests.Screens;

[CollectionDefinition(nameof(ScreenHost), DisableParallelization = true)]
public class ScreenHostCollection { }

public static class ScreenHost
{
    private static readonly Lazy<MvxViewPresenter> Booted = new(() =>
    {
        new HostSetup().Initialize();
        return (MvxViewPresenter)Mvx.IoCProvider.Resolve<IMvxViewPresenter>();
    });

    public static MemoryPreferences Preferences { get; } = new();
    public static MvxViewPresenter Presenter => Booted.Value;
    public static IMvxNavigationService Navigation { get { _ = Presenter; return Mvx.IoCProvider.Resolve<IMvxNavigationService>(); } }
    public static List<(string Method, object[] Args)> PlatformCalls => NullService.Calls;

    public static async Task<T> Show<T>() where T : class, IMvxViewModel
    {
        await Navigation.Navigate<T>();
        return Presenter.Stack.OfType<T>().Last();
    }

    private class HostSetup : MvxSetup<App>
    {
        protected override void InitializeFirstChance(IMvxIoCProvider ioc)
        {
            ioc.RegisterSingleton<IPreferencesService>(Preferences);
            ioc.RegisterSingleton<ILocalisedStringService>(new KeyStrings());
            // Core's own registrations, made next by App.Initialize, replace these where Core has one.
            var register = typeof(IMvxIoCProvider).GetMethod(nameof(IMvxIoCProvider.RegisterSingleton));
            foreach (var type in typeof(App).Assembly.GetTypes().Where(t => t.IsInterface && t.IsPublic && !t.ContainsGenericParameters && !ioc.CanResolve(t)))
            {
                try { register.MakeGenericMethod(type).Invoke(ioc, new[] { DispatchProxy.Create(type, typeof(NullService)) }); }
                catch (ArgumentException) { }
            }
        }
    }

    private class KeyStrings : ILocalisedStringService
    {
        public string Get(string key) => key;
        public void ResetStrings() { }
    }
}

public class MemoryPreferences : IPreferencesService
{
    private readonly Dictionary<string, object> _values = new();
    public T Get<T>(string key, T def) { lock (_values) return _values.TryGetValue(key, out var v) && v is T t ? t : def; }
    public void Set<T>(string key, T data) { lock (_values) _values[key] = data; }
    public void Remove(string key) { lock (_values) _values.Remove(key); }
    public Task Save(string filename, bool includeProtectedProperties = true) => Task.CompletedTask;
    public Task Save(string filename, string path, bool includeProtectedProperties = true) => Task.CompletedTask;
    public Task Load(string filename, bool includeProtectedProperties = true) => Task.CompletedTask;
}

public class NullService : DispatchProxy
{
    public static readonly List<(string Method, object[] Args)> Calls = new();

    protected override object Invoke(MethodInfo method, object[] args)
    {
        lock (Calls) Calls.Add((method.Name, args));
        var type = method.ReturnType;
        if (type == typeof(Task)) return Task.CompletedTask;
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GenericTypeArguments[0]).Invoke(null, new[] { Default(type.GenericTypeArguments[0]) });
        return Default(type);
    }

    private static object Default(Type type) => type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
}
