/*
 * Code-behind for the operable window template grid; it saves a row through the view model when a
 * cell edit is committed with changed data.
 */
using Prism.Events;
using Prism.Ioc;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.UI.Main.UI.OperableWindows;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.OperableWindows
{
    /// <summary>
    /// Interaction logic for OperableWindowToolTabView.xaml
    /// </summary>
    public partial class OperableWindowToolTabView : UserControl
    {
        public OperableWindowToolTabView()
        {
            InitializeComponent();
        }

        private void RadGridView_CellEditEnded(object sender, Telerik.Windows.Controls.GridViewCellEditEndedEventArgs args)
        {
            if (args.EditAction != Telerik.Windows.Controls.GridView.GridViewEditAction.Commit)
                return;

            if (args.OldData == args.NewData)
                return;

            if (DataContext == null)
                return;

            // Both casts throw if the view or the row is bound to a different type. The edited row
            // itself is what SaveCommand receives.
            var dataContext = (OperableWindowToolTabViewModel)DataContext;
            var updatedObj = (OperableWindowTemplateViewModel)args.Cell.DataContext;

            dataContext.SaveCommand.Execute(updatedObj);
        }
    }
}
