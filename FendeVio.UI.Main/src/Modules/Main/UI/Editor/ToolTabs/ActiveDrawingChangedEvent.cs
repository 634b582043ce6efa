using Prism.Events;
using FendeVio.Modules.Main.UI.Cad;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs;

/// <summary>
/// Published when the active drawing viewport changes; the drawing view model may be null.
/// </summary>
public class ActiveDrawingChangedEvent : PubSubEvent<ActiveDrawingChangedEventArgs>
{
}
public class ActiveDrawingChangedEventArgs
{
    public DrawingViewportLayout DesignControl;
    public ElevationDrawingViewModel? ElevationDrawingViewModel { get; }

    public ActiveDrawingChangedEventArgs(DrawingViewportLayout designControl, ElevationDrawingViewModel? elevationDrawingViewModel)
    {
        DesignControl = designControl;
        ElevationDrawingViewModel = elevationDrawingViewModel;
    }
}
