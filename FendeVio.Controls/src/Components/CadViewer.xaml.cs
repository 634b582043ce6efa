/*
 * Shows a CAD drawing in a VectorDraw control and loads a new one whenever the bound
 * CadViewerViewModel reports a non-empty FullPath. The view finds its view model through
 * DataContextChanged and listens to its PropertyChanged events.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using vdScrollableControl;
using VectorDraw.Professional.Control;

namespace FendeVio.Controls.Components
{
    /// <summary>
    /// Interaction logic for CadViewer.xaml
    /// </summary>
    public partial class CadViewer : UserControl
    {
        private CadViewerViewModel viewModel = null;

        public CadViewer()
        {
            InitializeComponent();
            this.DataContextChanged += CadViewer_DataContextChanged;
        }

        /// <summary>
        /// Runs on every DataContext change. A DataContext of any other type leaves viewModel null,
        /// so nothing is loaded.
        /// </summary>
        private void CadViewer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.viewModel = this.DataContext as CadViewerViewModel;
            if(viewModel == null)
            {
                return;
            }
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Only FullPath changes start a load; a null or empty path leaves the current drawing in
        /// place.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FullPath")
            {
                if (string.IsNullOrEmpty(viewModel.FullPath))
                {
                    return;
                }
                OpenCadFile();
            }
        }

        /// <summary>
        /// Opens the specified CAD file in the VectorDraw viewer
        /// </summary>
        private void OpenCadFile()
        {
            try
            {
                // Ensures a document exists and clears it before opening, so the previous drawing
                // does not remain, then zooms to fit the whole drawing. Errors from the control
                // are shown in a message box and are not passed on.
                VectorDrawBaseControl baseControl = this.viewer.BaseControl;
                baseControl.EnsureDocument();
                baseControl.ActiveDocument.ClearAll();
                baseControl.ActiveDocument.Open(viewModel.FullPath);
                baseControl.ActiveDocument.ZoomExtents();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading the file into the VectorDraw control: " + ex.Message);
            }
        }
    }
}
