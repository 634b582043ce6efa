/*
 * Update contract shared by COM and .NET callers. IUpdateServiceEvents is an IDispatch interface
 * whose DispId 1 method has the same name as the ReadyToShutdown event, which is the form COM
 * event sinks use.
 */
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace FendeVio.Core.Services
{
    [Guid("A9ECED88-1CC0-4837-AF41-FC70F8F22BE4")]
    [ComVisible(true)]
    public interface IUpdateService
    {
        event UpdateService.ReadyToShutdownHandler ReadyToShutdown;

        /// <summary>
        /// ComVisible(false) keeps the Task-returning members out of the COM interface, so only
        /// .NET callers can await them.
        /// </summary>
        [ComVisible(false)]
        Task UpdateIfAvailable();

        void Shutdown();

        [ComVisible(false)]
        Task WaitForUpdatesOnShutdown();
    }

    [Guid("870FB121-FE8F-4786-A7F2-AEE1E0D7A0B7")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IUpdateServiceEvents
    {
        [DispId(1)]
        void ReadyToShutdown();
    }
}
