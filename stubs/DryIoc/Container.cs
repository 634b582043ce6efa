// Stand-in for DryIoc: a small working container, only the members this tree (and the Prism.DryIoc
// stand-in) calls. Registrations replace earlier ones of the same service and key (Prism's rule);
// unregistered concrete classes are built with their fullest resolvable constructor; an open generic
// registration (ILogger<> to Logger<>) serves its closed services.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DryIoc
{
    public enum IfUnresolved
    {
        Throw,
        ReturnDefault,
        ReturnDefaultIfNotRegistered
    }

    public enum IfAlreadyRegistered
    {
        AppendNotKeyed,
        Throw,
        Keep,
        Replace,
        AppendNewImplementation
    }

    public interface IReuse
    {
        string Name { get; }
    }

    internal sealed class NamedReuse : IReuse
    {
        public NamedReuse(string name) => Name = name;
        public string Name { get; }
        public override string ToString() => Name;
    }

    public static class Reuse
    {
        public static readonly IReuse Transient = new NamedReuse("Transient");
        public static readonly IReuse Singleton = new NamedReuse("Singleton");
        /// <summary>The stand-in has one scope: the container, so Scoped behaves as Singleton.</summary>
        public static readonly IReuse Scoped = new NamedReuse("Scoped");
    }

    public class ContainerException : InvalidOperationException
    {
        public ContainerException(string message) : base(message) { }
        public ContainerException(string message, Exception inner) : base(message, inner) { }
    }

    public interface IResolver : IServiceProvider
    {
        object Resolve(Type serviceType, IfUnresolved ifUnresolved);
        object Resolve(Type serviceType, object serviceKey, IfUnresolved ifUnresolved, Type requiredServiceType, object[] args);
        IEnumerable<object> ResolveMany(Type serviceType);
    }

    public interface IRegistrator
    {
        void Register(Type serviceType, Type implementationType, IReuse reuse, object serviceKey, IfAlreadyRegistered? ifAlreadyRegistered);
        void RegisterInstance(Type serviceType, object instance, object serviceKey, IfAlreadyRegistered? ifAlreadyRegistered);
        void RegisterDelegate(Type serviceType, Func<IResolver, object> factory, IReuse reuse, object serviceKey, IfAlreadyRegistered? ifAlreadyRegistered);
        bool IsRegistered(Type serviceType, object serviceKey);
        void Unregister(Type serviceType, object serviceKey);
    }

    public interface IContainer : IRegistrator, IResolver, IDisposable
    {
    }

    public class Container : IContainer
    {
        private sealed class Registration
        {
            public Type ImplementationType;
            public Func<IResolver, object> Factory;
            public IReuse Reuse;
            public bool HasInstance;
            public object Instance;
        }

        private readonly object _sync = new object();
        private readonly Dictionary<(Type, object), List<Registration>> _registrations = new Dictionary<(Type, object), List<Registration>>();
        [ThreadStatic] private static HashSet<Type> _resolving;
        private bool _disposed;

        private static readonly object DefaultKey = new object();

        public Container()
        {
            RegisterInstance(typeof(IContainer), this, null, null);
            RegisterInstance(typeof(IResolver), this, null, null);
            RegisterInstance(typeof(IRegistrator), this, null, null);
            RegisterInstance(typeof(IServiceProvider), this, null, null);
            RegisterInstance(typeof(Container), this, null, null);
        }

        private static (Type, object) Key(Type serviceType, object serviceKey) => (serviceType, serviceKey ?? DefaultKey);

        private void Add(Type serviceType, object serviceKey, Registration registration, IfAlreadyRegistered? ifAlreadyRegistered)
        {
            lock (_sync)
            {
                var key = Key(serviceType, serviceKey);
                if (!_registrations.TryGetValue(key, out var list))
                {
                    _registrations[key] = new List<Registration> { registration };
                    return;
                }

                // With no policy given, an existing registration is replaced here, unlike DryIoc,
                // whose own default rule is AppendNotKeyed.
                switch (ifAlreadyRegistered ?? IfAlreadyRegistered.Replace)
                {
                    case IfAlreadyRegistered.Throw when list.Count > 0:
                        throw new ContainerException($"Service {serviceType} is already registered.");
                    case IfAlreadyRegistered.Keep when list.Count > 0:
                        return;
                    case IfAlreadyRegistered.AppendNotKeyed:
                    case IfAlreadyRegistered.AppendNewImplementation:
                        list.Add(registration);
                        return;
                    default:
                        list.Clear();
                        list.Add(registration);
                        return;
                }
            }
        }

        public void Register(Type serviceType, Type implementationType, IReuse reuse = null, object serviceKey = null, IfAlreadyRegistered? ifAlreadyRegistered = null)
        {
            if (implementationType.IsAbstract || implementationType.IsInterface)
            {
                throw new ContainerException($"{implementationType} cannot be built: it is abstract.");
            }
            // A transient registration of an IDisposable implementation is accepted here and never
            // disposed, unlike DryIoc, which by default throws when a disposable transient is
            // registered.
            Add(serviceType, serviceKey, new Registration { ImplementationType = implementationType, Reuse = reuse ?? DryIoc.Reuse.Transient }, ifAlreadyRegistered);
        }

        public void RegisterInstance(Type serviceType, object instance, object serviceKey = null, IfAlreadyRegistered? ifAlreadyRegistered = null)
            => Add(serviceType, serviceKey, new Registration { HasInstance = true, Instance = instance, Reuse = DryIoc.Reuse.Singleton }, ifAlreadyRegistered);

        public void RegisterDelegate(Type serviceType, Func<IResolver, object> factory, IReuse reuse = null, object serviceKey = null, IfAlreadyRegistered? ifAlreadyRegistered = null)
            => Add(serviceType, serviceKey, new Registration { Factory = factory, Reuse = reuse ?? DryIoc.Reuse.Transient }, ifAlreadyRegistered);

        public bool IsRegistered(Type serviceType, object serviceKey = null)
        {
            lock (_sync)
            {
                return _registrations.TryGetValue(Key(serviceType, serviceKey), out var list) && list.Count > 0;
            }
        }

        public void Unregister(Type serviceType, object serviceKey = null)
        {
            lock (_sync)
            {
                _registrations.Remove(Key(serviceType, serviceKey));
            }
        }

        public object GetService(Type serviceType) => Resolve(serviceType, null, IfUnresolved.ReturnDefaultIfNotRegistered, null, null);

        public object Resolve(Type serviceType, IfUnresolved ifUnresolved = IfUnresolved.Throw)
            => Resolve(serviceType, null, ifUnresolved, null, null);

        public object Resolve(Type serviceType, object serviceKey, IfUnresolved ifUnresolved = IfUnresolved.Throw, Type requiredServiceType = null, object[] args = null)
        {
            if (_disposed)
            {
                throw new ContainerException("The container is disposed.");
            }

            var lookupType = requiredServiceType ?? serviceType;
            Registration registration = null;
            lock (_sync)
            {
                if (_registrations.TryGetValue(Key(lookupType, serviceKey), out var list) && list.Count > 0)
                {
                    // When several registrations share the service and key, the last one is used
                    // here, unlike DryIoc, which throws because it expects a single default
                    // registration.
                    registration = list[list.Count - 1];
                }
            }

            registration ??= CloseOpenGeneric(lookupType, serviceKey);
            if (registration != null)
            {
                return Produce(registration, args);
            }

            if (serviceKey == null && TryResolveWrapper(serviceType, out var wrapped))
            {
                return wrapped;
            }

            // An unregistered concrete class is built here, unlike a DryIoc container with its
            // default rules, which throws because the type is not registered.
            if (serviceKey == null && IsBuildable(lookupType))
            {
                if (ifUnresolved == IfUnresolved.ReturnDefaultIfNotRegistered)
                {
                    return null;
                }
                return Construct(lookupType, args);
            }

            if (ifUnresolved != IfUnresolved.Throw)
            {
                return null;
            }

            throw new ContainerException(serviceKey == null
                ? $"Unable to resolve {serviceType}: it is not registered."
                : $"Unable to resolve {serviceType} with key '{serviceKey}': it is not registered.");
        }

        public IEnumerable<object> ResolveMany(Type serviceType)
        {
            List<Registration> found;
            lock (_sync)
            {
                found = _registrations.Where(kv => kv.Key.Item1 == serviceType).SelectMany(kv => kv.Value).ToList();
            }
            return found.Select(r => Produce(r, null)).ToList();
        }

        private object Produce(Registration registration, object[] args)
        {
            if (registration.HasInstance)
            {
                return registration.Instance;
            }

            bool shared = registration.Reuse == DryIoc.Reuse.Singleton || registration.Reuse == DryIoc.Reuse.Scoped;
            if (!shared)
            {
                return registration.Factory != null ? registration.Factory(this) : Construct(registration.ImplementationType, args);
            }

            lock (registration)
            {
                if (!registration.HasInstance)
                {
                    registration.Instance = registration.Factory != null ? registration.Factory(this) : Construct(registration.ImplementationType, args);
                    registration.HasInstance = true;
                }
                return registration.Instance;
            }
        }

        /// <summary>
        /// A closed generic service (ILogger&lt;T&gt;) registered by its open definition (ILogger&lt;&gt; to
        /// Logger&lt;&gt;): the closed registration is made once and kept, so singletons are per closed type.
        /// </summary>
        private Registration CloseOpenGeneric(Type serviceType, object serviceKey)
        {
            if (!serviceType.IsConstructedGenericType)
            {
                return null;
            }

            lock (_sync)
            {
                if (!_registrations.TryGetValue(Key(serviceType.GetGenericTypeDefinition(), serviceKey), out var open) || open.Count == 0
                    || open[open.Count - 1].ImplementationType is not { IsGenericTypeDefinition: true } definition)
                {
                    return null;
                }

                var closed = new Registration { ImplementationType = definition.MakeGenericType(serviceType.GetGenericArguments()), Reuse = open[open.Count - 1].Reuse };
                _registrations[Key(serviceType, serviceKey)] = new List<Registration> { closed };
                return closed;
            }
        }

        private static bool IsBuildable(Type type)
            => type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition && type != typeof(string)
               && !typeof(Delegate).IsAssignableFrom(type) && !type.IsArray;

        private bool TryResolveWrapper(Type serviceType, out object result)
        {
            result = null;
            if (!serviceType.IsGenericType)
            {
                return false;
            }

            var definition = serviceType.GetGenericTypeDefinition();
            var argument = serviceType.GetGenericArguments()[0];
            if (definition == typeof(Func<>))
            {
                var method = typeof(Container).GetMethod(nameof(MakeFunc), BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(argument);
                result = method.Invoke(this, null);
                return true;
            }
            if (definition == typeof(Lazy<>))
            {
                var method = typeof(Container).GetMethod(nameof(MakeLazy), BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(argument);
                result = method.Invoke(this, null);
                return true;
            }
            if (definition == typeof(IEnumerable<>))
            {
                var items = ResolveMany(argument).ToList();
                var array = Array.CreateInstance(argument, items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                result = array;
                return true;
            }
            return false;
        }

        private Func<T> MakeFunc<T>() => () => (T)Resolve(typeof(T), IfUnresolved.Throw);

        private Lazy<T> MakeLazy<T>() => new Lazy<T>(() => (T)Resolve(typeof(T), IfUnresolved.Throw));

        private bool CanResolve(Type type)
        {
            if (IsRegistered(type)) return true;
            if (type.IsConstructedGenericType && IsRegistered(type.GetGenericTypeDefinition())) return true;
            if (type.IsGenericType)
            {
                var definition = type.GetGenericTypeDefinition();
                if (definition == typeof(Func<>) || definition == typeof(Lazy<>) || definition == typeof(IEnumerable<>)) return true;
            }
            return IsBuildable(type) && !type.IsPrimitive;
        }

        private object Construct(Type type, object[] args)
        {
            _resolving ??= new HashSet<Type>();
            if (!_resolving.Add(type))
            {
                throw new ContainerException($"Recursive dependency found while building {type}.");
            }

            try
            {
                var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                    .OrderByDescending(c => c.GetParameters().Length)
                    .ToList();
                if (constructors.Count == 0)
                {
                    throw new ContainerException($"{type} has no public constructor.");
                }

                // Constructors are tried from most to fewest parameters and the first one that can
                // be satisfied is used, unlike DryIoc's default rule, which throws unless the type
                // has exactly one public constructor.
                foreach (var constructor in constructors)
                {
                    var parameters = constructor.GetParameters();
                    var values = new object[parameters.Length];
                    bool usable = true;
                    var remainingArgs = args?.ToList() ?? new List<object>();
                    for (int i = 0; i < parameters.Length && usable; i++)
                    {
                        var parameter = parameters[i];
                        var supplied = remainingArgs.FirstOrDefault(a => a != null && parameter.ParameterType.IsInstanceOfType(a));
                        if (supplied != null)
                        {
                            values[i] = supplied;
                            remainingArgs.Remove(supplied);
                        }
                        else if (CanResolve(parameter.ParameterType))
                        {
                            values[i] = null; // resolved below, once this constructor is chosen
                        }
                        else if (parameter.HasDefaultValue)
                        {
                            values[i] = parameter.DefaultValue;
                        }
                        else
                        {
                            usable = false;
                        }
                    }

                    if (!usable && constructor != constructors[constructors.Count - 1])
                    {
                        continue;
                    }

                    for (int i = 0; i < parameters.Length; i++)
                    {
                        if (values[i] == null && !(parameters[i].HasDefaultValue && !CanResolve(parameters[i].ParameterType)))
                        {
                            values[i] = Resolve(parameters[i].ParameterType, IfUnresolved.Throw);
                        }
                    }

                    try
                    {
                        return constructor.Invoke(values);
                    }
                    catch (TargetInvocationException e) when (e.InnerException != null)
                    {
                        throw new ContainerException($"Building {type} failed: {e.InnerException.Message}", e.InnerException);
                    }
                }

                throw new ContainerException($"No constructor of {type} can be satisfied.");
            }
            finally
            {
                _resolving.Remove(type);
            }
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            List<object> singletons;
            lock (_sync)
            {
                // Only singletons built from an implementation type are disposed here, unlike
                // DryIoc, which also disposes singletons made by a delegate.
                singletons = _registrations.Values.SelectMany(l => l)
                    .Where(r => r.HasInstance && r.Factory == null && r.ImplementationType != null)
                    .Select(r => r.Instance).ToList();
            }
            foreach (var disposable in singletons.OfType<IDisposable>().Where(d => !ReferenceEquals(d, this)))
            {
                disposable.Dispose();
            }
        }
    }

    /// <summary>The generic registration forms.</summary>
    public static class Registrator
    {
        public static void Register<TService, TImplementation>(this IRegistrator registrator, IReuse reuse = null, object serviceKey = null, IfAlreadyRegistered? ifAlreadyRegistered = null)
            where TImplementation : TService
            => registrator.Register(typeof(TService), typeof(TImplementation), reuse, serviceKey, ifAlreadyRegistered);

        public static void Register<TImplementation>(this IRegistrator registrator, IReuse reuse = null, object serviceKey = null, IfAlreadyRegistered? ifAlreadyRegistered = null)
            => registrator.Register(typeof(TImplementation), typeof(TImplementation), reuse, serviceKey, ifAlreadyRegistered);

        public static void Register(this IRegistrator registrator, Type serviceAndImplementationType, IReuse reuse = null, object serviceKey = null)
            => registrator.Register(serviceAndImplementationType, serviceAndImplementationType, reuse, serviceKey, null);

        public static void RegisterInstance<T>(this IRegistrator registrator, T instance, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null)
            => registrator.RegisterInstance(typeof(T), instance, serviceKey, ifAlreadyRegistered);

        public static void RegisterInstance(this IRegistrator registrator, Type serviceType, object instance)
            => registrator.RegisterInstance(serviceType, instance, null, null);

        public static void RegisterDelegate<TService>(this IRegistrator registrator, Func<IResolver, TService> factoryDelegate, IReuse reuse = null, object serviceKey = null)
            => registrator.RegisterDelegate(typeof(TService), r => factoryDelegate(r), reuse, serviceKey, null);

        public static void Unregister<TService>(this IRegistrator registrator, object serviceKey = null)
            => registrator.Unregister(typeof(TService), serviceKey);

        public static bool IsRegistered<TService>(this IRegistrator registrator, object serviceKey = null)
            => registrator.IsRegistered(typeof(TService), serviceKey);
    }

    /// <summary>The generic resolution forms.</summary>
    public static class Resolver
    {
        public static TService Resolve<TService>(this IResolver resolver, IfUnresolved ifUnresolved = IfUnresolved.Throw)
            => (TService)resolver.Resolve(typeof(TService), ifUnresolved);

        public static TService Resolve<TService>(this IResolver resolver, object serviceKey, IfUnresolved ifUnresolved = IfUnresolved.Throw)
            => (TService)resolver.Resolve(typeof(TService), serviceKey, ifUnresolved, null, null);

        public static TService Resolve<TService>(this IResolver resolver, object[] args)
            => (TService)resolver.Resolve(typeof(TService), null, IfUnresolved.Throw, null, args);

        public static object Resolve(this IResolver resolver, Type serviceType)
            => resolver.Resolve(serviceType, IfUnresolved.Throw);

        public static object Resolve(this IResolver resolver, Type serviceType, object serviceKey)
            => resolver.Resolve(serviceType, serviceKey, IfUnresolved.Throw, null, null);

        public static IEnumerable<TService> ResolveMany<TService>(this IResolver resolver)
            => resolver.ResolveMany(typeof(TService)).Cast<TService>();
    }
}
