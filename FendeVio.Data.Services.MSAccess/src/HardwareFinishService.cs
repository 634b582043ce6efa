/*
 * COM entry point for finish edits that keeps the ten-slot [Finish] row and the [Finishes] table
 * in step. Each write begins a transaction on the internal service's connection, runs the legacy
 * step and then the internal step, and commits only when both succeed. Both services take their
 * Connection from the same provider. Reads come only from [Finishes].
 */
using System;
using System.Runtime.InteropServices;
using ADODB;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("C309F731-89C7-4533-A9D9-8971C2AECD3C")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IHardwareFinishService))]
    public class HardwareFinishService : IHardwareFinishService
    {
        private readonly HardwareFinishLegacyService legacyService;
        private readonly HardwareFinishInternalService service;

        public HardwareFinishService(IHardwareConnectionProvider provider)
        {
            this.legacyService = new HardwareFinishLegacyService(provider);
            this.service = new HardwareFinishInternalService(provider);
        }

        public Finishes Find()
        {
            return service.Find();
        }

        public void Insert(Finish finish)
        {
            service.Connection.BeginTrans();

            try
            {
                // The order matters: the legacy Insert assigns finish.Index from the first free
                // slot, and service.Insert then stores that index in [Finishes].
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

        public void UpdateName(string oldName, string newName)
        {
            service.Connection.BeginTrans();

            try
            {
                // A legacy rename that finds no slot is silent, but the internal update throws
                // unless exactly one row matches, and that rolls back both.
                legacyService.UpdateName(oldName, newName);
                service.UpdateName(oldName, newName);
                service.Connection.CommitTrans();
            }
            catch
            {
                service.Connection.RollbackTrans();
                throw;
            }
        }

        public void Delete(string name)
        {
            service.Connection.BeginTrans();

            try
            {
                // The legacy step only frees the slot; the internal Delete throws when the name is
                // absent, which rolls back the slot change.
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
