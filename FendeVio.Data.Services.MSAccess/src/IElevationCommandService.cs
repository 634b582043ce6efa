/*
 * Exposes to COM storage of ElevationCommand records over a settable ADO connection, read singly
 * by id or as an ElevationCommandList per elevation.
 */
using ADODB;
using FendeVio.Entities;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("3eae20f1-7398-4366-8216-8c69eb580ff9")]
    public interface IElevationCommandService
    {
        Connection Connection { get; set; }

        /// <summary>
        /// UnitAccuracy is a settable property of the service itself, so it applies per service
        /// instance rather than per call.
        /// </summary>
        int UnitAccuracy { get; set; }

        ElevationCommand FindOne(int id);

        ElevationCommandList FindByElevationId(int elevationId);

        void Update(ElevationCommand elevationCommand);

        /// <summary>
        /// Insert takes the job id as a separate argument beside the command.
        /// </summary>
        void Insert(ElevationCommand command, int jobId);

        void Delete(ElevationCommand command);
    }
}
