using log4net;
using log4net.Core;
using Microsoft.Extensions.Logging;
using System;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace FendeVio.App.Logging;

/// <summary>
/// Logger using log4net.
/// </summary>
public class Log4NetLogger : ILogger
{
    /// <summary>
    /// One log4net logger is used per category name.
    /// </summary>
    private readonly ILog _log4NetLogger;

    /// <summary>
    /// The Log4NetLogger is a custom logger object based on log4net.
    /// </summary>
    /// <param name="categoryName">
    /// The type that invokes the log.
    /// </param>
    public Log4NetLogger(string categoryName)
    {
        _log4NetLogger = LogManager.GetLogger(categoryName);
    }

    /// <summary>
    /// Begin a logical operation scope
    /// </summary>
    /// <param name="state">The identifier for the scope.</param>
    /// <returns>An IDisposable that ends the logical operation scope on dispose.</returns>
    public IDisposable BeginScope<TState>(TState state)
    {
        // Scopes are accepted but ignored, so scope state never reaches log4net.
        return new NoOpScope();
    }

    private class NoOpScope : IDisposable
    {
        public void Dispose() { }
    }

    /// <summary>
    /// Checks if a Logger Level is enabled
    /// </summary>
    /// <param name="logLevel">The checked Log Level</param>
    /// <returns>
    /// True if log level is enabled.
    /// </returns>
    public bool IsEnabled(LogLevel logLevel)
    {
        // None always counts as disabled. Without this check it would map to Level.Off and be
        // tested against the log4net configuration.
        if (logLevel == LogLevel.None)
        {
            return false;
        }

        Level log4NetLevel = MapLogLevel(logLevel);
        return _log4NetLogger.Logger.IsEnabledFor(log4NetLevel);
    }

    /// <summary>
    /// Direct method to log using given parameters.
    /// </summary>
    /// <param name="logLevel">Log Level to use. </param>
    /// <param name="eventId">Event id to use. </param>
    /// <param name="state">State to use. </param>
    /// <param name="exception">Exception to use. </param>
    /// <param name="formatter">Message Formatter to use</param>
    /// <typeparam name="TState">Generic Type information</typeparam>
    public void Log<TState>(
        LogLevel logLevel,
        EventId eventId,
        TState state,
        Exception? exception,
        Func<TState, Exception?, string> formatter)
    {
        // The level check runs before the formatter check, so a null formatter only throws at
        // levels that are enabled.
        if (!IsEnabled(logLevel))
        {
            return;
        }

        if (formatter == null)
        {
            throw new ArgumentNullException(nameof(formatter));
        }

        string message = formatter(state, exception);

        // Map the LogLevel to log4net Level
        Level log4NetLevel = MapLogLevel(logLevel);

        // Trace is written through Debug, so log4net records trace messages at Debug level even
        // though IsEnabled checked Level.Trace. Levels outside the switch are dropped.
        switch (logLevel)
        {
            case LogLevel.Trace:
            case LogLevel.Debug:
                _log4NetLogger.Debug(message, exception);
                break;
            case LogLevel.Information:
                _log4NetLogger.Info(message, exception);
                break;
            case LogLevel.Warning:
                _log4NetLogger.Warn(message, exception);
                break;
            case LogLevel.Error:
                _log4NetLogger.Error(message, exception);
                break;
            case LogLevel.Critical:
                _log4NetLogger.Fatal(message, exception);
                break;
        }
    }

    private static Level MapLogLevel(LogLevel logLevel)
    {
        switch (logLevel)
        {
            case LogLevel.Trace:
                return Level.Trace;
            case LogLevel.Debug:
                return Level.Debug;
            case LogLevel.Information:
                return Level.Info;
            case LogLevel.Warning:
                return Level.Warn;
            case LogLevel.Error:
                return Level.Error;
            case LogLevel.Critical:
                return Level.Fatal;
            case LogLevel.None:
                return Level.Off;
            default:
                // Unknown levels are treated as Info.
                return Level.Info;
        }
    }
}
