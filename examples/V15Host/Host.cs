/*
 * Drives a Container end to end as a console-plus-WinForms example. It builds empty catalog
 * databases in a fresh temp folder, initialises the container, and hands it three ADODB
 * connections. It then writes a job through the container's services and loads it back as the host
 * would. That job flows into the cut list generator, then the optimiser, then two UI controls
 * shown in a form. An optional timer saves a screenshot and closes the form, after which the
 * container is shut down.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using FendeVio.Core;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.UI.Controls;

namespace V15Host
{
    /// <summary>
    /// The VB6 host's part: create the Container, initialise it, give it the hardware, master and vendor
    /// connections, then use the services it hands out.
    /// </summary>
    internal static class Host
    {
        public static int Run(int closeAfterSeconds)
        {
            // The "N" format gives 32 hex digits with no hyphens, so every run gets its own folder
            // and runs never share or clash over database files.
            var folder = Path.Combine(Path.GetTempPath(), "v15host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var appVersion = new Version(15, 11, 13, 0);
            var master = Path.Combine(folder, "Master.mdb");
            var vendor = Path.Combine(folder, "Vendor.mdb");
            var hardware = Path.Combine(folder, "Hardware.mdb");
            DatabaseSchema.CreateMasterDatabase(master, appVersion);
            DatabaseSchema.CreateVendorDatabase(vendor, appVersion);
            DatabaseSchema.CreateHardwareDatabase(hardware);
            Console.WriteLine("Catalog databases (from the data services' schema) in " + folder);

            // The VB6 host's thread has a message loop; here WinForms gives the context (Mono has no
            // WPF dispatcher context, which the root would install otherwise).
            Application.EnableVisualStyles();
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

            // Connections are set only after Initialize, whether it returned or threw the caught
            // exception, so the services see them from here on.
            var container = new Container();
            try
            {
                container.Initialize();
            }
            catch (InvalidProgramException)
            {
                // The root's last start step merges FendeVio.Controls' WPF resources into the WPF
                // application: WPF, which does not run here. Every binding is made before it.
                Console.WriteLine("Container initialised (its WPF resource step skipped: no WPF here)");
            }
            container.SetHardwareConnection(Open(hardware));
            container.SetMasterConnection(Open(master));
            container.SetVendorConnection(Open(vendor));

            // The job must be written before loading, because the loader reads it back by job.Id
            // from the vendor database path.
            var job = CreateJob(container);
            Console.WriteLine("Job " + job.Id + " \"" + job.Name + "\" written to the vendor catalog");

            // Load the job as the host does: the loader's model, mapped to the job the services work on.
            var jobModel = container.GetJobLoaderService().Load(job.Id, container.CreateSystemDefaults(), vendor, false);
            // The generator, optimiser and controls below all work on this mapped job, not on the
            // JobModel that CreateJob returned.
            var loadedJob = container.GetJobMapper().MapToViewModel(jobModel);
            Console.WriteLine("Loaded \"" + loadedJob.Name + "\": " + loadedJob.Elevations.Count + " elevation(s), " + loadedJob.Parts.Count + " part(s)");

            var generator = container.GetCutListGenerator();
            // Job is assigned before CompileCutList, which is what fills CompiledCutList for the
            // optimiser.
            generator.Job = loadedJob;
            generator.CompileCutList();
            Console.WriteLine("Cut list compiled: " + generator.CompiledCutList.Count + " cut(s)");

            var optimizer = container.GetOptimizationService();
            optimizer.Job = loadedJob;
            // The returned stocks are the list shown in both controls, so the stock list and the
            // final parts use the same items.
            var stocks = optimizer.OptimizeAllCuts(container.CreateStockListItems(), generator.CompiledCutList, loadedJob.Parts);
            Console.WriteLine("Optimised into " + stocks.Count + " stock(s):");
            foreach (StockListItem stock in stocks)
                Console.WriteLine("  " + stock.PartNumber + "  stock " + stock.Length + "  cuts " + stock.CutsString + "  drop " + stock.Drop);

            var form = new Form { Text = "Stock list and final parts - " + loadedJob.Name, Size = new Size(1000, 760) };
            var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            form.Controls.Add(split);
            split.SplitterDistance = 330;
            var stockList = new StockListControl { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(stockList);
            // The host listens to the control's selection (the control raises it for every row it selects).
            stockList.SelectedItemChanged += () => Console.WriteLine("Selected stock: " + stockList.SelectedItem.PartNumber + " " + stockList.SelectedItem.CutsString);
            // The selection handler is attached before Initialize and before the items are
            // assigned, so selections raised while the rows are filled are also printed.
            stockList.Initialize(container.GetCutListViewInjectionProxy(), loadedJob);
            stockList.StockListItemService = container.GetStockListItemService();
            stockList.StockListItems = stocks;

            // The job's final parts: the optimised stocks and the job's misc parts, in FendeVio.UI's final parts control.
            var finalParts = new FinalPartsListControl { Dock = DockStyle.Fill };
            split.Panel2.Controls.Add(finalParts);
            finalParts.MiscJobPartService = container.GetMiscJobPartService();
            finalParts.JobPartService = container.GetJobPartService();
            finalParts.SelectedItemChanged += () => { };
            var miscParts = container.GetMiscPartListGenerator();
            // The misc part generator needs the job set before finalParts.Initialize receives it.
            miscParts.Job = loadedJob;
            finalParts.Initialize(miscParts, container.GetFinalPartsService(), loadedJob, stocks, container.GetFinishService(),
                container.GetFileService(), container.GetVendorService(), container.GetPartTypeService(), container.GetPartService(),
                container.GetJobService(), container.GetFormNavigationService(), container.GetAppService().User, container.GetJobMapper(), vendor);
            Console.WriteLine("Final parts:");
            // MiscPartList is read right after Initialize, before the form is shown, so it
            // reflects what Initialize produced.
            foreach (MiscPart part in finalParts.MiscPartList)
                Console.WriteLine("  " + part.PartNumber + "  x" + part.Quantity + "  " + part.AddedBy);
            if (closeAfterSeconds > 0)
            {
                // The interval is in milliseconds; for example, closeAfterSeconds = 5 gives 5000.
                // With zero or a negative value no timer is made and the form stays open until the
                // user closes it.
                var timer = new System.Windows.Forms.Timer { Interval = closeAfterSeconds * 1000 };
                timer.Tick += (s, e) =>
                {
                    // The screenshot is taken before Close so that the window is still on screen
                    // to be copied.
                    SaveScreenshot(form);
                    form.Close();
                };
                timer.Start();
            }
            Console.WriteLine("Showing the stock list and the final parts in FendeVio.UI's StockListControl and FinalPartsListControl");
            // Blocks until the form closes; only then is the container shut down and 0 returned.
            Application.Run(form);
            container.Shutdown();
            return 0;
        }

        /// <summary>
        /// A job in the vendor catalog through the root's services: the catalog's finish, a framing
        /// system, one elevation, two parts on the job, and the cuts the estimator listed for it.
        /// </summary>
        private static JobModel CreateJob(Container container)
        {
            container.GetFinishService().Insert(new Finish { Name = "Clear", PartSuffix = "" });
            var job = new JobModel { Name = "Main St. Storefront", Status = "Bid", Estimator = "Example", BidDate = DateTime.Today, Settings = new JobSettings() };
            // Each record is inserted before the next one is built, because the next one copies
            // the Id of the record inserted just before it.
            container.GetJobService().Insert(job);

            var system = new FramingSystem { JobId = job.Id, Description = "Storefront 1-3/4 x 4-1/2", FrameType = "Storefront", Profile = 1.75, LastModified = DateTime.Today };
            container.GetFramingSystemService().Insert(system);

            var elevation = new ElevationModel { JobId = job.Id, FrameId = system.Id, Name = "Front", Code = "A1", Quantity = 1, FinishColor = "Clear", OriginalWidth = 120, OriginalHeight = 96 };
            container.GetElevationService().Insert(elevation);

            // Both parts have a stock length of 288. The three cuts below add up to ten pieces: 3
            // × 96, 6 × 38.5 and 1 × 120.
            var parts = new[]
            {
                new Part { JobID = job.Id, PartID = 1, PartNumber = "FS-101", PartType = "Vertical", Description = "Jamb / mullion", Multiplier = 1, StockLength = 288, Weight = 1.2f, Finishes = Priced(4.5m) },
                new Part { JobID = job.Id, PartID = 2, PartNumber = "FS-201", PartType = "Horizontal", Description = "Head / sill", Multiplier = 1, StockLength = 288, Weight = 1.1f, Finishes = Priced(4.1m) },
            };
            foreach (var part in parts)
                container.GetJobPartService().Insert(part);

            var cuts = container.GetCutListItemService();
            AddCut(cuts, job, elevation, parts[0], "V1", 96, 3);
            AddCut(cuts, job, elevation, parts[1], "H1", 38.5, 6);
            AddCut(cuts, job, elevation, parts[1], "H2", 120, 1);
            return job;
        }

        private static List<PartFinish> Priced(decimal price)
        {
            // One finish entry at index 0, named to match the "Clear" finish inserted above.
            return new List<PartFinish> { new PartFinish { Index = 0, FinishName = "Clear", UnitPrice = price } };
        }

        private static void AddCut(FendeVio.Data.Services.MSAccess.CutListItemService cuts, JobModel job, ElevationModel elevation, Part part, string label, double length, int quantity)
        {
            // StockLength, PartNumber and PartType are copied from the part, so each cut carries
            // its part's stock length to the optimiser.
            cuts.Insert(new CutListItem
            {
                JobId = job.Id, ElevationId = elevation.Id, PartId = part.PartID, PartNumber = part.PartNumber, PartType = part.PartType,
                Label = label, CutLengthNumber = length, Quantity = quantity, StockLength = part.StockLength, AddedBy = "Estimator",
            });
        }

        /// <summary>With FENDEVIO_SCREENSHOTS naming a folder, the window is saved there as StockList.png before it closes.</summary>
        private static void SaveScreenshot(Form form)
        {
            var folder = Environment.GetEnvironmentVariable("FENDEVIO_SCREENSHOTS");
            // With the variable unset or empty, nothing is saved.
            if (string.IsNullOrEmpty(folder))
                return;
            Directory.CreateDirectory(folder);
            using (var bitmap = new Bitmap(form.Width, form.Height))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                // CopyFromScreen takes the screen pixels at the form's position, so anything lying
                // over the window is captured as well.
                graphics.CopyFromScreen(form.Location, Point.Empty, form.Size);
                // A fixed file name, so each run overwrites the previous image in that folder.
                bitmap.Save(Path.Combine(folder, "StockList.png"), System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        private static ADODB.Connection Open(string path)
        {
            var connection = new ADODB.Connection();
            // Opens the .mdb file through the Jet 4.0 OLE DB provider; each call makes a new
            // connection that the caller receives already open.
            connection.Open("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + ";Persist Security Info=False");
            return connection;
        }
    }
}
