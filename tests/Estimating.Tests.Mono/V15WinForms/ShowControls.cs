/*
 * Shows four windows one after another, each modally. First a stock list control filled by
 * optimising two cuts of a built job, then a final parts control filled by
 * FinalPartsListControlTests. Then an empty elevation drawing control, and last the split-image
 * size dialog. ShowOnForm docks a control into a plain form, and Show opens any form with
 * ShowDialog. With a positive seconds, Show closes the form after that time, saving a screenshot
 * when asked, and reports whether it was visible. Run returns 0 when no timeout was given or when
 * all four windows were seen visible.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ExtraMethods;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Services;
using FendeVio.Services.Processing;
using FendeVio.UI.Controls;

namespace Estimating.Tests.Mono.V15WinForms
{
    /// <summary>
    /// --show-v15 [seconds]: shows FendeVio.UI's stock list and final parts controls filled from a job the
    /// program builds, its elevation drawing control (empty), then ExtraMethods' size picker. With seconds, each window is listed and closed after that time (for Xvfb).
    /// </summary>
    internal static class ShowControls
    {
        public static int Run(int seconds)
        {
            int shown = 0;
            // The V15Jobs instance stays alive until its window has closed, since the optimiser's
            // vendor settings read through its Provider.
            using (V15Jobs jobs = new V15Jobs())
            {
                Job job = V15Jobs.NewJob();
                CutListItems cuts = new CutListItems { V15Jobs.NewCut(job, 7, 100, 5), V15Jobs.NewCut(job, 9, 200, 1) };
                OptimizationService optimizer = new OptimizationService(new VendorSettingsService(jobs.Provider)) { Job = job };
                StockListControl stockList = new StockListControl();
                stockList.Initialize(new CutListViewInjectionProxy(new FileService(), null), job);
                // The handler only logs; the ?. operators print blanks when nothing is selected.
                stockList.SelectedItemChanged += () => Console.WriteLine("selected stock " + stockList.SelectedItem?.PartNumber + " " + stockList.SelectedItem?.Number);
                // Assigned after Initialize: the optimiser spreads the two cuts over stock taken
                // from the job's parts.
                stockList.StockListItems = optimizer.OptimizeAllCuts(new StockListItems(), cuts, job.Parts);
                shown += ShowOnForm("Stock List - " + job.Name, stockList, seconds);
            }

            using (V15Jobs jobs = new V15Jobs())
            {
                FinalPartsListControl finalParts = FinalPartsListControlTests.NewFilledControl(jobs, out StockListItems stocks);
                shown += ShowOnForm("Final Parts - " + finalParts.Job.Name, finalParts, seconds);
            }

            shown += ShowOnForm("Elevation Drawing", new ElevationDrawingControl(), seconds);

            using (frmSplitImageSizeSelection sizeSelection = new frmSplitImageSizeSelection())
            {
                shown += Show(sizeSelection, seconds);
                // DialogResult and ResultValue are read after the dialog closes but before the
                // using block disposes it.
                Console.WriteLine("size selection: " + sizeSelection.DialogResult + ", " + sizeSelection.ResultValue);
            }

            Console.Out.Flush();
            // 4 is the number of windows shown above, and each one seen visible adds 1.
            return seconds == 0 || shown == 4 ? 0 : 1;
        }

        private static int ShowOnForm(string title, Control control, int seconds)
        {
            // Disposing the form when its dialog returns also disposes the docked control.
            using (Form form = new Form { Text = title, Width = 1200, Height = 560 })
            {
                control.Dock = DockStyle.Fill;
                form.Controls.Add(control);
                return Show(form, seconds);
            }
        }

        /// <summary>
        /// With FENDEVIO_SCREENSHOTS naming a folder, the shown window is saved there as a PNG.
        /// </summary>
        private static void SaveScreenshot(Form form)
        {
            string folder = Environment.GetEnvironmentVariable("FENDEVIO_SCREENSHOTS");
            if (string.IsNullOrEmpty(folder)) return;
            System.IO.Directory.CreateDirectory(folder);
            // The bitmap has the form's outer size and is copied from the screen at the form's
            // position, so whatever covers the window is captured too.
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(form.Width, form.Height))
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(form.Location, System.Drawing.Point.Empty, form.Size);
                // Only the title's letters and digits make the file name: "Stock List - Job1"
                // gives "StockListJob1.png", so two windows with the same title write the same
                // file.
                string name = string.Concat(form.Text.Where(char.IsLetterOrDigit)) + ".png";
                bitmap.Save(System.IO.Path.Combine(folder, name), System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        /// <summary>Shows the form modally; with seconds, closes it then and reports it.</summary>
        private static int Show(Form form, int seconds)
        {
            bool visible = false;
            // Created even when seconds is 0 so it can be disposed unconditionally; it only starts
            // with a positive timeout.
            Timer timer = new Timer();
            if (seconds > 0)
            {
                timer.Interval = seconds * 1000;
                timer.Tick += delegate
                {
                    timer.Stop();
                    // Visibility is read before closing; with seconds at 0 nothing sets it, so
                    // Show returns 0.
                    visible = form.Visible;
                    SaveScreenshot(form);
                    Console.WriteLine("shown: " + form.Text + " (" + form.Controls.Count + " controls)");
                    form.Close();
                };
                timer.Start();
            }
            // ShowDialog blocks and pumps messages, which is what lets the timer's tick run and
            // close the form.
            form.ShowDialog();
            timer.Dispose();
            return visible ? 1 : 0;
        }
    }
}
