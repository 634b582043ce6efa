/*
 * Code-behind for the door add view. Its filter handler sets a grid column's first default filter
 * operator to Contains when the column offers it, otherwise to IsEqualTo, and otherwise leaves the
 * control's default.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.Primitives;
using Telerik.Windows.Data;
using FendeVio.Core.Metadata;
using FendeVio.Models;
using FendeVio.Models.SimpleTypes;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Json;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    public partial class DoorsToolTabAddView : UserControl
    {
        public DoorsToolTabAddView()
        {
            InitializeComponent();
        }

        private void OnFilterOperatorsLoading(object sender, FilterOperatorsLoadingEventArgs args)
        {
            // Contains is checked first, so it wins whenever a column offers both operators.
            if (args.AvailableOperators.Contains(FilterOperator.Contains))
            {
                args.DefaultOperator1 = FilterOperator.Contains;
            }
            else if (args.AvailableOperators.Contains(FilterOperator.IsEqualTo))
            {
                args.DefaultOperator1 = FilterOperator.IsEqualTo;
            }
        }
    }
}
