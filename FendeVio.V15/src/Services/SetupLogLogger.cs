/*
 * Adapts Squirrel's ILogger to a log4net ILog so installer and updater messages reach the
 * application log. Every message is written at Debug level whatever its LogLevel, and Dispose does
 * nothing.
 */
using System;
using System.ComponentModel;
using FendeVio.Utilities;
using log4net;
using Squirrel.SimpleSplat;

namespace FendeVio.Services
{
    class SetupLogLogger : ILogger, IDisposable
    {
        readonly ILog logger;

        LogLevel ILogger.Level { get; set; }

        public SetupLogLogger(ILog logger)
        {
            this.logger = logger;
        }

        public void Dispose()
        {
        }

        public void Write([Localizable(false)] string message, LogLevel logLevel)
        {
            logger.Debug(message);
        }
    }
}
