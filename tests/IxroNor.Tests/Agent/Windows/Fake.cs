using System.Reflection;

namespace IxroNor.Tests.Agent.Windows;

/// <summary>
/// A stand-in for a service interface whose implementation cannot be built here (it holds windows): members answer
/// from Returns (by name) or with their default (a completed task), and every call is recorded.
/// </summary>
public class Fake<T> : DispatchProxy where T : class
{
    public Dictionary<string, object?> Returns { get; } = new();

    public List<(string Name, object?[] Args)> Calls { get; } = new();

    public static (T Service, Fake<T> Fake) Create(params (string Name, object? Value)[] returns)
    {
        var service = Create<T, Fake<T>>();
        var fake = (Fake<T>)(object)service;
        foreach (var (name, value) in returns)
        {
            fake.Returns[name] = value;
        }

        return (service, fake);
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        var name = method!.Name.StartsWith("get_") ? method.Name[4..] : method.Name;
        Calls.Add((name, args ?? []));
        if (Returns.TryGetValue(name, out var value))
        {
            return value;
        }

        var type = method.ReturnType;
        if (type == typeof(Task))
        {
            return Task.CompletedTask;
        }

        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
        {
            var result = type.GenericTypeArguments[0].IsValueType ? Activator.CreateInstance(type.GenericTypeArguments[0]) : null;
            return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(type.GenericTypeArguments[0]).Invoke(null, [result]);
        }

        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}
