/*
 * Code-behind for the settings dock that forwards button clicks to the SettingsDockViewModel held
 * in DataContext, and gives text boxes select-all behaviour. Each forwarding handler does nothing
 * when DataContext is not that view model, so clicks before binding are ignored.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Settings
{
    public partial class SettingsDockView : UserControl
    {
        public SettingsDockView()
        {
            InitializeComponent();
        }

        private void Image_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void Add_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is SettingsDockViewModel vm)
                vm.BeginAddPersonal();
        }

        private void Edit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is SettingsDockViewModel vm)
                vm.BeginRename();
        }

        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is SettingsDockViewModel vm)
                vm.CancelAddEdit();
        }

        private void Restore_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!(DataContext is SettingsDockViewModel vm))
                return;

            // Checking CanExecute first means a click while restore is unavailable does nothing
            // instead of running the command anyway.
            if (!vm.RestoreCommand.CanExecute())
                return;

            vm.RestoreCommand.Execute();
        }

        private void BuiltInProfiles_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!(sender is Button btn) || btn.ContextMenu == null)
                return;
            // A ContextMenu sits outside the button's visual tree and does not inherit its
            // DataContext, so copying it lets the menu's bindings reach the view model.
            btn.ContextMenu.DataContext = DataContext;
            // The menu is anchored above the button and opened in code, because a left click does
            // not open a ContextMenu by itself.
            btn.ContextMenu.PlacementTarget = btn;
            btn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            btn.ContextMenu.IsOpen = true;
        }

        private void Select_All_Handler(object sender, System.Windows.RoutedEventArgs e)
        {
            // Senders that are not TextBoxes are ignored rather than throwing.
            var textBox = sender as TextBox;
            if (textBox is not null)
                textBox.SelectAll();
        }

        private void Select_All_Text_Double_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var textBox = sender as TextBox;
            if(textBox is not null)
                textBox.SelectAll();
        }
    }
}
