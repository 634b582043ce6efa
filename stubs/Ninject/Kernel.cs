// Stand-in for Ninject: only the members this tree calls (a small working kernel).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ninject.Activation;
using Ninject.Planning.Targets;
using Ninject.Syntax;

namespace Ninject
{
    /// <summary>Thrown when a service cannot be activated.</summary>
    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message) { }
        public ActivationException(string message, Exception inner) : base(message, inner) { }
    }

    public interface IKernel
    {
        IBindingToSyntax<T> Bind<T>();
        void Unbind<T>();
        T Get<T>();
        object Get(Type service);
    }

    /// <summary>
    /// A kernel that resolves through its bindings: To/ToSelf (constructor injection, the constructor
    /// with the most parameters it can satisfy), ToConstant, ToMethod, singleton scope and ancestor
    /// conditions. Named bindings are kept apart by name but, as in Ninject, a plain request matches
    /// them too. An unbound concrete class is bound to itself; IKernel resolves
    /// to the kernel.
    /// </summary>
    public class StandardKernel : IKernel
    {
        private const int MaxDepth = 64;
        private readonly Dictionary<Type, List<Binding>> bindings = new Dictionary<Type, List<Binding>>();
        private readonly object sync = new object();

        public StandardKernel()
        {
        }

        public IBindingToSyntax<T> Bind<T>()
        {
            var binding = new Binding(typeof(T));
            lock (sync)
            {
                if (!bindings.TryGetValue(typeof(T), out var list))
                {
                    list = new List<Binding>();
                    bindings[typeof(T)] = list;
                }
                list.Add(binding);
            }
            return new BindingBuilder<T>(binding);
        }

        public void Unbind<T>()
        {
            lock (sync)
            {
                bindings.Remove(typeof(T));
            }
        }

        public T Get<T>() => (T)Resolve(typeof(T), null, null);

        public object Get(Type service) => Resolve(service, null, null);

        private List<Binding> GetBindings(Type service)
        {
            lock (sync)
            {
                return bindings.TryGetValue(service, out var list) ? list.ToList() : new List<Binding>();
            }
        }

        private object Resolve(Type service, IContext parentContext, ITarget target)
        {
            var request = new Request(service, parentContext, target);
            // This stub finds a cycle only by depth: any chain of more than 64 nested requests
            // throws, even an acyclic one, and a real cycle is reported only after 64 levels;
            // Ninject instead looks for the same binding recurring in the chain.
            if (request.Depth > MaxDepth)
                throw new ActivationException($"Error activating {service.Name}: a cyclical dependency was detected.");
            var context = new Context(this, request);

            var candidates = GetBindings(service)
                .Where(b => b.Condition == null || b.Condition(context))
                .ToList();

            // Conditional bindings that match win over plain ones.
            if (candidates.Count > 1 && candidates.Any(b => b.Condition != null))
                candidates = candidates.Where(b => b.Condition != null).ToList();

            if (candidates.Count > 1)
                throw new ActivationException($"Error activating {service.Name}: more than one matching bindings are available.");

            if (candidates.Count == 1)
                return Activate(candidates[0], context);

            if (service == typeof(IKernel) || service == typeof(StandardKernel))
                return this;

            if (IsSelfBindable(service))
                return CreateInstance(service, context);

            throw new ActivationException($"Error activating {service.Name}: no matching bindings are available, and the type is not self-bindable.");
        }

        private object Activate(Binding binding, IContext context)
        {
            if (binding.Kind == BindingKind.Constant)
                return binding.Constant;

            if (binding.Singleton)
            {
                lock (binding)
                {
                    if (!binding.HasInstance)
                    {
                        binding.Instance = Create(binding, context);
                        binding.HasInstance = true;
                    }
                    return binding.Instance;
                }
            }
            return Create(binding, context);
        }

        private object Create(Binding binding, IContext context)
        {
            switch (binding.Kind)
            {
                case BindingKind.Method:
                    return binding.Method(context);
                case BindingKind.Type:
                    return CreateInstance(binding.Implementation, context);
                default:
                    throw new ActivationException($"Error activating {binding.Service.Name}: the binding has no target.");
            }
        }

        private static bool IsSelfBindable(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string);
        }

        private bool CanResolve(Type service, IContext parentContext)
        {
            var context = new Context(this, new Request(service, parentContext, null));
            if (GetBindings(service).Any(b => b.Condition == null || b.Condition(context)))
                return true;
            if (service == typeof(IKernel))
                return true;
            return IsSelfBindable(service)
                && service.GetConstructors().Length > 0;
        }

        /// <summary>
        /// Only constructor injection happens in this stub: properties and methods marked [Inject]
        /// are not filled and IInitializable.Initialize is not called, unlike Ninject, which does
        /// both after it creates an instance.
        /// </summary>
        private object CreateInstance(Type type, IContext context)
        {
            var constructors = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .ToList();
            if (constructors.Count == 0)
                throw new ActivationException($"Error activating {type.Name}: no public constructor.");

            // The [Inject] attribute is not read here, so a marked constructor does not win as it
            // does in Ninject. The constructor with the most parameters that all resolve or have
            // defaults is chosen; if none qualifies, the one with the fewest parameters is used.
            var constructor = constructors.FirstOrDefault(c => c.GetParameters()
                .All(p => p.HasDefaultValue || CanResolve(p.ParameterType, context)))
                ?? constructors.Last();

            var parameters = constructor.GetParameters();
            var args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var parameter = parameters[i];
                if (parameter.HasDefaultValue && !CanResolve(parameter.ParameterType, context))
                {
                    args[i] = parameter.DefaultValue;
                    continue;
                }
                args[i] = Resolve(parameter.ParameterType, context, new ParameterTarget(constructor, parameter));
            }

            try
            {
                return constructor.Invoke(args);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                throw new ActivationException($"Error activating {type.Name}: {ex.InnerException.Message}", ex.InnerException);
            }
        }
    }

    internal enum BindingKind { None, Type, Constant, Method }

    internal class Binding
    {
        public Binding(Type service)
        {
            Service = service;
        }

        public Type Service { get; }
        public BindingKind Kind { get; set; }
        public Type Implementation { get; set; }
        public object Constant { get; set; }
        public Func<IContext, object> Method { get; set; }
        public bool Singleton { get; set; }
        public string Name { get; set; }
        public Func<IContext, bool> Condition { get; set; }
        public bool HasInstance { get; set; }
        public object Instance { get; set; }
    }

    internal class BindingBuilder<T> : IBindingToSyntax<T>, IBindingWhenInNamedWithOrOnSyntax<T>
    {
        private readonly Binding binding;

        public BindingBuilder(Binding binding)
        {
            this.binding = binding;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> To<TImplementation>() where TImplementation : T
        {
            binding.Kind = BindingKind.Type;
            binding.Implementation = typeof(TImplementation);
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToSelf()
        {
            binding.Kind = BindingKind.Type;
            binding.Implementation = typeof(T);
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToConstant<TImplementation>(TImplementation value) where TImplementation : T
        {
            binding.Kind = BindingKind.Constant;
            binding.Constant = value;
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToMethod<TImplementation>(Func<IContext, TImplementation> method) where TImplementation : T
        {
            binding.Kind = BindingKind.Method;
            binding.Method = context => method(context);
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> InSingletonScope()
        {
            binding.Singleton = true;
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> Named(string name)
        {
            binding.Name = name;
            return this;
        }

        /// <summary>The binding applies when the request, or any request above it, matches.</summary>
        public IBindingWhenInNamedWithOrOnSyntax<T> WhenAnyAncestorMatches(Predicate<IContext> condition)
        {
            binding.Condition = context =>
            {
                for (var parent = context.Request.ParentContext; parent != null; parent = parent.Request.ParentContext)
                {
                    if (condition(parent))
                        return true;
                }
                return false;
            };
            return this;
        }
    }
}
