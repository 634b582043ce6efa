using System;
using System.Linq;
using System.Reflection;
using Estimating.Tests.V15Data;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services;
using AutoMapper;
using FendeVio.Controls;
using FendeVio.Services.Mappers;
using Ninject;

namespace Estimating.Tests.V15Screens
{
    /// <summary>
    /// A kernel bound the way 027's Container binds the v15 services (each service interface of the data
    /// services and the v15 logic to its one implementation, the connection providers to the open
    /// catalog, master and hardware databases, one AppService), over databases made from the shipped schema.
    /// </summary>
    internal sealed class V15Kernel : IDisposable
    {
        public readonly V15Databases Databases = new V15Databases();
        public readonly StandardKernel Kernel = new StandardKernel();
        public readonly ADODB.Connection Vendor, Master;
        public readonly AppService App;

        public V15Kernel()
        {
            var vendorPath = Databases.NewVendor();
            Vendor = V15Databases.Open(vendorPath);
            Master = V15Databases.Open(Databases.NewMaster());

            var types = new[] { typeof(JobService).Assembly, typeof(AppService).Assembly, typeof(FendeVio.UIFramework.Dialogs.IFormNavigationService).Assembly }
                .SelectMany(Loadable).ToList();
            foreach (var service in types.Where(t => t.IsInterface && !t.IsGenericType))
            {
                var implementations = types.Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericType && Implements(t, service)).ToList();
                if (implementations.Count == 1)
                    Bind(service, implementations[0]);
            }

            Kernel.Unbind<IVendorConnectionProvider>();
            Kernel.Bind<IVendorConnectionProvider>().ToConstant(new VendorConnectionProvider(Vendor));
            Kernel.Unbind<IMasterConnectionProvider>();
            Kernel.Bind<IMasterConnectionProvider>().ToConstant(new MasterConnectionProvider(Master));
            Kernel.Unbind<IHardwareConnectionProvider>();
            Kernel.Bind<IHardwareConnectionProvider>().ToConstant(new HardwareConnectionProvider(Master));

            // The entity mappers (Container.InitializeMapperBindings) are built from profiles written for
            // AutoMapper 10; this test process holds the v16 projects' AutoMapper 14, so the dialogs get
            // JobMapper and ElevationMapper without maps (no tested path maps entities through them).
            Kernel.Unbind<IJobMapper>();
            Kernel.Bind<IJobMapper>().ToMethod(ctx => new JobMapper(null, null));
            Kernel.Unbind<IElevationMapper>();
            Kernel.Bind<IElevationMapper>().ToMethod(ctx => new ElevationMapper(null, null));
            Kernel.Bind<IMapper>().ToMethod(ctx => new MapperConfiguration(cfg => cfg.AddProfile<ControlsMappingProfile>()).CreateMapper());

            Kernel.Bind<IConnectionManager>().ToConstant(new ConnectionManager(Kernel));

            App = new AppService
            {
                AppVersion = V15Databases.AppVersion,
                User = new User { Id = 1 },
                CurrentCatalog = new Catalog { Name = "Vendor", FullPath = vendorPath },
                MasterConnection = Master,
                CatalogConnection = Vendor,
            };
            Kernel.Unbind<IAppService>();
            Kernel.Bind<IAppService>().ToConstant(App);
        }

        // The public types that load here (those built on WPF or WinForms types do not).
        static Type[] Loadable(Assembly assembly)
        {
            try { return assembly.GetTypes().Where(t => t.IsPublic).ToArray(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null && t.IsPublic).ToArray(); }
        }

        static bool Implements(Type type, Type service)
        {
            try { return service.IsAssignableFrom(type); }
            catch (Exception) { return false; }
        }

        void Bind(Type service, Type implementation)
        {
            var syntax = typeof(StandardKernel).GetMethod(nameof(StandardKernel.Bind)).MakeGenericMethod(service).Invoke(Kernel, null);
            syntax.GetType().GetMethods().Single(m => m.Name == "To" && m.IsGenericMethodDefinition)
                .MakeGenericMethod(implementation).Invoke(syntax, null);
        }

        /// <summary>What 027's Container does as IConnectionManager: the open catalog is the vendor connection.</summary>
        sealed class ConnectionManager : IConnectionManager
        {
            readonly StandardKernel kernel;

            public ConnectionManager(StandardKernel kernel) { this.kernel = kernel; }

            public void SetVendorConnection(string dbFilePath) => SetVendorConnection(V15Databases.Open(dbFilePath));

            public void SetVendorConnection(ADODB.Connection connection)
            {
                kernel.Unbind<IVendorConnectionProvider>();
                kernel.Bind<IVendorConnectionProvider>().ToConstant(new VendorConnectionProvider(connection));
            }

            public ADODB.Connection GetVendorConnection() => kernel.Get<IVendorConnectionProvider>().Connection;
        }

        public void Dispose()
        {
            Vendor.Close();
            Master.Close();
            Databases.Dispose();
        }
    }
}
