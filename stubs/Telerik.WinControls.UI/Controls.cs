// Stand-in for Telerik UI for WinForms (Telerik.WinControls.UI): only the members this tree calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Telerik.WinControls;

namespace Telerik.WinControls.UI
{
    /// <summary>A menu entry of a split button.</summary>
    public class RadMenuItem : RadItem
    {
    }

    /// <summary>The items of a drop-down button.</summary>
    public class RadItemOwnerCollection : List<RadItem>
    {
        private readonly ContextMenuStrip menu;

        internal RadItemOwnerCollection(ContextMenuStrip menu)
        {
            this.menu = menu;
        }

        public new void Add(RadItem item)
        {
            base.Add(item);
            menu.Items.Add(item);
        }

        public new void AddRange(IEnumerable<RadItem> items)
        {
            foreach (RadItem item in items)
            {
                Add(item);
            }
        }
    }

    /// <summary>A button that drops down its menu items when clicked: a WinForms Button underneath.</summary>
    public class RadSplitButton : Button, ISupportInitialize
    {
        private readonly ContextMenuStrip menu = new ContextMenuStrip();

        public RadSplitButton()
        {
            Items = new RadItemOwnerCollection(menu);
        }

        public RadItemOwnerCollection Items { get; }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            menu.Show(this, 0, Height);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                menu.Dispose();
            }
            base.Dispose(disposing);
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    /// <summary>The element of a spin editor: the switches the tree sets and its key events.</summary>
    public class RadSpinEditorElement
    {
        public bool ShowUpDownButtons { get; set; } = true;

        public bool InterceptArrowKeys { get; set; } = true;

        public bool EnableMouseWheel { get; set; } = true;

        public event KeyEventHandler KeyDown;

        public void OnKeyDown(KeyEventArgs e)
        {
            KeyDown?.Invoke(this, e);
        }
    }
}

namespace Telerik.WinControls.UI.Data
{
    /// <summary>Lists an enum's values as Value/Description pairs for a combo box column.</summary>
    public class EnumBinder : Component
    {
        public Type Source { get; set; }

        public object Target { get; set; }

        public IList<EnumDescriptor> Items
        {
            get
            {
                List<EnumDescriptor> items = new List<EnumDescriptor>();
                if (Source != null)
                {
                    foreach (object value in Enum.GetValues(Source))
                    {
                        items.Add(new EnumDescriptor(value, value.ToString()));
                    }
                }
                return items;
            }
        }
    }

    public class EnumDescriptor
    {
        public EnumDescriptor(object value, string description)
        {
            Value = value;
            Description = description;
        }

        public object Value { get; }

        public string Description { get; }
    }
}
