// Stand-in for Clowd.Squirrel's Squirrel.SimpleSplat (the package is not served here): the logger contract and the
// service locator the program registers its logger with; the update manager writes its messages there.
namespace Squirrel.SimpleSplat;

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

    void Write(string message, LogLevel logLevel);
}

public interface IMutableDependencyResolver
{
    void Register(Func<object> factory, Type serviceType, string? contract = null);

    object? GetService(Type serviceType, string? contract = null);
}

public static class SquirrelLocator
{
    private static readonly Resolver Instance = new();

    public static IMutableDependencyResolver CurrentMutable => Instance;

    internal static void Log(string message, LogLevel level = LogLevel.Info)
    {
        if (Instance.GetService(typeof(ILogger)) is ILogger logger && level >= logger.Level)
        {
            logger.Write(message, level);
        }
    }

    private sealed class Resolver : IMutableDependencyResolver
    {
        private readonly Dictionary<(Type, string), Func<object>> _factories = new();
        private readonly object _sync = new();

        public void Register(Func<object> factory, Type serviceType, string? contract = null)
        {
            lock (_sync)
            {
                _factories[(serviceType, contract ?? string.Empty)] = factory;
            }
        }

        public object? GetService(Type serviceType, string? contract = null)
        {
            Func<object>? factory;
            lock (_sync)
            {
                _factories.TryGetValue((serviceType, contract ?? string.Empty), out factory);
            }

            return factory?.Invoke();
        }
    }
}
