/*
 * Display row for a panel adjustment command: next to the name, id, value and an optional fill
 * label that defaults to empty, the panel numbers become one comma-separated string, so [1, 3, 4]
 * shows as "1,3,4".
 */
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel
{
    public class PanelAdjustmentCommandListItem
    {
        public PanelAdjustmentCommandListItem(string commandName, string id, IEnumerable<int> panelList, double value, string fillLabel = "")
        {
            CommandName = commandName;
            Id = id;
            Panels = string.Join(",", panelList);
            Value = value;
            FillLabel = fillLabel;
        }
        
        public string Id { get; set; }
        public string CommandName { get; set; }
        public double Value { get; set; }
        public string Panels { get; set; }
        public string FillLabel { get; set; }
    }
}
