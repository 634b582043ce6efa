/*
 * Code-behind for the final glass grid. It forwards committed cell edits to the view model,
 * exports the rows as CSV and opens the print menu. The grid's column layout is loaded from a file
 * soon after the grid loads and saved when the view unloads. Load and save both use the view's
 * class name, so they refer to the same layout.
 */
using CalvaVex.MVVM.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Core.Infrastructure;
using FendeVio.UI.Common.UI;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ProgressBar = System.Windows.Controls.ProgressBar;

namespace FendeVio.Modules.Main.UI.Glass
{
    public partial class FinalGlassView
    {
        private const string LAYOUT_FILE_BASENAME = nameof(FinalGlassView);
        private readonly IFileService _fileService;
        private readonly IErrorLogger _errorLogger;

        /// <summary>
        /// Set after each forwarded edit, so the next edit-ended event only clears it and returns.
        /// </summary>
        private bool IsReload { get; set; }

        public FinalGlassView(IFileService fileService, IErrorLogger errorLogger)
        {
            InitializeComponent();
            Unloaded += Control_Unloaded;
            FinalGlassGrid.Loaded += GridView_Loaded;
            _fileService = fileService;
            _errorLogger = errorLogger;
        }

        /// <summary>
        /// Goes on when data appears with no old data, or when a committed edit changed the value;
        /// cancelled or unchanged edits stop early. The row is then handed to UpdateGlassProduct.
        /// </summary>
        private void OnCellEditEnded(object sender, GridViewCellEditEndedEventArgs args)
        {
            if (IsReload)
            {
                IsReload = false;
                return;
            }

            if (args.OldData == null && args.NewData == null)
            {
                return;
            }

            if (args.OldData != null)
            {
                if (args.EditAction != GridViewEditAction.Commit || args.OldData.Equals(args.NewData))
                {
                    return;
                }
            }

            if (DataContext == null)
            {
                return;
            }

            var vm = (FinalGlassViewModel)DataContext;

            vm.UpdateGlassProduct((FinalGlassListItem)args.Cell.DataContext);
            IsReload = true;
        }

    
        public void Export_OnClick(object sender, RoutedEventArgs e)
        {
            var sfd = new System.Windows.Forms.SaveFileDialog
            {
                Filter = @"csv files (*.csv)|*.csv",
                RestoreDirectory = true
            };

            var model = (FinalGlassViewModel)DataContext;

            // The name is the job name plus the title with all spaces removed. For example, "Job
            // A" and " Doors" give "JobADoors".
            var name = model.JobName + model.Title;
            sfd.FileName = name.Replace(" ", "");
            
            // Rows are copied before the dialog opens, so the export holds them as they were at
            // the click.
            var items = model.Items.ToList();
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // This writer is not disposed here. ExportCsv passes leaveOpen false, so disposing
                // the CsvWriter closes this writer too, and the file is complete before it is
                // opened below.
                TextWriter textWriter = new StreamWriter(sfd.FileName);
                ExportCsv(items, textWriter);

                var savedFileFolder = Path.GetFullPath(sfd.FileName);
                // Starting the quoted path opens the file in the program the system links to .csv.
                if (savedFileFolder != null) { Process.Start("\"" + savedFileFolder + "\""); }
            }
        }

        public void ExportCsv(List<FinalGlassListItem> items, TextWriter textWriter)
        {
            // The en-US culture writes decimals with a point, whatever the user's regional
            // settings.
            var culture = new CultureInfo("en-US");
            using (var csvWriter = new CsvHelper.CsvWriter(textWriter, culture, false))
            {
                // The header goes straight to the text writer, before any record and without
                // CsvHelper escaping. Its 15 names must match the order of the 15 WriteField calls
                // below.
                textWriter.WriteLine("Quantity, Description, Label, Glass Type, Thickness, Width, Height, Block Width, Block Height, Min Area, Blk Area, Price / sqft, Total Price (Block Area), Glass Supplier, Color");
                foreach (var item in items)
                {
                    csvWriter.WriteField(item.Quantity);
                    csvWriter.WriteField(item.Description);
                    csvWriter.WriteField(item.Label);
                    csvWriter.WriteField(item.GlassType);
                    csvWriter.WriteField(item.Thickness);
                    csvWriter.WriteField(item.Width);
                    csvWriter.WriteField(item.Height);
                    csvWriter.WriteField(item.BlockWidth);
                    csvWriter.WriteField(item.BlockHeight);
                    csvWriter.WriteField(item.MinimumBlockArea);
                    csvWriter.WriteField(item.BlockArea);
                    csvWriter.WriteField(item.PricePerSquareUnit);
                    csvWriter.WriteField(Math.Round(item.TotalPriceByBlock, 3));
                    csvWriter.WriteField(item.Supplier);
                    csvWriter.WriteField(item.Color);
                    csvWriter.NextRecord();
                }
            }
        }

        #region Reports_OnClick

        private void Reports_OnClick(object sender, RoutedEventArgs e)
        {
            // The menu does not pick up the button's DataContext by itself, so it is copied over
            // before the menu opens against the grid.
            Print.ContextMenu.DataContext = Print.DataContext;
            Print.ContextMenu.PlacementTarget = FinalGlassGrid;
            Print.ContextMenu.IsOpen = true;
        }
        #endregion

        #region UI

        private void GridView_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued at ContextIdle so it runs after the grid's own loading. Any exception is
            // swallowed without logging, and the grid keeps its current columns.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var layoutService = new GridLayoutService(_fileService, _errorLogger);
                try
                {
                    layoutService.LoadLayoutFor(FinalGlassGrid, LAYOUT_FILE_BASENAME);
                }
                catch (Exception)
                {
                }

            }), System.Windows.Threading.DispatcherPriority.ContextIdle);

        }

        void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            // A failed save, unlike a failed load, goes to the error logger.
            var layoutService = new GridLayoutService(_fileService, _errorLogger);
            try
            {
                layoutService.SaveLayoutFor(FinalGlassGrid, LAYOUT_FILE_BASENAME);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, false);
            }
        }
        #endregion
    }
}
