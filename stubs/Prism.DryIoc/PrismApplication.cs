// Stand-in for Prism.DryIoc (WPF): the application class and the Prism container extension over the
// DryIoc stand-in, only the members this tree calls.
using System;
using System.Linq;
using System.Windows.Markup;
using DryIoc;
using Prism.Ioc;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.DryIoc")]

namespace Prism.DryIoc
{
    /// <summary>A Prism application whose container is DryIoc.</summary>
    public abstract class PrismApplication : PrismApplicationBase
    {
        /// <summary>
        /// The container gets DryIoc's default rules here, while Prism's PrismApplication passes
        /// DryIocContainerExtension.DefaultRules, which among other things let unregistered
        /// concrete types resolve.
        /// </summary>
        protected override IContainerExtension CreateContainerExtension() => new DryIocContainerExtension(new Container());
    }

    /// <summary>Prism's container contracts over a DryIoc container.</summary>
    public class DryIocContainerExtension : IContainerExtension<IContainer>
    {
        /// <summary>
        /// Prism's scoped provider opens a DryIoc scope; this one sends every Resolve straight to
        /// the owner's container and its Dispose does nothing, so scoped registrations are not kept
        /// apart per scope.
        /// </summary>
        private sealed class Scope : IScopedProvider
        {
            private readonly DryIocContainerExtension _owner;

            public Scope(DryIocContainerExtension owner) => _owner = owner;

            public bool IsAttached { get; set; }
            public IScopedProvider CurrentScope => this;
            public IScopedProvider CreateScope() => new Scope(_owner);
            public object Resolve(Type type) => _owner.Resolve(type);
            public object Resolve(Type type, params (Type Type, object Instance)[] parameters) => _owner.Resolve(type, parameters);
            public object Resolve(Type type, string name) => _owner.Resolve(type, name);
            public object Resolve(Type type, string name, params (Type Type, object Instance)[] parameters) => _owner.Resolve(type, name, parameters);
            public void Dispose() { }
        }

        public DryIocContainerExtension() : this(new Container()) { }

        public DryIocContainerExtension(IContainer container)
        {
            Instance = container;
            container.RegisterInstance(typeof(IContainerExtension), this, null, null);
            container.RegisterInstance(typeof(IContainerProvider), this, null, null);
            container.RegisterInstance(typeof(IContainerRegistry), this, null, null);
        }

        public IContainer Instance { get; }

        public IScopedProvider CurrentScope { get; private set; }

        public IScopedProvider CreateScope() => CurrentScope = new Scope(this);

        public void FinalizeExtension() { }

        /// <summary>
        /// A failed resolution comes out as DryIoc's own exception here, where Prism wraps it in a
        /// ContainerResolutionException.
        /// </summary>
        public object Resolve(Type type) => Instance.Resolve(type, IfUnresolved.Throw);

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters)
            => Instance.Resolve(type, null, IfUnresolved.Throw, null, parameters.Select(p => p.Instance).ToArray());

        public object Resolve(Type type, string name) => Instance.Resolve(type, name, IfUnresolved.Throw, null, null);

        public object Resolve(Type type, string name, params (Type Type, object Instance)[] parameters)
            => Instance.Resolve(type, name, IfUnresolved.Throw, null, parameters.Select(p => p.Instance).ToArray());

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            Instance.RegisterInstance(type, instance, null, null);
            return this;
        }

        public IContainerRegistry RegisterInstance(Type type, object instance, string name)
        {
            Instance.RegisterInstance(type, instance, name, null);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            Instance.Register(from, to, Reuse.Singleton, null, null);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to, string name)
        {
            Instance.Register(from, to, Reuse.Singleton, name, null);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type type, Func<object> factoryMethod)
        {
            Instance.RegisterDelegate(type, _ => factoryMethod(), Reuse.Singleton, null, null);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type type, Func<IContainerProvider, object> factoryMethod)
        {
            Instance.RegisterDelegate(type, _ => factoryMethod(this), Reuse.Singleton, null, null);
            return this;
        }

        public IContainerRegistry RegisterManySingleton(Type type, params Type[] serviceTypes)
        {
            Instance.Register(type, type, Reuse.Singleton, null, null);
            foreach (var serviceType in serviceTypes.Length == 0 ? type.GetInterfaces() : serviceTypes)
            {
                Instance.RegisterDelegate(serviceType, r => r.Resolve(type, IfUnresolved.Throw), Reuse.Transient, null, null);
            }
            return this;
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            Instance.Register(from, to, Reuse.Transient, null, null);
            return this;
        }

        public IContainerRegistry Register(Type from, Type to, string name)
        {
            Instance.Register(from, to, Reuse.Transient, name, null);
            return this;
        }

        public IContainerRegistry Register(Type type, Func<object> factoryMethod)
        {
            Instance.RegisterDelegate(type, _ => factoryMethod(), Reuse.Transient, null, null);
            return this;
        }

        public IContainerRegistry Register(Type type, Func<IContainerProvider, object> factoryMethod)
        {
            Instance.RegisterDelegate(type, _ => factoryMethod(this), Reuse.Transient, null, null);
            return this;
        }

        public IContainerRegistry RegisterMany(Type type, params Type[] serviceTypes)
        {
            foreach (var serviceType in serviceTypes.Length == 0 ? type.GetInterfaces() : serviceTypes)
            {
                Instance.Register(serviceType, type, Reuse.Transient, null, null);
            }
            return this;
        }

        public IContainerRegistry RegisterScoped(Type from, Type to)
        {
            // This registers with Reuse.Scoped although this stub never opens a DryIoc scope,
            // where Prism registers scoped services with Reuse.ScopedOrSingleton.
            Instance.Register(from, to, Reuse.Scoped, null, null);
            return this;
        }

        public IContainerRegistry RegisterScoped(Type type, Func<object> factoryMethod)
        {
            Instance.RegisterDelegate(type, _ => factoryMethod(), Reuse.Scoped, null, null);
            return this;
        }

        public IContainerRegistry RegisterScoped(Type type, Func<IContainerProvider, object> factoryMethod)
        {
            Instance.RegisterDelegate(type, _ => factoryMethod(this), Reuse.Scoped, null, null);
            return this;
        }

        public bool IsRegistered(Type type) => Instance.IsRegistered(type, null);

        public bool IsRegistered(Type type, string name) => Instance.IsRegistered(type, name);
    }
}
