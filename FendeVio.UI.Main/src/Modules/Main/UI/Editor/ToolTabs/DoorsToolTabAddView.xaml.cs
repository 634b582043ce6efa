/*
 * Code-behind for the doors add tab, whose grid filter handler picks each column's first default
 * filter operator.
 */
using System.Linq;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs;

public partial class DoorsToolTabAddView : UserControl
{
    public DoorsToolTabAddView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Contains wins when offered, then IsEqualTo. If neither is available, DefaultOperator1 keeps
    /// the grid's own default.
    /// </summary>
    private void OnFilterOperatorsLoading(object sender, FilterOperatorsLoadingEventArgs args)
    {
        if (args.AvailableOperators.Contains(FilterOperator.Contains))
        {
            args.DefaultOperator1 = FilterOperator.Contains;
            return;
        }

        if (args.AvailableOperators.Contains(FilterOperator.IsEqualTo))
        {
            args.DefaultOperator1 = FilterOperator.IsEqualTo;
        }
    }
}
