/*
 * Code-behind that shows the view model's drawing entities in an Eyeshot viewport. The constructor
 * hooks ContentRendered. On the first render the handler unhooks itself, reads the
 * SpliceConfigurationViewModel from DataContext, picks a perspective axonometric or parallel top
 * view, turns off viewport actions, registers a DASHDOT line type if absent, and adds the entities
 * and fits them. Exceptions go to the error logger instead of escaping the render event.
 */
using FendeVio.Core.Drawing;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.FramingSystems;

/// <summary>
/// Interaction logic for SpliceConfigurationView.xaml
/// </summary>
public partial class SpliceConfigurationView
{
  #region Fields

  /// <summary>
  /// The serial number from Eyeshot.
  /// </summary>
  private const string EYESHOT_SERIAL_NUMBER = "YOUR-EYESHOT-SERIAL-NUMBER";

  private readonly IErrorLogger _errorLogger;

  #endregion

  #region Constructor

  public SpliceConfigurationView(IErrorLogger errorLogger)
  {
    InitializeComponent();
    _errorLogger = errorLogger;
    // Scene set-up is deferred until the viewport has rendered its content.
    DrawingViewportLayout.ContentRendered += DrawingViewportLayout_InitializeScene;

    _ = DataContext;
    // Disables zooming in the active viewport.
    DrawingViewportLayout.ActiveViewport.Zoom.Enabled = false;
  }

  #endregion

  #region Methods

  /// <summary>
  /// Zooms the viewport to fit the entire visible content.
  /// </summary>
  private void ZoomToFit()
  {
    // Fitting needs a valid render context, so the method does nothing before one exists.
    if(DrawingViewportLayout.RenderContext == null || !DrawingViewportLayout.RenderContext.IsValid())
      return;

    DrawingViewportLayout.Invalidate();
    DrawingViewportLayout.ZoomFit();
  }

  /// <summary>
  /// Initializes the scene when the control's content is rendered.
  /// </summary>
  private void DrawingViewportLayout_InitializeScene(object sender, System.EventArgs e)
  {
    try
    {
      // Unsubscribing first makes set-up run once, so later renders do not add the entities again.
      DrawingViewportLayout.ContentRendered -= DrawingViewportLayout_InitializeScene;
      // A DataContext of another type makes this cast throw, and a null DataContext fails at the
      // Is3D read. The catch below logs both.
      SpliceConfigurationViewModel viewModel = (SpliceConfigurationViewModel)DataContext;

      if(viewModel.Is3D)
      {
        DrawingViewportLayout.SetView(devDept.Eyeshot.viewType.Axonometric);
        DrawingViewportLayout.ActiveViewport.Camera.ProjectionMode = devDept.Eyeshot.projectionType.Perspective;
      }
      else
      {
        DrawingViewportLayout.SetView(devDept.Eyeshot.viewType.Top);
        DrawingViewportLayout.ActiveViewport.Camera.ProjectionMode = devDept.Eyeshot.projectionType.Parallel;
      }

      DrawingViewportLayout.ActiveViewport.DisplayMode = devDept.Eyeshot.displayType.Flat;

      DrawingViewportLayout.ActionMode = devDept.Eyeshot.actionType.None;
      DrawingViewportLayout.AskForAntiAliasing = true;
      DrawingViewportLayout.AntiAliasing = true;
      DrawingViewportLayout.AdjustNearAndFarPlanes();


      // The check prevents adding the same line-type name twice if a DASHDOT line type is already
      // registered.
      if(!DrawingViewportLayout.LineTypes.Contains("DASHDOT"))
        DrawingViewportLayout.LineTypes.Add("DASHDOT", LineTypeCatalog.ScalePattern(LineTypeCatalog.DefinitionFor(CadLineType.DashDot).Pattern, 1f));


      // A null or empty entity list leaves the viewport empty and skips the fit.
      if((viewModel.Entities != null) && (viewModel.Entities.Count > 0))
      {
        DrawingViewportLayout.Entities.AddRange(viewModel.Entities);
        DrawingViewportLayout.Invalidate();
        DrawingViewportLayout.ZoomFit();
      }
    }
    catch(System.Exception ex)
    {
      _errorLogger.Catch2(ex, true);
    }
  }
  #endregion
}
