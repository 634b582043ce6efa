using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FendeVio.Core;
using FendeVio.Data.Services.MSAccess;

namespace Estimating.Tests.V15Root
{
    internal static class ContainerChecks
    {
        public static IEnumerable<KeyValuePair<string, Action>> All()
        {
            yield return new KeyValuePair<string, Action>(
                "The composition root's bindings resolve every service the IContainer factories hand out",
                EveryFactoryResolves);
        }

        /// <summary>
        /// What the VB6 host does at start: create the Container, initialise it, hand it the hardware,
        /// master and vendor connections (catalog databases made from the data services' schema), then
        /// ask its factories. The root's start ends by merging FendeVio.Controls' resources into the
        /// WPF application: that step is WPF and does not run here; every binding is made before it.
        /// </summary>
        private static void EveryFactoryResolves()
        {
            var folder = Path.Combine(Path.GetTempPath(), "v15root-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var appVersion = new Version(15, 11, 13, 0);
            var master = Path.Combine(folder, "Master.mdb");
            var vendor = Path.Combine(folder, "Vendor.mdb");
            var hardware = Path.Combine(folder, "Hardware.mdb");
            DatabaseSchema.CreateMasterDatabase(master, appVersion);
            DatabaseSchema.CreateVendorDatabase(vendor, appVersion);
            DatabaseSchema.CreateHardwareDatabase(hardware);

            // Mono's WindowsBase does not implement DispatcherSynchronizationContext, which the root
            // installs when the calling thread has no context: this thread gets a plain one.
            System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Threading.SynchronizationContext());
            var container = new Container();
            try
            {
                container.Initialize();
                throw new Exception("Initialize ran its WPF resource step, which cannot run here.");
            }
            catch (InvalidProgramException)
            {
                // The WPF step (Application.LoadComponent of Global.xaml): no WPF here.
            }

            container.SetHardwareConnection(Open(hardware));
            container.SetMasterConnection(Open(master));
            container.SetVendorConnection(Open(vendor));

            var failures = new List<string>();
            var factories = typeof(IContainer).GetMethods()
                .Where(m => m.ReturnType != typeof(void) && m.GetParameters().Length == 0)
                .ToList();
            foreach (var factory in factories)
            {
                try
                {
                    if (factory.Invoke(container, null) == null)
                        failures.Add(factory.Name + ": null");
                }
                catch (TargetInvocationException ex)
                {
                    failures.Add(factory.Name + ": " + ex.InnerException.GetType().Name + ": " + ex.InnerException.Message);
                }
            }
            container.Shutdown();

            Console.WriteLine(factories.Count + " factories asked");
            if (failures.Count > 0)
                throw new Exception(failures.Count + " factories failed:" + Environment.NewLine + string.Join(Environment.NewLine, failures));
        }

        private static ADODB.Connection Open(string path)
        {
            var connection = new ADODB.Connection();
            connection.Open("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + ";Persist Security Info=False");
            return connection;
        }
    }
}
