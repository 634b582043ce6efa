/*
 * Three-level logging contract taking plain message strings: debug, info and error.
 */
namespace FendeVio.Data.Services.MSAccess
{
    public interface ILogger
    {
        void Debug(string message);
        void Info(string message);
        void Error(string message);
    }
}
