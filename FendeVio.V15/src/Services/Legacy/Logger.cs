/*
 * COM-visible wrapper that forwards Debug, Error, Info and Warn calls to a log4net ILog. Only
 * Debug and Error have overloads that take an exception.
 */
using System;
using System.Runtime.InteropServices;
using log4net;
using log4net.Config;

namespace FendeVio.Services.Legacy
{
    [ComVisible(true)]
    [Guid("6714769b-9065-4463-ad6c-b2415da57e98")]
    public class Logger
    {
        ILog log;
        public Logger()
        {
        }

        /// <summary>
        /// All logging methods forward to the ILog passed here. LogManager.GetLogger creates its
        /// Logger objects through this constructor.
        /// </summary>
        public Logger(ILog log)
        {
            this.log = log;
        }

        [ComVisible(true)]
        public void Debug(object message)
        {
            log.Debug(message);
        }

        [ComVisible(true)]
        public void Debug(object message, Exception exception)
        {
            log.Debug(message, exception);
        }

        [ComVisible(true)]
        public void Error(object message)
        {
            log.Error(message);
        }

        [ComVisible(true)]
        public void Error(object message, Exception exception)
        {
            log.Error(message, exception);
        }

        [ComVisible(true)]
        public void Info(object message)
        {
            log.Info(message);
        }

        [ComVisible(true)]
        public void Warn(object message)
        {
            log.Warn(message);
        }

    }

}
