/*
 * Adapts a named log4net logger to the data layer's ILogger so that migration code can log through
 * it. Debug and Error pass straight through to log4net.
 */
using log4net;

namespace FendeVio.Services
{
    public class MigrationLogger : FendeVio.Data.Services.MSAccess.ILogger
    {
        private ILog logger;

        public MigrationLogger(string loggerName)
        {
            logger = LogManager.GetLogger(loggerName);
        }

        public void Debug(string message)
        {
            logger.Debug(message);
        }

        public void Error(string message)
        {
            logger.Error(message);
        }

        public void Info(string message)
        {
            // Info messages are logged at Debug level.
            logger.Debug(message);
        }
    }
}
