/*
 * Checks that the composition root can be set up without WPF and then hands out working services.
 * Root builds one Container lazily on fresh Jet databases in a temporary folder, and every check
 * shares it. All yields the checks in a fixed order: the licence check only when a server URL is
 * given, and the factory check last, since it shuts the root down. The dialog checks use
 * DialogsWithoutWindows to capture the view model a navigation call opens and the errors it shows.
 * LoadedJob writes a small job through the root's services, then loads, cuts and optimises it for
 * the export and final-parts checks. Every expectation fails through Require.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Windows.Forms;
using FendeVio.Controls.Jobs;
using FendeVio.Controls.Parts;
using FendeVio.Controls.Vendors;
using FendeVio.Core;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Services.Drawing;
using FendeVio.UI.Controls;
using FendeVio.UIFramework.Dialogs;
using Ninject;
using ValvoTec.FendeVio.Licensing;

namespace Estimating.Tests.V15Root
{
    internal static class ContainerChecks
    {
        /// <summary>
        /// The same version creates the master and vendor databases and is set on the app service.
        /// </summary>
        private static readonly Version AppVersion = new Version(15, 11, 13, 0);
        /// <summary>
        /// Set once by Root and reused by every later check, together with folder and vendor, which
        /// point into the root's temporary folder.
        /// </summary>
        private static Container container;
        private static string folder;
        private static string vendor;

        /// <summary>The checks share one root (its kernel is static): the factory check, which shuts it down, runs last.</summary>
        public static IEnumerable<KeyValuePair<string, Action>> All(string licenceServerUrl)
        {
            yield return Check("The updater the host opens reads the catalog's path, and closing it is no update", UpdaterReadsTheCatalogPath);
            yield return Check("The add-part form the host opens holds the part number", AddPartFormHoldsThePartNumber);
            yield return Check("A loaded job's drawing and final parts exports write in the job's folder beside the catalog", LoadedJobsExportsWriteInItsFolder);
            yield return Check("A new job has its settings from the user's defaults", NewJobHasSettings);
            yield return Check("The final parts service runs on the connection the host set", FinalPartsServiceRunsAfterSetVendorConnection);
            yield return Check("Two systems' details of one file name in different folders keep their own drawings", DetailsOfOneFileNameKeepTheirDrawings);
            yield return Check("A title block is drawn for a job without custom attributes", TitleBlockDrawnWithoutCustomAttributes);
            // Without a licence server URL the licence check is left out rather than failed.
            if (licenceServerUrl != null)
                yield return Check("A refused licence request shows its status", () => RefusedLicenceRequestShowsItsStatus(licenceServerUrl));
            yield return Check("The composition root's bindings resolve every service the IContainer factories hand out", EveryFactoryResolves);
        }

        private static KeyValuePair<string, Action> Check(string name, Action check) => new KeyValuePair<string, Action>(name, check);

        /// <summary>
        /// What the VB6 host does at start: create the Container, initialise it, hand it the hardware,
        /// master and vendor connections (catalog databases made from the data services' schema).
        /// The root's start ends by merging FendeVio.Controls' resources into the WPF application:
        /// that step is WPF and does not run here; every binding is made before it.
        /// </summary>
        private static Container Root()
        {
            // Later calls return the same root, so the databases and connections are made only
            // once per run.
            if (container != null)
                return container;
            // A GUID-named folder gives each run its own databases and job folders.
            folder = Path.Combine(Path.GetTempPath(), "v15root-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var master = Path.Combine(folder, "Master.mdb");
            vendor = Path.Combine(folder, "Vendor.mdb");
            var hardware = Path.Combine(folder, "Hardware.mdb");
            // The database files are created before the container so the connections below open
            // existing files.
            DatabaseSchema.CreateMasterDatabase(master, AppVersion);
            DatabaseSchema.CreateVendorDatabase(vendor, AppVersion);
            DatabaseSchema.CreateHardwareDatabase(hardware);

            // Mono's WindowsBase does not implement DispatcherSynchronizationContext, which the root
            // installs when the calling thread has no context: this thread gets a plain one.
            System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Threading.SynchronizationContext());
            container = new Container();
            try
            {
                // Initialize is expected to stop at its WPF resource step with
                // InvalidProgramException. If it returns normally, the throw below fails the root,
                // and any other exception escapes as well.
                container.Initialize();
                throw new Exception("Initialize ran its WPF resource step, which cannot run here.");
            }
            catch (InvalidProgramException)
            {
                // The WPF step (Application.LoadComponent of Global.xaml): no WPF here.
            }

            // Connections are handed over only after Initialize, in hardware, master, vendor
            // order.
            container.SetHardwareConnection(Open(hardware));
            container.SetMasterConnection(Open(master));
            container.SetVendorConnection(Open(vendor));
            // A "Clear" finish with an empty suffix, the finish that LoadedJob's job and part use.
            container.GetFinishService().Insert(new Finish { Name = "Clear", PartSuffix = "" });
            // The user the host signs in, on its version.
            var app = container.GetAppService();
            // User Id 7 is the user NewJobHasSettings stores defaults for.
            app.AppVersion = AppVersion;
            app.User = new User { Id = 7, FirstName = "Pat", LastName = "Estimator" };
            return container;
        }

        private static void UpdaterReadsTheCatalogPath()
        {
            Root();
            using (var dialogs = new DialogsWithoutWindows("UpdaterView", typeof(UpdaterViewModel)))
            {
                // The return value says whether an update happened, so closing without one must
                // give false.
                var updated = Root().GetNavigationWrapper().OpenUpdaterView(new Catalog { Name = "Vendor", FullPath = vendor });

                // dialogs.Opened is the view model the navigation call created for UpdaterView.
                Require(((UpdaterViewModel)dialogs.Opened).VendorFilePath == vendor, "the updater's path is not the catalog's");
                Require(dialogs.Errors.Count == 0, "the updater showed " + string.Join(", ", dialogs.Errors));
                Require(!updated, "closing the updater counted as an update");
            }
        }

        /// <summary>
        /// The form's last opening step tells WPF's CommandManager that the save command may have
        /// changed: WPF has no code here, so that one error is shown (and only that one).
        /// </summary>
        private static void AddPartFormHoldsThePartNumber()
        {
            Root();
            using (var dialogs = new DialogsWithoutWindows("PartDetailsView", typeof(PartDetailsViewModel)))
            {
                Root().GetNavigationWrapper().OpenAddPartView("SF-900");

                var form = (PartDetailsViewModel)dialogs.Opened;
                Require(form.IsInAddMode && form.Part.PartNumber == "SF-900", "the add-part form holds " + form.Part?.PartNumber);
                // All is true on an empty list, so a form that showed no error at all also passes.
                Require(dialogs.Errors.All(e => e.Contains("CommandManager:InvalidateRequerySuggested")), "the form showed " + string.Join(", ", dialogs.Errors));
            }
        }

        /// <summary>
        /// The elevation drawing export (the folder dialog's stand-in cancels), then the control's standard
        /// CSV export, clicked. Mono has no shell to open the folder in, so the control says so: its
        /// messages are closed as they open.
        /// </summary>
        private static void LoadedJobsExportsWriteInItsFolder()
        {
            // LoadedJob builds the root if no earlier check did, and that sets folder and vendor.
            var job = LoadedJob(out var stocks);
            // The export folder is Jobs/<job name> inside the folder that holds the catalog.
            var jobFolder = Path.Combine(folder, "Jobs", job.Name);
            new ElevationDrawingExportService().ExportAllElevationDrawings(job, new DrawingSettings());
            Require(Directory.Exists(jobFolder), "the drawing export made no " + jobFolder);
            var control = new FinalPartsListControl();
            control.SelectedItemChanged += () => { };
            using (var form = new Form())
            {
                form.Controls.Add(control);
                form.Show();
                // Every 200 ms, closes every open form except the host form, so message boxes
                // raised during the export don't block the click.
                var closeMessages = new Timer { Interval = 200 };
                closeMessages.Tick += delegate
                {
                    foreach (var open in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                        open.Close();
                };
                closeMessages.Start();
                var miscParts = Root().GetMiscPartListGenerator();
                miscParts.Job = job;
                // Every service comes from the same root, with the catalog path passed last.
                control.Initialize(miscParts, Root().GetFinalPartsService(), job, stocks, Root().GetFinishService(), Root().GetFileService(),
                    Root().GetVendorService(), Root().GetPartTypeService(), Root().GetPartService(), Root().GetJobService(),
                    Root().GetFormNavigationService(), Root().GetAppService().User, Root().GetJobMapper(), vendor);
                // The CSV button is a private field, reached by reflection and clicked so the
                // export runs as a user's click would; if the field is renamed, this line throws.
                var export = (ToolStripItem)typeof(FinalPartsListControl).GetField("CsvExportButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
                export.PerformClick();
                // Disposed while the form is still open, so no tick runs after it.
                closeMessages.Dispose();
            }

            var file = Path.Combine(jobFolder, "FinalParts.csv");
            // FS-101 is the part LoadedJob wrote, so finding it in the file shows the final parts
            // were exported.
            Require(File.Exists(file) && File.ReadAllText(file).Contains("FS-101"), file + " holds no final parts");
        }

        private static void NewJobHasSettings()
        {
            var app = Root().GetAppService();
            // The current catalog and a defaults row for user 7 with ProratePackagePrices set are
            // where the new job's settings should come from.
            app.CurrentCatalog = new Catalog { Name = "Vendor", FullPath = vendor };
            Root().GetSystemDefaultsService().Insert(new UserDefaults { UserId = 7, ProratePackagePrices = true });
            // The view model is resolved through Container.Instance, the static kernel that Root
            // built.
            var form = Container.Instance.Get<NewJobViewModel>();
            object closedWith = null;
            // RequestClose hands back the result the dialog closed with, which here is the new
            // job's id.
            form.RequestClose += result => closedWith = result;

            // The steps follow the dialog's own order: opening, naming the job, then running the
            // create command.
            form.OnDialogOpening(new DialogParameters());
            form.Name = "Lobby";
            form.CreateCommand.Execute(null);

            // If the form never closed, closedWith stays null and the cast throws, which fails the
            // check.
            var settings = Root().GetJobService().FindOne((int)closedWith).Settings;
            Require(settings != null && settings.ProratePackagePrices, "the new job has no settings from the user's defaults");
        }

        private static void FinalPartsServiceRunsAfterSetVendorConnection()
        {
            var job = LoadedJob(out var stocks);
            var miscParts = Root().GetMiscPartListGenerator();
            miscParts.Job = job;
            // Compiles the misc parts from the job before the generated and added lists are passed
            // on.
            miscParts.CompileMiscPartList();

            var finalParts = Root().GetFinalPartsService().CreateFinalPartsList(job, stocks, miscParts.GeneratedMiscParts, miscParts.AddedMiscParts);

            // The final quantity of FS-101 must equal the number of stock items the optimiser
            // returned for its three 96-inch cuts.
            Require(finalParts.Cast<MiscPart>().Single(p => p.PartNumber == "FS-101").Quantity == stocks.Count, "the final parts are not the stocks");
        }

        /// <summary>Head details both named Head.dxf, in a folder per system, as the shop drawings compile them.</summary>
        private static void DetailsOfOneFileNameKeepTheirDrawings()
        {
            // A fresh temporary folder with one subfolder per system, each holding its own
            // Head.dxf.
            var details = Path.Combine(Path.GetTempPath(), "v15details-" + Guid.NewGuid().ToString("N"));
            var elevations = new List<ElevationModel>();
            foreach (var system in new[] { "Storefront", "Curtainwall" })
            {
                Directory.CreateDirectory(Path.Combine(details, system));
                var head = Path.Combine(details, system, "Head.dxf");
                // Lengths 1 and 2 (elevations.Count + 1) make the two files differ, so one drawing
                // cannot pass for the other.
                WriteLineDxf(head, elevations.Count + 1);
                elevations.Add(new ElevationModel { Frame = new FramingSystem { Description = system, HeadDetailFilePath = head, HeadDetailLabel = "Head" } });
            }
            // Compiles into this document and blocks with .Result; that only works because
            // Task.Run starts the compile with no context to resume on, where started on this
            // thread it would wait on itself.
            var document = new VectorDraw.Professional.vdObjects.vdDocument();

            // Off this thread's (WinForms) context, as the loads resume on the context they started on.
            var drawings = System.Threading.Tasks.Task.Run(() => new FendeVio.App.Services.ShopDrawings.ShopDrawingService().CompileDetailDrawings(document, elevations)).Result;

            // One compiled drawing per system is expected.
            Require(drawings.Count == 2, drawings.Count + " details compiled");
            // Each drawing's block must be the one its own name finds in the document, so two
            // details sharing one block name fail here.
            Require(drawings.All(d => document.Blocks.FindName(d.Block.Name) == d.Block), "a system's detail is found under its name as the other system's drawing");
        }

        private static void TitleBlockDrawnWithoutCustomAttributes()
        {
            var titleBlock = Path.Combine(Path.GetTempPath(), "v15title-" + Guid.NewGuid().ToString("N") + ".dxf");
            WriteLineDxf(titleBlock, 10);
            var document = new VectorDraw.Professional.vdObjects.vdDocument();
            var drawing = document.Blocks.AddFromDocument("Front", new VectorDraw.Professional.vdObjects.vdDocument(), true);
            // XAttributes set to null is the case under test: a job without custom attributes.
            var elevation = new Elevation { Name = "Front", Job = new Job { Name = "Lobby", XAttributes = null } };
            var page = new FendeVio.App.Services.ShopDrawings.ElevationShopDrawingPage(elevation, new VectorDraw.Professional.vdFigures.vdInsert(document, drawing, new VectorDraw.Geometry.gPoint(), 0, 1, 1, 1), 1)
            {
                TitleBlockFilePath = titleBlock,
                User = new User { FirstName = "Pat", LastName = "Estimator" },
                DrawingArea = new VectorDraw.Geometry.Box(new VectorDraw.Geometry.gPoint(), new VectorDraw.Geometry.gPoint(1000, 800)),
            };

            page.DrawToLayout(document.Model, null);

            // The title block must appear as an insert whose block is named after the file without
            // its extension.
            Require(document.Model.Entities.OfType<VectorDraw.Professional.vdFigures.vdInsert>().Any(i => i.Block.Name == Path.GetFileNameWithoutExtension(titleBlock)), "the page has no title block");
        }

        /// <summary>A DXF drawing of one line of the given length.</summary>
        private static void WriteLineDxf(string path, double length)
        {
            var drawing = new VectorDraw.Professional.vdObjects.vdDocument();
            drawing.Model.Entities.Add(new VectorDraw.Professional.vdFigures.vdLine(drawing, new VectorDraw.Geometry.gPoint(), new VectorDraw.Geometry.gPoint(length, 0, 0)));
            // SaveDXF returns false when no drawing was written, and Require turns that into a
            // failure.
            Require(new vdDXF.vdDXFSAVE().SaveDXF(drawing, path), "no drawing written at " + path);
        }

        /// <summary>The licence server answers 404 for an address it does not serve.</summary>
        private static void RefusedLicenceRequestShowsItsStatus(string licenceServerUrl)
        {
            // The server URL is expected to end with a slash, since the unknown route is appended
            // to it directly.
            Root().GetLicenseService().ApiBaseUrl = licenceServerUrl + "no-such-route/";
            var form = Container.Instance.Get<LicenseManagerViewModel>();
            form.OnDialogOpening(new DialogParameters());
            form.Email = "estimator@example.com";
            // A one-character password is enough, because the request is refused by its route, not
            // by its credentials.
            var password = new SecureString();
            password.AppendChar('x');

            // The sign-in goes on on this thread's (WinForms) context: its messages are pumped, as the host's loop does.
            var signIn = form.SignIn(password);
            // DoEvents pumps messages until the task completes; blocking on it instead would leave
            // its continuation on this context never run.
            while (!signIn.IsCompleted)
                Application.DoEvents();

            // The expected text is the manager's prefix followed by the status name: HTTP 404 is
            // NotFound.
            Require(form.ErrorMessage == "Not accepted: NotFound", "the licence manager shows " + form.ErrorMessage);
        }

        /// <summary>Asks every factory of the root, as the host may.</summary>
        private static void EveryFactoryResolves()
        {
            var root = Root();
            var failures = new List<string>();
            // Every parameterless, non-void method of IContainer counts as a factory, so factories
            // added later are covered without changing this check.
            var factories = typeof(IContainer).GetMethods()
                .Where(m => m.ReturnType != typeof(void) && m.GetParameters().Length == 0)
                .ToList();
            foreach (var factory in factories)
            {
                try
                {
                    // A null result counts as a failure, just as a thrown exception does.
                    if (factory.Invoke(root, null) == null)
                        failures.Add(factory.Name + ": null");
                }
                catch (TargetInvocationException ex)
                {
                    // Reflection wraps the factory's exception, and its inner exception names the
                    // real failure.
                    failures.Add(factory.Name + ": " + ex.InnerException.GetType().Name + ": " + ex.InnerException.Message);
                }
            }
            // The root is shut down after every factory was asked, whether or not any failed,
            // which is why this check must run last.
            root.Shutdown();

            Console.WriteLine(factories.Count + " factories asked");
            // All failures are collected before throwing, so one run lists every broken factory.
            if (failures.Count > 0)
                throw new Exception(failures.Count + " factories failed:" + Environment.NewLine + string.Join(Environment.NewLine, failures));
        }

        /// <summary>
        /// A job written through the root's services (a framing system, one elevation, one mullion
        /// part on 288" stock and three 96" cuts the estimator listed), loaded as the program loads it with the catalog's path,
        /// then cut and optimised.
        /// </summary>
        private static Job LoadedJob(out StockListItems stocks)
        {
            var root = Root();
            // Six characters of a GUID keep each call's job, and its export folder, apart from
            // earlier ones.
            var model = new JobModel { Name = "Job " + Guid.NewGuid().ToString("N").Substring(0, 6), Status = "Bid", DefaultFinish = "Clear", BidDate = DateTime.Today, Settings = new JobSettings() };
            root.GetJobService().Insert(model);
            var system = new FramingSystem { JobId = model.Id, Description = "Storefront", FrameType = "Storefront", Profile = 1.75, LastModified = DateTime.Today };
            root.GetFramingSystemService().Insert(system);
            var elevation = new ElevationModel { JobId = model.Id, FrameId = system.Id, Name = "Front", Code = "A1", Quantity = 1, FinishColor = "Clear", OriginalWidth = 120, OriginalHeight = 96 };
            root.GetElevationService().Insert(elevation);
            var part = new Part
            {
                JobID = model.Id, PartID = 1, PartNumber = "FS-101", PartType = "Vertical", Description = "Mullion", Multiplier = 1, StockLength = 288, PackageQuantity = 1,
                Finishes = new List<PartFinish> { new PartFinish { Index = 0, FinishName = "Clear", UnitPrice = 4.5m } },
            };
            root.GetJobPartService().Insert(part);
            // Three 96-inch cuts of part 1, the part inserted above, on its 288-inch stock.
            root.GetCutListItemService().Insert(new CutListItem
            {
                JobId = model.Id, ElevationId = elevation.Id, PartId = 1, PartNumber = "FS-101", PartType = "Vertical", Label = "V1", CutLengthNumber = 96, Quantity = 3, StockLength = 288, AddedBy = "Estimator",
            });

            // Loaded by id with the system defaults and the catalog's path, then mapped to the job
            // the generators and optimiser work on.
            var job = root.GetJobMapper().MapToViewModel(root.GetJobLoaderService().Load(model.Id, root.CreateSystemDefaults(), vendor, false));
            var generator = root.GetCutListGenerator();
            generator.Job = job;
            // The cut list must be compiled before it is optimised, and the optimised stock comes
            // back through stocks.
            generator.CompileCutList();
            var optimizer = root.GetOptimizationService();
            optimizer.Job = job;
            stocks = optimizer.OptimizeAllCuts(root.CreateStockListItems(), generator.CompiledCutList, job.Parts);
            return job;
        }

        private static ADODB.Connection Open(string path)
        {
            var connection = new ADODB.Connection();
            // The Jet 4.0 OLE DB provider opens the .mdb files the schema created.
            connection.Open("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + ";Persist Security Info=False");
            return connection;
        }

        private static void Require(bool condition, string what)
        {
            if (!condition)
                throw new Exception(what);
        }
    }
}
