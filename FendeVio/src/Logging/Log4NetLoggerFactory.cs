/*
 * Creates Microsoft.Extensions.Logging loggers backed by log4net and caches one instance per
 * category name. Output is configured through log4net alone, so providers are ignored. After
 * Dispose, CreateLogger throws. Log4NetLogger<T> wraps a logger named after T and forwards every
 * call to it.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace FendeVio.App.Logging;

public class Log4NetLoggerFactory : ILoggerFactory
{
    private readonly Dictionary<string, Log4NetLogger> _loggers = new();
    private bool _disposed;

    public ILogger CreateLogger(string categoryName)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(Log4NetLoggerFactory));
        }

        // Asking again for the same category name returns the same cached instance.
        if (!_loggers.TryGetValue(categoryName, out Log4NetLogger log4NetLogger))
        {
            log4NetLogger = new Log4NetLogger(categoryName);
            _loggers[categoryName] = log4NetLogger;
        }

        return log4NetLogger;
    }

    public void AddProvider(ILoggerProvider provider)
    {
        // We're relying on log4net's configuration rather than Microsoft.Extensions.Logging providers.
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the cache is cleared; loggers already handed out keep their log4net loggers and go on
    /// working.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed && disposing)
        {
            _loggers.Clear();
            _disposed = true;
        }
    }
}

public class Log4NetLogger<T> : ILogger<T>
{
    private readonly Log4NetLogger _logger;

    public Log4NetLogger()
    {
        // Uses Type.Name without the namespace, so types with the same name in different
        // namespaces share one log4net logger.
        _logger = new Log4NetLogger(typeof(T).Name);
    }

    public IDisposable BeginScope<TState>(TState state)
    {
        return _logger.BeginScope(state);
    }

    public bool IsEnabled(LogLevel logLevel)
    {
        return _logger.IsEnabled(logLevel);
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, System.Exception? exception, System.Func<TState, System.Exception?, string> formatter)
    {
        _logger.Log(logLevel, eventId, state, exception, formatter);
    }
}
