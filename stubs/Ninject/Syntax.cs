// Stand-in for Ninject: only the members this tree calls (a small working kernel).
using System;
using Ninject.Activation;

namespace Ninject.Syntax
{
    /// <summary>What a binding is bound to: Bind&lt;T&gt;().To...</summary>
    public interface IBindingToSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<T> To<TImplementation>() where TImplementation : T;
        IBindingWhenInNamedWithOrOnSyntax<T> ToSelf();
        IBindingWhenInNamedWithOrOnSyntax<T> ToConstant<TImplementation>(TImplementation value) where TImplementation : T;
        IBindingWhenInNamedWithOrOnSyntax<T> ToMethod<TImplementation>(Func<IContext, TImplementation> method) where TImplementation : T;
    }

    /// <summary>Scope, name and condition of a binding.</summary>
    public interface IBindingWhenInNamedWithOrOnSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<T> InSingletonScope();
        IBindingWhenInNamedWithOrOnSyntax<T> Named(string name);
        IBindingWhenInNamedWithOrOnSyntax<T> WhenAnyAncestorMatches(Predicate<IContext> condition);
    }
}
