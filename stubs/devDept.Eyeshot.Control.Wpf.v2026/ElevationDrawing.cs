// Stand-in for devDept Eyeshot (devDept.Eyeshot.Control): only the members the editor's elevation
// drawing view calls. Toolbars and buttons are plain data; nothing is drawn, so no button is clicked.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using devDept.Geometry;

namespace devDept.Eyeshot.Control
{
    public enum modifierKeys { None, Shift, Ctrl, Alt }

    public partial class MouseButton
    {
        public MouseButton() { }

        public MouseButton(mouseButtonsZPR button, modifierKeys modifier)
        {
            Button = button;
            Modifier = modifier;
        }

        public modifierKeys Modifier { get; set; }
    }

    public partial class ToolBarButton
    {
        public enum styleType { PushButton, ToggleButton, Separator }

        public ToolBarButton() { }

        public ToolBarButton(ImageSource image, string name, string toolTipText, styleType style, bool visible)
        {
            Image = image;
            Name = name;
            ToolTipText = toolTipText;
            Style = style;
            Visible = visible;
        }

        public ImageSource Image { get; set; }
        public string Name { get; set; }
        public styleType Style { get; set; }
        public bool Visible { get; set; } = true;

        /// <summary>Whether a toggle button is down.</summary>
        public bool Pushed { get; set; }

        public event EventHandler Click;
    }

    public class ZoomFitToolBarButton : ToolBarButton { }

    public class ZoomWindowToolBarButton : ToolBarButton { }

    public class ZoomToolBarButton : ToolBarButton { }

    /// <summary>The buttons of a toolbar.</summary>
    public class ToolBarButtonList : List<ToolBarButton>
    {
        public ToolBarButtonList(ToolBar owner, IEnumerable<ToolBarButton> buttons) : base(buttons)
        {
            Owner = owner;
        }

        public ToolBar Owner { get; }
    }

    public partial class ToolBar
    {
        public enum positionType { HorizontalTopLeft, HorizontalTopCenter, HorizontalTopRight, HorizontalBottomLeft, HorizontalBottomCenter, HorizontalBottomRight, VerticalTopLeft, VerticalTopRight }

        public positionType Position { get; set; }
    }

    public partial class Camera
    {
        /// <summary>Where the camera stands.</summary>
        public Point3D Location { get; set; } = new();
    }

    public partial class Viewport
    {
        /// <summary>Panning and the button that drives it.</summary>
        public RotateSettings Pan { get; } = new();

        /// <summary>The toolbars drawn over this view.</summary>
        public List<ToolBar> ToolBars { get; } = new();
    }

    public partial class Workspace
    {
        /// <summary>The active view's first toolbar.</summary>
        public ToolBar ToolBar => ActiveViewport?.ToolBars.FirstOrDefault();
    }
}
