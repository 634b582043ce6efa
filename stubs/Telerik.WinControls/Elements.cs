// Stand-in for Telerik UI for WinForms (Telerik.WinControls): only the members this tree calls.
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    public enum ElementVisibility
    {
        Visible,
        Hidden,
        Collapsed
    }

    public enum ValueResetFlags
    {
        None = 0,
        Local = 1,
        All = 0xFF
    }

    /// <summary>Names a styleable value of an element.</summary>
    public sealed class RadProperty
    {
        public RadProperty(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>A painted part of a control whose font and colour can be set and reset.</summary>
    public class VisualElement
    {
        public static readonly RadProperty FontProperty = new RadProperty("Font");
        public static readonly RadProperty ForeColorProperty = new RadProperty("ForeColor");
        public static readonly RadProperty CustomFontStyleProperty = new RadProperty("CustomFontStyle");

        private Font font;
        private Color foreColor;

        public VisualElement(Font defaultFont, Color defaultForeColor)
        {
            DefaultFont = defaultFont;
            DefaultForeColor = defaultForeColor;
        }

        public Font DefaultFont { get; }

        public Color DefaultForeColor { get; }

        /// <summary>True once Font was set and not reset.</summary>
        public bool FontIsSet => font != null;

        /// <summary>True once ForeColor was set and not reset.</summary>
        public bool ForeColorIsSet => !foreColor.IsEmpty;

        public Font Font
        {
            get => font ?? DefaultFont;
            set => font = value;
        }

        public Color ForeColor
        {
            get => foreColor.IsEmpty ? DefaultForeColor : foreColor;
            set => foreColor = value;
        }

        public void ResetValue(RadProperty property, ValueResetFlags flags)
        {
            if (property == FontProperty || property == CustomFontStyleProperty)
            {
                font = null;
            }
            else if (property == ForeColorProperty)
            {
                foreColor = Color.Empty;
            }
        }
    }

    /// <summary>An item of a menu or drop-down button; a menu item of WinForms underneath.</summary>
    public class RadItem : ToolStripMenuItem
    {
        private ElementVisibility visibility;

        public ElementVisibility Visibility
        {
            get => visibility;
            set
            {
                visibility = value;
                Available = value == ElementVisibility.Visible;
            }
        }

        public bool UseCompatibleTextRendering { get; set; }
    }
}
