/*
 * Marks a class with the name of the tool tab it belongs to, readable through ToolTabName.
 */
using System;
using Prism.Events;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs {
    [AttributeUsage(AttributeTargets.Class)]
    public class ToolTab : Attribute
    {
        public string ToolTabName { get; }

        public ToolTab(string toolTabName)
        {
            ToolTabName = toolTabName;
        }
    }
}
