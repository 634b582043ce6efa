/*
 * Code-behind for the glass product builder view, which hosts the Viewer control. Its toaster
 * properties are assigned from outside through IToasterAware. Print_Click sets up a Letter page in
 * inches and starts a hidden-lines paper preview of the front view.
 */
using devDept.Eyeshot.Control;
using CalvaVex.MVVM.IO;
using System.Windows;
using System.Windows.Controls;
using ToastNotifications;
using FendeVio.Core.Infrastructure;
using FendeVio.UI.Common.UI;

namespace FendeVio.UI.Main.Glass;

/// <summary>
/// Interaction logic for GlassProductBuilderView.xaml
/// </summary>
public partial class GlassProductBuilderView : UserControl, IToasterAware
{
    private readonly IFileService _fileService;
    private readonly IErrorLogger _errorLogger;
    public GlassProductBuilderView(
        IFileService fileService,
        IErrorLogger errorLogger)
    {
        InitializeComponent();
        _fileService = fileService;
        _errorLogger = errorLogger;
    }

    public Notifier Toaster { get; set; }
    public Notifier QuickToaster { get; set; }
    public Notifier ToasterQuickTip { get; set; }

    private void Print_Click(object sender, RoutedEventArgs e)
    {

        // PaperSize takes hundredths of an inch, so this page is 8 by 11 inches.
        var paperSize = new System.Drawing.Printing.PaperSize("Letter", 800, 1100);
        Viewer.PageSetup(true, false, 0, paperSize, true);
        Viewer.Document.Units = devDept.Geometry.linearUnitsType.Inches;
        // TreatWhiteAsBlack keeps the viewer's white text, leaders and dimension visible on white
        // paper.
        var settings = new HiddenLinesViewSettingsEx(devDept.Eyeshot.viewType.Front, Viewer.Document) { KeepEntityLineWeight = true, FillRegions = true, KeepEntityColor = true, TreatWhiteAsBlack = true };
        var viewWork = new HiddenLinesViewOnPaperPreview(settings, new System.Drawing.Size(800, 600), 10);
        Viewer.StartWork(viewWork);
    }

}
