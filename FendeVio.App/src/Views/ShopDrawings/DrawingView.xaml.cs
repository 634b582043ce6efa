/*
 * Hosts a VectorDraw control inside a WPF user control and renders a shop drawing page into a
 * print layout. Three dependency properties drive it. Changing Page queues a redraw, and changing
 * DrawingSettings rebuilds the document. The view's handler is attached to the settings view
 * model, and each property change on it either rebuilds or redraws. A rebuild goes through
 * ShopDrawingService.InitializeDocument and then queues a redraw; PostRedraw merges several queued
 * redraws into one. Each redraw replaces all layouts with a fresh one configured from the printer,
 * paper, scale, colour and margin settings, and then draws the page into it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using VectorDraw.Professional.Control;
using FendeVio.App.Services.ShopDrawings;

namespace FendeVio.App.Views.ShopDrawings
{
    public partial class DrawingView : UserControl
    {
        private bool _redrawIsQueued = false;

        public DrawingView()
        {
            InitializeComponent();

            // The WinForms control is stored as the host's Child, and GetVectorDrawControl casts
            // that Child back on every use, so the Child must stay this control.
            var vdControl = new VectorDrawBaseControl();
            VectorDrawControlHost.Child = vdControl;
            vdControl.EnsureDocument();
        }

        public static readonly DependencyProperty PageProperty = DependencyProperty.Register(
            "Page",
            typeof(object),
            typeof(DrawingView),
            new PropertyMetadata(null, OnPageChanged));

        /// <summary>
        /// Typed as object, but only a ShopDrawingPage value is drawn; any other non-null value is
        /// ignored by RedrawIfValid.
        /// </summary>
        internal object Page
        {
            get { return GetValue(PageProperty); }
            set { SetValue(PageProperty, value); }
        }

        private static void OnPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DrawingView).PostRedraw();
        }

        /// <summary>
        /// The metadata default is one DrawingSettings instance, shared by every DrawingView that
        /// doesn't set its own.
        /// </summary>
        public static readonly DependencyProperty DrawingSettingsProperty = DependencyProperty.Register(
            "DrawingSettings",
            typeof(DrawingSettings),
            typeof(DrawingView),
            new PropertyMetadata(new DrawingSettings(), OnDrawingSettingsChanged));

        public DrawingSettings DrawingSettings
        {
            get { return (DrawingSettings) GetValue(DrawingSettingsProperty); }
            set { SetValue(DrawingSettingsProperty, value); }
        }

        private static void OnDrawingSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var drawingView = d as DrawingView;
            var activeDocument = drawingView.GetVectorDrawControl().ActiveDocument;
            drawingView.ReinitializeDocumentIfSettingsAreReady();
        }

        public static readonly DependencyProperty ShopDrawingSettingsViewModelProperty = DependencyProperty.Register(
            "ShopDrawingSettingsViewModel",
            typeof(ShopDrawingSettingsViewModel),
            typeof(DrawingView),
            new PropertyMetadata(null, (source, evt) =>
            {
                var drawingView = source as DrawingView;

                // The handler moves from the old view model to the new one, so only the current
                // view model drives this view; assigning it does not itself rebuild or redraw.
                if (evt.OldValue != null)
                {
                    ((ShopDrawingSettingsViewModel)evt.OldValue).PropertyChanged -= drawingView.OnShopDrawingSettingChanged;
                }
                if (evt.NewValue != null)
                {
                    ((ShopDrawingSettingsViewModel)evt.NewValue).PropertyChanged += drawingView.OnShopDrawingSettingChanged;
                }
            }));

        public ShopDrawingSettingsViewModel ShopDrawingSettingsViewModel
        {
            get { return (ShopDrawingSettingsViewModel) GetValue(ShopDrawingSettingsViewModelProperty); }
            set { SetValue(ShopDrawingSettingsViewModelProperty, value); }
        }

        private void OnShopDrawingSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change to details or paper size rebuilds the whole document, while a colour,
            // printer, orientation or margin change only redraws.
            if (e.PropertyName == "IncludeDetails" || e.PropertyName == "IncludeSystemDetail" || e.PropertyName == "SelectedPaperSize")
            {
                ReinitializeDocumentIfSettingsAreReady();
            }
            else if (e.PropertyName == "SelectedColorOption" || e.PropertyName == "SelectedPrinter" || e.PropertyName == "Orientation" || e.PropertyName == "TopMargin")
            {
                PostRedraw();
            }
        }

        private void ReinitializeDocumentIfSettingsAreReady()
        {
            // Both a DrawingSettings value and a selected paper size are required; a change
            // arriving before then is dropped, not retried later.
            if (DrawingSettings == null || ShopDrawingSettingsViewModel?.SelectedPaperSize == null)
            {
                return;
            }

            var service = new ShopDrawingService();
            service.InitializeDocument(GetVectorDrawControl().ActiveDocument, DrawingSettings, ShopDrawingSettingsViewModel.GetModelFromViewModel());
            PostRedraw();
        }

        private void PostRedraw()
        {
            // The flag merges bursts of changes: only the first call posts. The callback clears
            // the flag before drawing, so changes made afterwards can queue another redraw.
            if (!_redrawIsQueued)
            {
                _redrawIsQueued = true;
                // Post runs the callback later on the current synchronization context, after the
                // current property updates finish; this relies on a current context being present
                // on the calling thread.
                System.Threading.SynchronizationContext.Current.Post(state =>
                {
                    _redrawIsQueued = false;
                    RedrawIfValid();
                }, null);
            }
        }

        private void RedrawIfValid()
        {
            try
            {
                // Drawing needs a page plus a selected printer and paper size; any exception from
                // building or drawing the layout is shown in a message box instead of propagating.
                if (Page != null && ShopDrawingSettingsViewModel.SelectedPrinter != null && ShopDrawingSettingsViewModel.SelectedPaperSize != null)
                {
                    var page1 = Page as ShopDrawingPage;
                    if (page1 != null)
                    {
                        var vdControl = GetVectorDrawControl();
                        var layout = RecreateLayout(vdControl);
                        page1.DrawToLayout(layout, ShopDrawingSettingsViewModel.GetModelFromViewModel());
                        RedrawLayout(layout, layout.Document);
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Error while generating preview: " + exc.ToString());
            }
        }

        private static void RedrawLayout(VectorDraw.Professional.vdPrimaries.vdLayout layout, VectorDraw.Professional.vdObjects.vdDocument doc)
        {
            // The new layout is made active before ZoomAll and Redraw, so both act on it.
            doc.ActiveLayOut = layout;
            doc.ZoomAll();
            doc.Redraw(false);
        }

        private VectorDraw.Professional.vdPrimaries.vdLayout RecreateLayout(VectorDrawBaseControl vdControl)
        {
            var document = vdControl.ActiveDocument;
            // All existing layouts are removed first, so each redraw works with a single newly
            // built layout instead of accumulating them.
            document.LayOuts.RemoveAll();

            var layout = new VectorDraw.Professional.vdPrimaries.vdLayout(document, "Print Layout")
            {
                SpaceMode = VectorDraw.Professional.Constants.VdConstSpaceMode.PaperSpace,
                ShowUCSAxis = false,
                ColorPalette = this.ShopDrawingSettingsViewModel.SelectedColorOption.ColorDisplay
            };

            var printer = layout.Printer;
            layout.Printer.PrinterName = ShopDrawingSettingsViewModel.SelectedPrinter;
            layout.Printer.SelectPaper(ShopDrawingSettingsViewModel.SelectedPaperSize.PaperName);
            // With a 25.4:100 print scale, GetPrintableArea uses the inverse ratio 100/25.4 to
            // turn margin millimetres into drawing units.
            layout.Printer.PrintScale.Numerator = 25.4;
            layout.Printer.PrintScale.Denumerator = 100;
            layout.Printer.LandScape = ShopDrawingSettingsViewModel.IsLandscape;
            layout.Printer.ColorPalette = this.ShopDrawingSettingsViewModel.SelectedColorOption.ColorDisplay;
            // Turns the single TopMargin value into margins on all four sides, each reduced by
            // that side's hard margin.
            printer.SetTotalMargin(ShopDrawingSettingsViewModel.TopMargin);

            document.LayOuts.Add(layout);
            return layout;
        }

        public VectorDrawBaseControl GetVectorDrawControl()
        {
            return (VectorDrawBaseControl) VectorDrawControlHost.Child;
        }
    }
}
