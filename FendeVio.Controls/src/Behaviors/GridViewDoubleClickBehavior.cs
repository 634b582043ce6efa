/*
 * Runs a bound command when a row of a RadGridView is double-clicked, and passes that row's data
 * item as the command parameter. Attaching subscribes to the grid's MouseDoubleClick event. The
 * handler climbs from the clicked element to its GridViewRow, so clicks on headers or empty space
 * do nothing.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace FendeVio.Controls.Behaviors
{
    public class GridViewDoubleClickBehavior : Behavior<RadGridView>
    {
        /// <summary>
        /// Defaults to null, and while no command is set every double-click is ignored.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(GridViewDoubleClickBehavior),
              new PropertyMetadata(null));

        private RadGridView Grid
        {
            get { return AssociatedObject; }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            SubscribeToEvents();
        }

        private void SubscribeToEvents()
        {
            Grid.MouseDoubleClick += new MouseButtonEventHandler(Grid_MouseDoubleClick);
        }

        public ICommand Command 
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var originalSource = e.OriginalSource as FrameworkElement;
            if (originalSource != null)
            {
                // Walks up from the element that was actually hit, and gives null when the click
                // landed outside any row.
                var row = originalSource.ParentOfType<GridViewRow>();
                if (row != null && Command != null)
                {
                    Command.Execute(row.DataContext);
                }
            }
        }
    }
}
