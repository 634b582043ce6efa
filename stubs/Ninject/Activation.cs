// Stand-in for Ninject: only the members this tree calls (a small working kernel).
using System;
using System.Reflection;

namespace Ninject.Activation
{
    /// <summary>The context of one activation: the request and the kernel that serves it.</summary>
    public interface IContext
    {
        IKernel Kernel { get; }
        IRequest Request { get; }
    }

    /// <summary>A request for a service; for a constructor argument it names the target.</summary>
    public interface IRequest
    {
        Type Service { get; }
        Planning.Targets.ITarget Target { get; }
        IContext ParentContext { get; }
        IRequest ParentRequest { get; }
        int Depth { get; }
    }

    internal class Request : IRequest
    {
        public Request(Type service, IContext parentContext, Planning.Targets.ITarget target)
        {
            Service = service;
            ParentContext = parentContext;
            Target = target;
            Depth = parentContext == null ? 0 : parentContext.Request.Depth + 1;
        }

        public Type Service { get; }
        public Planning.Targets.ITarget Target { get; }
        public IContext ParentContext { get; }
        public IRequest ParentRequest => ParentContext?.Request;
        public int Depth { get; }
    }

    internal class Context : IContext
    {
        public Context(IKernel kernel, IRequest request)
        {
            Kernel = kernel;
            Request = request;
        }

        public IKernel Kernel { get; }
        public IRequest Request { get; }
    }
}

namespace Ninject.Planning.Targets
{
    /// <summary>Where an injected value goes: a constructor parameter.</summary>
    public interface ITarget
    {
        MemberInfo Member { get; }
        Type Type { get; }
        string Name { get; }
    }

    internal class ParameterTarget : ITarget
    {
        private readonly ParameterInfo parameter;

        public ParameterTarget(MemberInfo member, ParameterInfo parameter)
        {
            Member = member;
            this.parameter = parameter;
        }

        public MemberInfo Member { get; }
        public Type Type => parameter.ParameterType;
        public string Name => parameter.Name;
    }
}
