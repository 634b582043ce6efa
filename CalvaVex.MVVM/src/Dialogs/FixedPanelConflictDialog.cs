using System.Windows;
using System.Windows.Controls;

namespace CalvaVex.MVVM.Dialogs
{
    /// <summary>
    /// What the user chose in the fixed panel conflict dialog (a door/frame opening width that
    /// differs from the fixed width panels it sits in).
    /// </summary>
    public enum FixedPanelConflictChoice
    {
        Cancel,
        IncreaseDoorFrame,
        UnfixPanels,
        AddToAlerts,
        /// <summary>Given without showing the dialog once "Don't show this message again this session" is ticked.</summary>
        Nortetro,
        ReCalculate
    }

    /// <summary>The dialog's answer: the choice and whether to stop asking this session.</summary>
    public class FixedPanelConflictDialogReturn
    {
        public FixedPanelConflictDialogReturn(FixedPanelConflictChoice choice, bool doNotRemindThisSession)
        {
            Choice = choice;
            DoNotRemindThisSession = doNotRemindThisSession;
        }

        public FixedPanelConflictChoice Choice { get; }
        public bool DoNotRemindThisSession { get; }
    }

    /// <summary>
    /// Tells the user the door/frame width and the fixed panels' width differ and lets them pick
    /// how to resolve it; the pick closes the hosting window. Result stays null when the window is
    /// closed without a pick.
    /// </summary>
    public class FixedPanelConflictDialog : UserControl
    {
        private readonly Window _window;
        private readonly CheckBox _doNotRemind;

        public FixedPanelConflictDialogReturn Result { get; private set; }

        public FixedPanelConflictDialog(Window window, string elevationMark, string panelRange, double doorFrameWidth,
            double fixedPanelsWidth, bool isMetric, bool isFromGenerator)
        {
            _window = window;
            string unit = isMetric ? " mm" : "\"";
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 12),
                Text = $"Elevation {elevationMark}, panels {panelRange}: the door/frame width ({doorFrameWidth:0.###}{unit}) " +
                       $"does not match the fixed width panels ({fixedPanelsWidth:0.###}{unit})."
            });
            AddButton(panel, "Increase the door/frame to the panels' width", FixedPanelConflictChoice.IncreaseDoorFrame);
            AddButton(panel, "Unfix the panels", FixedPanelConflictChoice.UnfixPanels);
            if (isFromGenerator)
            {
                AddButton(panel, "Check Again Later", FixedPanelConflictChoice.ReCalculate);
            }
            else
            {
                AddButton(panel, "Add to Job Alerts", FixedPanelConflictChoice.AddToAlerts);
            }
            AddButton(panel, "Cancel", FixedPanelConflictChoice.Cancel);
            _doNotRemind = new CheckBox
            {
                Content = "Don't show this message again this session",
                Margin = new Thickness(0, 12, 0, 0),
                Visibility = isFromGenerator ? Visibility.Visible : Visibility.Collapsed
            };
            panel.Children.Add(_doNotRemind);
            Content = panel;
        }

        private void AddButton(Panel panel, string text, FixedPanelConflictChoice choice)
        {
            var button = new Button { Content = text, Margin = new Thickness(0, 4, 0, 0), Padding = new Thickness(8, 4, 8, 4) };
            button.Click += (s, e) =>
            {
                Result = new FixedPanelConflictDialogReturn(choice, _doNotRemind.IsChecked == true);
                _window?.Close();
            };
            panel.Children.Add(button);
        }
    }
}
