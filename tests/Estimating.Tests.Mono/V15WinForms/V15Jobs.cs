using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using Telerik.WinControls.UI;

namespace Estimating.Tests.Mono.V15WinForms
{
    /// <summary>
    /// A job the tests build in memory, with a vendor catalog database made from the data services'
    /// schema in a temporary folder, and the helpers that show a control on a form.
    /// </summary>
    internal sealed class V15Jobs : IDisposable
    {
        public static readonly Version AppVersion = new Version(15, 11, 13, 0);

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "v15winforms-" + Guid.NewGuid().ToString("N"));

        public V15Jobs()
        {
            Directory.CreateDirectory(Folder);
            string path = Path.Combine(Folder, "Vendor.mdb");
            VendorPath = path;
            DatabaseSchema.CreateVendorDatabase(path, AppVersion);
            Vendor = new ADODB.Connection();
            Vendor.Open("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + ";Persist Security Info=False");
            Provider = new VendorConnectionProvider(Vendor);
        }

        public ADODB.Connection Vendor { get; }

        public string VendorPath { get; }

        public VendorConnectionProvider Provider { get; }

        /// <summary>
        /// A storefront job with a mullion part (stock 288") and a sill part (stock 252"), finish Mill.
        /// </summary>
        public static Job NewJob()
        {
            Job job = new Job { Id = 1, Name = "Lobby Storefront", DefaultFinish = "Mill" };
            job.Parts = new PartDictionary();
            job.Parts.Add(7, NewPart(7, "ALU-2000", "Mullion", 288f, 12.5m));
            job.Parts.Add(9, NewPart(9, "ALU-2050", "Sill", 252f, 9.75m));
            return job;
        }

        public static Part NewPart(int id, string number, string description, float stockLength, decimal price)
        {
            return new Part
            {
                PartID = id,
                PartNumber = number,
                Description = description,
                PartType = "Metal",
                StockLength = stockLength,
                Weight = 1.2f,
                Multiplier = 1f,
                PackageQuantity = 1,
                Finishes = new System.Collections.Generic.List<PartFinish> { new PartFinish { Index = 0, FinishName = "Mill", UnitPrice = price } }
            };
        }

        public static CutListItem NewCut(Job job, int partId, double length, int quantity)
        {
            return new CutListItem
            {
                JobId = job.Id,
                PartId = partId,
                PartNumber = job.Parts[partId].PartNumber,
                CutLengthNumber = length,
                CutLengthString = length + "\"",
                Quantity = quantity,
                ElevationName = "E1"
            };
        }

        /// <summary>Puts the control on a form and shows it, so its grid binds and creates its rows.</summary>
        public static Form Show(Control control)
        {
            Form form = new Form { Width = 1200, Height = 560, Text = control.GetType().Name };
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>The control's Telerik grid (the stand-in's DataGridView-based RadGridView).</summary>
        public static RadGridView GridOf(Control control)
        {
            return control.Controls.OfType<RadGridView>().Single();
        }

        public void Dispose()
        {
            try { Vendor.Close(); } catch (Exception) { }
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
