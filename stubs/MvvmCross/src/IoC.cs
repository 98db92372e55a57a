// Stand-in for the MvvmCross IoC container (MvvmCross.IoC) with constructor and property injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Base;
using MvvmCross.Exceptions;

namespace MvvmCross.Exceptions
{
    public class MvxException : Exception
    {
        public MvxException(string message, Exception inner = null) : base(message, inner) { }
    }
}

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        bool CanResolve<T>() where T : class;
        bool CanResolve(Type type);
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool TryResolve<T>(out T resolved) where T : class;
        T Create<T>() where T : class;
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
        void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void RegisterType<TType>() where TType : class;
        void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class;
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
    }

    public class MvxIoCProvider : MvxSingleton<IMvxIoCProvider>, IMvxIoCProvider
    {
        private static readonly object InitLock = new();
        private readonly Dictionary<Type, Func<object>> _resolvers = new();

        public static IMvxIoCProvider Initialize()
        {
            lock (InitLock)
                return Instance ?? new MvxIoCProvider();
        }

        protected MvxIoCProvider() { }

        private void Register(Type type, Func<object> resolver)
        {
            lock (_resolvers) _resolvers[type] = resolver;
        }

        private Func<object> ResolverFor(Type type)
        {
            lock (_resolvers) return _resolvers.TryGetValue(type, out var r) ? r : null;
        }

        // A type registered by type is built again on every resolve.
        public void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => Register(typeof(TInterface), () => IoCConstruct(typeof(TType)));

        public void RegisterType<TType>() where TType : class => RegisterType<TType, TType>();

        public void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
            => Register(typeof(TInterface), () => instance);

        // One shared instance, built on first resolve; a singleton that needs itself fails instead of recursing.
        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            object instance = null, gate = new();
            var building = false;
            Register(typeof(TInterface), () =>
            {
                lock (gate)
                {
                    if (instance != null) return instance;
                    if (building) throw new MvxException($"Circular dependency while constructing {typeof(TType).FullName}");
                    building = true;
                    try { return instance = IoCConstruct(typeof(TType)); }
                    finally { building = false; }
                }
            });
        }

        public bool CanResolve<T>() where T : class => CanResolve(typeof(T));
        public bool CanResolve(Type type) => ResolverFor(type) != null;
        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            var resolver = ResolverFor(type) ?? throw new MvxException($"Failed to resolve type {type.FullName}");
            return resolver();
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            resolved = CanResolve<T>() ? Resolve<T>() : null;
            return resolved != null;
        }

        public T Create<T>() where T : class => Resolve<T>();
        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        // Takes the public constructor with the most parameters whose parameters can all be resolved
        // (or have defaults) and fills them from the container.
        public object IoCConstruct(Type type)
        {
            foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = ctor.GetParameters();
                if (!parameters.All(p => CanResolve(p.ParameterType) || p.HasDefaultValue)) continue;
                var args = parameters.Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue).ToArray();
                try { return ctor.Invoke(args); }
                catch (TargetInvocationException e) { throw new MvxException($"Failed to construct {type.FullName}: {e.InnerException?.Message}", e.InnerException); }
            }
            var missing = type.GetConstructors().SelectMany(c => c.GetParameters()).Where(p => !CanResolve(p.ParameterType) && !p.HasDefaultValue).Select(p => p.ParameterType.Name).Distinct();
            throw new MvxException($"Failed to construct {type.FullName}: no public constructor can be satisfied (missing {string.Join(", ", missing)})");
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class MvxInjectAttribute : Attribute { }

    public class MvxPropertyInjectorOptions
    {
        public static MvxPropertyInjectorOptions MvxInject { get; } = new();
    }

    // Fills the writable properties marked [MvxInject] that the container can resolve; others are left as they are.
    public class MvxPropertyInjector
    {
        public void Inject(object target, MvxPropertyInjectorOptions options)
        {
            var ioc = Mvx.IoCProvider;
            foreach (var p in target.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
                if (p.CanWrite && p.GetCustomAttribute<MvxInjectAttribute>() != null && ioc.CanResolve(p.PropertyType))
                    p.SetValue(target, ioc.Resolve(p.PropertyType));
        }
    }
}
