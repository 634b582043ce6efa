using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Estimating.Tests.Screens;

/// <summary>
/// A fake of any interface: the calls named in <see cref="Answers"/> answer through their function,
/// every other call is recorded and answers the default of its return type (a done task for a Task).
/// </summary>
public class Fake : DispatchProxy
{
    public Dictionary<string, Func<object?[]?, object?>> Answers { get; } = new();
    public List<(string Name, object?[]? Args)> Calls { get; } = new();

    public static T Of<T>(out Fake fake) where T : class
    {
        var proxy = DispatchProxy.Create<T, Fake>();
        fake = (Fake)(object)proxy;
        return proxy;
    }

    public static T Of<T>() where T : class => Of<T>(out _);

    public Fake On(string name, Func<object?[]?, object?> answer)
    {
        Answers[name] = answer;
        return this;
    }

    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
    {
        var method = targetMethod!;
        Calls.Add((method.Name, args));
        if (Answers.TryGetValue(method.Name, out var answer)) return answer(args);
        var type = method.ReturnType;
        if (type == typeof(void)) return null;
        if (type == typeof(Task)) return Task.CompletedTask;
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
        {
            var result = type.GetGenericArguments()[0];
            return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(result)
                .Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
        }
        return type.IsValueType ? Activator.CreateInstance(type) : null;
    }
}
