/*
 * Code-behind for a user control whose constructor loads its XAML-defined content. Its
 * data-context change handler reads the old and new values.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Controls.ToolTabs
{
    /// <summary>
    /// Interaction logic for EntrancesToolTabView.xaml
    /// </summary>
    public partial class EntrancesToolTabView : UserControl
    {
        public EntrancesToolTabView()
        {
            InitializeComponent();
        }

        #region Event Handlers

        /// <summary>
        /// The previous and new data contexts come from the event arguments, and either may be
        /// null.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldVal = e.OldValue;
            var newVal = e.NewValue;
        }
        #endregion
    }
}
