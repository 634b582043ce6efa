// Stand-in for Squirrel's logging locator (SimpleSplat): only the members this tree calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Squirrel.SimpleSplat
{
    public enum LogLevel
    {
        Debug = 1,
        Info,
        Warn,
        Error,
        Fatal
    }

    public interface ILogger
    {
        LogLevel Level { get; set; }
        void Write([Localizable(false)] string message, LogLevel logLevel);
    }

    public interface IMutableDependencyResolver
    {
        void Register(Func<object> factory, Type serviceType, string contract = null);
    }

    /// <summary>Where Squirrel finds its services (its logger); registrations are kept.</summary>
    public static class SquirrelLocator
    {
        private static readonly Resolver resolver = new Resolver();

        public static IMutableDependencyResolver CurrentMutable => resolver;

        private class Resolver : IMutableDependencyResolver
        {
            private readonly Dictionary<Tuple<Type, string>, Func<object>> factories = new Dictionary<Tuple<Type, string>, Func<object>>();

            public void Register(Func<object> factory, Type serviceType, string contract = null)
            {
                lock (factories)
                {
                    // A later factory for the same type and contract replaces the earlier one,
                    // while Splat keeps every registration.
                    factories[Tuple.Create(serviceType, contract ?? string.Empty)] = factory;
                }
            }
        }
    }
}
