/*
 * COM-exposed facade that keeps two finish stores in step. Each write begins a transaction on the
 * internal service's connection, calls the legacy service first and the internal one second, and
 * commits only when both succeed; otherwise it rolls back and rethrows. Reads come only from the
 * internal service. COM callers create it with the parameterless constructor and must call
 * SetConnection before any other method.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ADODB;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("B4C67C2F-BEF0-46CB-8CA1-538F261F1DC6")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IFinishService))]
    public class FinishService : IFinishService
    {
        /// <summary>
        /// Both fields stay null until SetConnection or the provider constructor assigns them.
        /// </summary>
        private FinishLegacyService legacyService;
        private FinishInternalService service;

        // A ComVisible class has to have a default constructor.
        public FinishService()
        {
        }

        /// <summary>
        /// Wraps the caller's ADODB connection in one provider that is handed to both services.
        /// Calling it again replaces both services.
        /// </summary>
        public void SetConnection(Connection connection)
        {
            var conn = new VendorConnectionProvider(connection);
            legacyService = new FinishLegacyService(conn);
            service = new FinishInternalService(conn);
        }

        /// <summary>
        /// Constructor for code that injects a provider; it makes SetConnection unnecessary.
        /// </summary>
        public FinishService(IVendorConnectionProvider provider)
        {
            legacyService = new FinishLegacyService(provider);
            service = new FinishInternalService(provider);
        }

        public Finishes Find()
        {
            return service.Find();
        }

        /// <summary>
        /// "NoFinish" is refused because HardwareFinishLegacyService uses that string to mark a
        /// free slot. The legacy insert runs first on the same Finish object, so any value it
        /// assigns reaches service.Insert.
        /// </summary>
        public void Insert(Finish finish)
        {
            if (finish.Name == "NoFinish")
            {
                throw new Exception("'NoFinish' is a specially handled value and is not a valid finish name.");
            }

            service.Connection.BeginTrans();

            try
            {
                legacyService.Insert(finish);
                service.Insert(finish);
                service.Connection.CommitTrans();
            }
            catch
            {
                service.Connection.RollbackTrans();
                throw;
            }
        }

        /// <summary>
        /// The legacy service receives the finishes wrapped in a Finishes collection, while the
        /// internal service gets the original sequence. Both calls happen inside one transaction.
        /// </summary>
        public void ReplaceAll(IEnumerable<Finish> finishes)
        {
            try
            {
                service.Connection.BeginTrans();
                legacyService.ReplaceAll(new Finishes(finishes));
                service.ReplaceAll(finishes);
                service.Connection.CommitTrans();
            }
            catch
            {
                service.Connection.RollbackTrans();
                throw;
            }
        }

        public void UpdateByName(string oldName, Finish finish)
        {
            if (finish.Name == "NoFinish")
            {
                throw new Exception("'NoFinish' is a specially handled value and is not a valid finish name.");
            }

            service.Connection.BeginTrans();

            try
            {
                // The legacy store is renamed only when the name really changes, but the internal
                // record is always updated so that other Finish values are saved under an
                // unchanged name.
                if (oldName != finish.Name)
                {
                    legacyService.UpdateName(oldName, finish.Name);
                }
                service.UpdateByName(oldName, finish);
                service.Connection.CommitTrans();
            }
            catch
            {
                service.Connection.RollbackTrans();
                throw;
            }
        }

        /// <summary>
        /// Both stores drop the name in one transaction; a failure in either one rolls both back.
        /// </summary>
        public void Delete(string name)
        {
            service.Connection.BeginTrans();

            try
            {
                legacyService.Delete(name);
                service.Delete(name);
                service.Connection.CommitTrans();
            }
            catch
            {
                service.Connection.RollbackTrans();
                throw;
            }
        }
    }
}
