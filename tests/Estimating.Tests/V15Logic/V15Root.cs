/*
 * Builds the v15 object graph for tests: two fresh catalog databases from V15Databases, a Ninject
 * kernel with each service bound to its class, and connection providers and AutoMapper-based
 * mappers wired to those databases. Tests resolve services through Get and seed data through
 * AddMasterSystem and AddJob. AddJob calls AddMasterSystem when no master system exists yet, so
 * either order works. LoadJob reads a job back the way the program does and computes its cuts. The
 * vendor connection can be swapped at run time, but Vendor and the IAppService catalog connection
 * stay the ones opened in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AutoMapper;
using Estimating.Tests.V15Data;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Services;
using FendeVio.Services.Exports;
using FendeVio.Services.Exports.CutLists;
using FendeVio.Services.Mappers;
using FendeVio.Services.Processing;
using Ninject;

namespace Estimating.Tests.V15Logic
{
    /// <summary>
    /// The v15 services joined as FendeVio.Core's Container joins them (the same interface-to-class bindings and
    /// mappers, in a Ninject kernel), over a master and a vendor catalog made from the shipped schema.
    /// Like the Container, it is the IConnectionManager. A job with one elevation is put in the catalog
    /// by <see cref="AddJob"/>: 102 x 84, two panels and a horizontal at 40 across both, on a 2" x 4.5"
    /// storefront system whose parts are cut from 288" stock.
    /// </summary>
    public sealed class V15Root : IConnectionManager, IDisposable
    {
        /// <summary>
        /// Taken from V15Databases and also handed to AppService, so exports, imports and the app
        /// service all see one version.
        /// </summary>
        public static readonly Version AppVersion = V15Databases.AppVersion;

        /// <summary>
        /// Makes the database files; Folder and VendorPath point into it, and Dispose disposes it
        /// after the connections are closed.
        /// </summary>
        readonly V15Databases dbs = new V15Databases();

        /// <summary>
        /// The constructor's bindings and Get both go through this kernel, and tests may add
        /// bindings of their own to it.
        /// </summary>
        public IKernel Kernel { get; } = new StandardKernel();
        public string Folder => dbs.Folder;
        /// <summary>
        /// Path of the vendor catalog made in the constructor; job loading takes it as an argument.
        /// </summary>
        public string VendorPath { get; }
        public ADODB.Connection Vendor { get; private set; }
        public ADODB.Connection Master { get; }

        /// <summary>Vendor part ids by component id: head, sill, horizontal, vertical, jambs, and two misc parts.</summary>
        public Dictionary<int, int> PartIds { get; } = new Dictionary<int, int>();
        /// <summary>
        /// Null until AddMasterSystem runs; AddJob checks it to decide whether to seed one.
        /// </summary>
        public FramingSystem MasterSystem { get; private set; }

        /// <summary>
        /// A null fileService binds the real FileService. Passing an instance binds that instance,
        /// so its dialogs answer instead.
        /// </summary>
        public V15Root(IFileService fileService = null)
        {
            // Both databases are opened before any binding, because the providers and AppService
            // are built around these open connections.
            VendorPath = dbs.NewVendor("Sample Metal Vendor");
            Vendor = V15Databases.Open(VendorPath);
            Master = V15Databases.Open(dbs.NewMaster());

            var kernel = Kernel;
            if (fileService == null) kernel.Bind<IFileService>().To<FileService>();
            else kernel.Bind<IFileService>().ToConstant(fileService);
            // The master provider is fixed for the life of the root; only the vendor provider can
            // be replaced.
            kernel.Bind<IMasterConnectionProvider>().ToConstant(new MasterConnectionProvider(Master));
            // Going through SetVendorConnection makes the first binding and every later swap
            // follow the same path.
            SetVendorConnection(Vendor);
            // Services that ask for IConnectionManager get this root, and with it
            // SetVendorConnection and GetVendorConnection.
            kernel.Bind<IConnectionManager>().ToConstant(this);

            kernel.Bind<ICutListGenerator>().To<CutListGenerator>();
            kernel.Bind<IFramingSystemExportService>().To<FramingSystemExportService>();
            kernel.Bind<IVendorSettingsService>().To<VendorSettingsService>();
            kernel.Bind<IFramingSystemService>().To<FramingSystemService>();
            kernel.Bind<IFramingComponentPartService>().To<FramingComponentPartService>();
            kernel.Bind<IDoorFrameComponentPartService>().To<DoorFrameComponentPartService>();
            kernel.Bind<IDoorComponentPartService>().To<DoorComponentPartService>();
            kernel.Bind<IPartService>().To<PartService>();
            kernel.Bind<IJobPartService>().To<JobPartService>();
            kernel.Bind<IFinishService>().To<FinishService>();
            kernel.Bind<IElevationService>().To<ElevationService>();
            kernel.Bind<IJobService>().To<JobService>();
            kernel.Bind<ICutListItemService>().To<CutListItemService>();
            kernel.Bind<IMiscJobPartService>().To<MiscJobPartService>();
            kernel.Bind<IJobLaborService>().To<JobLaborService>();
            kernel.Bind<IFrameLaborService>().To<FrameLaborService>();
            kernel.Bind<IJobExportService>().To<JobExportService>();
            kernel.Bind<IJobImportService>().To<JobImportService>();
            kernel.Bind<IDoorService>().To<DoorService>();
            kernel.Bind<IDoorFrameService>().To<DoorFrameService>();
            kernel.Bind<IMasterInfoService>().To<MasterInfoService>();
            kernel.Bind<IElevationCommandService>().To<ElevationCommandService>();
            kernel.Bind<ISelectedPanelService>().To<SelectedPanelService>();
            kernel.Bind<ILiteService>().To<LiteService>();
            kernel.Bind<ILaborFrameTypeService>().To<LaborFrameTypeService>();
            kernel.Bind<ILaborFrameTypeGlazingTimeService>().To<LaborFrameTypeGlazingTimeService>();
            kernel.Bind<IElevationFramingSystemService>().To<ElevationFramingSystemService>();
            kernel.Bind<IOptimizationService>().To<OptimizationService>();
            kernel.Bind<IMiscPartListGenerator>().To<MiscPartListGenerator>();
            kernel.Bind<IFinalPartsService>().To<FinalPartsService>();
            kernel.Bind<IVendorTransactionService>().To<AdodbVendorTransactionService>();
            kernel.Bind<IElevationLoaderService>().To<ElevationLoaderService>();
            kernel.Bind<IJobLoaderService>().To<JobLoaderService>();
            kernel.Bind<IJobCopyService>().To<JobCopyService>();
            kernel.Bind<ICoverPageService>().To<CoverPageService>();
            kernel.Bind<ICompanyService>().To<CompanyService>();
            kernel.Bind<IUserDefaultsService>().To<UserDefaultsService>();
            kernel.Bind<IStockListItemService>().To<StockListItemService>();
            // One AppService instance for the whole root, holding the constructor's two
            // connections and AppVersion.
            kernel.Bind<IAppService>().ToConstant(new AppService { AppVersion = AppVersion, CatalogConnection = Vendor, MasterConnection = Master });
            kernel.Bind<INortetroService>().To<Nortetro>();
            kernel.Bind<MachineToolCampExporter>().ToSelf();

            // Two AutoMapper configurations, FullMappingsProfile and
            // NoNavigationPropertiesProfile, are built once here, and both go to every mapper.
            var fullMapper = new MapperConfiguration(cfg => { cfg.AddProfile<FullMappingsProfile>(); }).CreateMapper();
            var simpleMapper = new MapperConfiguration(cfg => { cfg.AddProfile<NoNavigationPropertiesProfile>(); }).CreateMapper();
            // Each resolution builds a new mapper around the same two IMapper instances.
            kernel.Bind<IJobMapper>().ToMethod(ctx => new JobMapper(fullMapper, simpleMapper));
            kernel.Bind<IElevationMapper>().ToMethod(ctx => new ElevationMapper(fullMapper, simpleMapper));
        }

        /// <summary>
        /// Resolves through the kernel; a StandardKernel also builds concrete classes such as
        /// JobLoader without an explicit binding.
        /// </summary>
        public T Get<T>() => Kernel.Get<T>();

        /// <summary>
        /// Opens a new connection on the given file and makes it the vendor connection; the Vendor
        /// property still refers to the constructor's connection.
        /// </summary>
        public void SetVendorConnection(string dbFilePath) => SetVendorConnection(V15Databases.Open(dbFilePath));

        public void SetVendorConnection(ADODB.Connection connection)
        {
            // Unbinding first leaves exactly one binding, because two bindings for the interface
            // would make Ninject's Get fail as ambiguous. On the first call there is nothing to
            // remove.
            Kernel.Unbind<IVendorConnectionProvider>();
            Kernel.Bind<IVendorConnectionProvider>().ToConstant(new VendorConnectionProvider(connection));
        }

        /// <summary>
        /// Reads through the provider, so it returns whichever connection was set last.
        /// </summary>
        public ADODB.Connection GetVendorConnection() => Get<IVendorConnectionProvider>().Connection;

        /// <summary>The storefront system in the catalog (a master system) with its parts.</summary>
        public FramingSystem AddMasterSystem()
        {
            // Replaces all finishes with Clear at index 0, the finish every part below is priced
            // in.
            Get<IFinishService>().ReplaceAll(new[] { new Finish { Name = "Clear", Index = 0, PartSuffix = "C" } });
            var partService = Get<IPartService>();
            // Component ids under 10 become extrusions and the rest become misc parts. For
            // example, component 3 gives SF-3, metal, 288 stock, 72 each, while component 27 gives
            // MX-27, misc, no stock length, packs of 50 at 5.
            foreach (var component in new[] { 1, 2, 3, 4, 5, 6, 27, 24 })
            {
                var extrusion = component < 10;
                var part = new Part
                {
                    PartNumber = extrusion ? "SF-" + component : "MX-" + component,
                    Description = ComponentTypes.ComponentTypesById[component].Name,
                    PartType = extrusion ? "Metal" : "Misc",
                    StockLength = extrusion ? 288 : 0,
                    Weight = extrusion ? 7.2f : 0.1f,
                    Multiplier = 1,
                    PackageQuantity = extrusion ? 1 : 50,
                    Finishes = new List<PartFinish> { new PartFinish { FinishName = "Clear", Index = 0, UnitPrice = extrusion ? 72m : 5m } },
                };
                // Insert fills PartID, which is then recorded under the component id; a second
                // call overwrites these entries with the new ids.
                partService.Insert(part);
                PartIds[component] = part.PartID;
            }

            // The HeadProfile of 2 and Depth of 4.5 are the values the framing-system import test
            // expects back.
            MasterSystem = new FramingSystem
            {
                Description = "Storefront 2 x 4-1/2", FrameType = "Storefront", Profile = 2, HeadProfile = 2, SillProfile = 2,
                LeftWallJambProfile = 2, RightWallJambProfile = 2, VerticalProfile = 2, HorizontalProfile = 2, Depth = 4.5,
                GlassThickness = 1, VerticalAddToDaylight = 0.5, HorizontalAddToDaylight = 0.5, LastModified = DateTime.Today,
            };
            // Adds one component part per component, each with quantity 1, in PartIds order.
            foreach (var component in PartIds)
            {
                MasterSystem.Components.Add(component.Key, new ComponentPartList
                {
                    new ComponentPart { PartId = component.Value, ComponentId = component.Key, Quantity = 1, LastModified = DateTime.Today }
                });
            }
            // The system is inserted before its component parts, because each part needs the Id
            // this insert assigns.
            Get<IFramingSystemService>().Insert(MasterSystem);
            foreach (var componentPart in MasterSystem.Components.Values.SelectMany(c => c))
            {
                // The component parts were built before the system had an Id, so SystemId is
                // filled in here.
                componentPart.SystemId = MasterSystem.Id;
                Get<IFramingComponentPartService>().Insert(componentPart);
            }
            return MasterSystem;
        }

        /// <summary>A job with one elevation on the master system, as the program saves it; returns the job id.</summary>
        public int AddJob(string name = "Main St. Storefront", int quantity = 1)
        {
            // Seeds the master system on first use; later jobs share it.
            if (MasterSystem == null) AddMasterSystem();
            var job = new JobModel { Name = name, Status = "Bid", Estimator = "Pat", DefaultFinish = "Clear", BidDate = DateTime.Today, LastModified = DateTime.Today };
            // Insert assigns job.Id, which the elevation and the command below both need.
            Get<IJobService>().Insert(job);

            var elevation = new ElevationModel
            {
                JobId = job.Id, Name = "Front", Code = "A", Quantity = quantity, NumberOfPanels = 2, OriginalWidth = 102, OriginalHeight = 84,
                SortIndex = 1, FinishColor = "Clear", FinishColumn = 0, Type = ElevationType.Standard, LastModified = DateTime.Today,
            };
            // Inserts the elevation with a frame taken from the master system and an empty
            // PartDictionary. The command below then uses the elevation.Id that this call sets.
            Get<IElevationFramingSystemService>().InsertElevationWithMasterFrame(elevation, MasterSystem, new PartDictionary());
            // The horizht command is stored against both the elevation and the job.
            Get<IElevationCommandService>().Insert(new ElevationCommand { ElevationId = elevation.Id, CommandName = "horizht", Panel = -1, EndY = 40, Width = "1" }, job.Id);
            return job.Id;
        }

        /// <summary>The job as the program loads it (JobLoader), with Nortetro run on every elevation.</summary>
        public Job LoadJob(int jobId)
        {
            // JobLoader is the concrete loader, resolved without an explicit binding.
            var job = Get<JobLoader>().Load(jobId, new UserDefaults(), VendorPath, true);
            foreach (var elevation in job.Elevations)
            {
                // Vendor settings are read again for each elevation. CreateAll works the elevation
                // through with the job's parts, and JobTransferTests compares the AssemblyCuts
                // that result.
                Get<INortetroService>().CreateAll(elevation, job.Parts, Get<IVendorSettingsService>().Find());
            }
            return job;
        }

        public void Dispose()
        {
            // The two connections opened in the constructor are closed before dbs, which made
            // their files, is disposed.
            Vendor.Close();
            Master.Close();
            dbs.Dispose();
        }
    }
}
