using log4net;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using FendeVio.Services;
using FendeVio.UI.Utilities;

namespace FendeVio.UI.Controls
{
    [ComVisible(false)]
    public class GridControlBase : ComExposedControl
    {
        /// <summary>
        /// Derived classes must set logger, fileService and grid before SaveLayout or LoadLayout
        /// runs, because the catch blocks use logger.
        /// </summary>
        protected ILog logger;
        protected IFileService fileService { get; set; }

        protected RadGridView grid;
        protected virtual string GetGridLayoutFilePath()
        {
            // By default, return null so no layout file is saved - implement when you want the layout to be saved
            return null;
        }

        /// <summary>
        /// Sets a list property of the control and binds the grid to it.
        /// </summary>
        protected void SetDataSource<T>(ref T items, T value) where T : class
        {
            // Assigning the same instance leaves DataSource unchanged, so the grid is
            // refreshed to redraw the data instead.
            if (items == value)
            {
                //Due to this issue in Telerik controls: https://www.telerik.com/forums/radgridview-not-showing-data-in-the-grid
                grid.Refresh();
                return;
            }
            items = value;
            grid.DataSource = items;
        }

        /// <summary>
        /// Any failure is reported to the user and logged rather than thrown, so callers never see
        /// an exception from saving.
        /// </summary>
        public void SaveLayout()
        {
            try
            {
                // With the default null path, Path.GetDirectoryName returns null and
                // CreateDirectory throws, so the catch below shows an error box and logs it.
                string filePath = GetGridLayoutFilePath();
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));

                GridLayoutService layoutService = new GridLayoutService(fileService);
                layoutService.SaveLayout(grid, filePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error Saving Grid Layout");
                logger.Error(ex.ToString());
            }
        }

        public void LoadLayout()
        {
            try
            {
                var filePath = GetGridLayoutFilePath();
                // File.Exists is false for a null or missing path, so a first run or an unset path
                // leaves the designer layout in place without an error.
                if (File.Exists(filePath))
                {
                    GridLayoutService layoutService = new GridLayoutService(fileService);
                    layoutService.LoadLayout(grid, filePath);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error Loading Grid Layout");
                logger.Error(ex.ToString());
            }
        }
    }
}
