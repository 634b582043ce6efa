/*
 * Code-behind for the glass type editor. Enter clicks the AddGlassType button when it is enabled.
 * A committed grid row edit, a user colour pick or a colour clear on a row each hand that row's
 * GlassTypeViewModel to AddGlassTypeViewModel.UpdateGlassType on the DataContext. Handlers stop
 * early when there is no DataContext.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using ColorPickerLib.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace FendeVio.Modules.Main.UI.Glass
{
    /// <summary>
    /// Interaction logic for AddGlassTypeView.xaml
    /// </summary>
    public partial class AddGlassTypeView : UserControl
    {
        public AddGlassTypeView()
        {
            InitializeComponent();
        }

        #region EventHandlers

        private void AddGlassType_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (AddGlassType.IsEnabled)
                {
                    var peer = new ButtonAutomationPeer(AddGlassType);
                    var invokeProv = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                    invokeProv?.Invoke();
                }
            }
        }

        private void RadGridView_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
        {
            if (DataContext == null) return;

            // Cancelled edits are ignored; inserted rows and edits to existing rows are both
            // passed to the view model here.
            if (e.EditAction == GridViewEditAction.Cancel) return;

            // If the operation was a new row being added or an existing row being edited
            if (e.EditOperationType == GridViewEditOperationType.Insert
                || e.EditOperationType == GridViewEditOperationType.Edit)
            {
                // Rows must be GlassTypeViewModel instances; any other row object makes this cast
                // throw.
                GlassTypeViewModel newGlassType = (GlassTypeViewModel)e.NewData;

                ((AddGlassTypeViewModel)DataContext).UpdateGlassType(newGlassType);
            }
        }

        private void ColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            if (DataContext == null) return;
            // A change that leaves the colour the same is not sent on.
            if (e.OldValue == e.NewValue) return;

            if (sender is ColorPicker cp)
            {
                // Changes made while the picker has neither keyboard focus nor the mouse over it,
                // such as values pushed in by data binding, are ignored, so only user picks reach
                // UpdateGlassType.
                if (!cp.IsKeyboardFocusWithin && !cp.IsMouseOver)
                {
                    return;
                }

                if (cp.DataContext is GlassTypeViewModel glassType)
                {
                    ((AddGlassTypeViewModel)DataContext).UpdateGlassType(glassType);
                }
            }
        }

        private void ClearColor_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                // The button's Tag carries the row whose colour is cleared; unlike the other
                // handlers, this one changes the row itself before passing it on.
                if (btn.Tag is GlassTypeViewModel glassType)
                {
                    // null it explicitly
                    glassType.DisplayColor = null;

                    if (DataContext is AddGlassTypeViewModel vm)
                        vm.UpdateGlassType(glassType);
                }
            }
        }

        #endregion

    }
}
