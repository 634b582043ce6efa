/*
 * Shows a splice prompt as dialog content and records the user's answer. Either button builds an
 * AutomaticSpliceDialogReturn from the choice and the two do-not-ask check boxes, then closes the
 * host window. The window comes from the constructor that takes it; the parameterless constructor
 * leaves _window unset. Callers read Result after the window closes, and it stays null if the
 * window closed without a button click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalvaVex.MVVM.Dialogs
{
    /// <summary>
    /// Interaction logic for AutomaticSpliceDialog.xaml
    /// </summary>
    public partial class AutomaticSpliceDialog : UserControl
    {
        public string Title { get; private set; }
        public string Message { get; private set; }
        public string SectionTitle { get; private set; }
        public string PrimaryOptionDescription { get; private set; }
        public bool AlternateOptionExists { get; private set; }
        public string AlternateOptionDescription { get; private set; }
        public bool ShowIcon { get; private set; }
        public AutomaticSpliceDialogReturn Result { get; private set; }
        private Window _window { get; set;  }

        public AutomaticSpliceDialog()
        {
            InitializeComponent();
        }

        public AutomaticSpliceDialog(Window window)
        {
            InitializeComponent();
            _window = window;
        }

        private void Alternate_Click(object sender, RoutedEventArgs e)
        {
            // Alternate answers false to allowing the splice. A check box in the null state counts
            // as false through GetValueOrDefault.
            this.Result = new AutomaticSpliceDialogReturn(false, DoNotAskAgainCheckBox.IsChecked.GetValueOrDefault(), DoNotAskAgainAutoSpliceSettingForJobCheckBox.IsChecked.GetValueOrDefault());
            _window.Close();
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Confirm answers true to allowing the splice, with the same check box handling as
            // Alternate.
            this.Result = new AutomaticSpliceDialogReturn(true, DoNotAskAgainCheckBox.IsChecked.GetValueOrDefault(), DoNotAskAgainAutoSpliceSettingForJobCheckBox.IsChecked.GetValueOrDefault());
            _window.Close();
        }

        private void Alternate_Button_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        private void Alternate_Button_MouseLeave(object sender, MouseEventArgs e)
        {

        }
    }
    /// <summary>
    /// Carries the answer out of the dialog. The constructor's second argument fills
    /// DoNotShowAgainEver and its third fills DoNotAskAgainForJob.
    /// </summary>
    public class AutomaticSpliceDialogReturn
    {
        public AutomaticSpliceDialogReturn(bool allowAutomaticSplice, bool doNotShowAgain, bool allowAutomaticSplicesForJob)
        {
            AllowAutomaticSplice = allowAutomaticSplice;
            DoNotShowAgainEver = doNotShowAgain;
            DoNotAskAgainForJob = allowAutomaticSplicesForJob;
        }
        public bool AllowAutomaticSplice { get; set; }
        public bool DoNotAskAgainForJob { get; set; }
        public bool DoNotShowAgainEver { get; set; }
    }
}
