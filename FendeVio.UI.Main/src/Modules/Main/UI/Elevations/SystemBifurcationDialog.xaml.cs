using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Elevations
{
    /// <summary>The choice made in <see cref="SystemBifurcationDialog"/>.</summary>
    public class SystemBifurcationResult
    {
        /// <summary>True: make a new copy of the system; false: use the copy the job already holds.</summary>
        public bool CreateNewSystem { get; set; }

        /// <summary>Whether the choice is kept and the question not asked again.</summary>
        public bool MakeThisDefault { get; set; }
    }

    /// <summary>
    /// Asks whether a catalog system the job already holds a copy of gets a new copy or shares the
    /// existing one. <see cref="Result"/> stays null when the dialog is cancelled or closed.
    /// </summary>
    public partial class SystemBifurcationDialog : UserControl
    {
        public static readonly DependencyProperty SystemDescriptionProperty =
            DependencyProperty.Register(nameof(SystemDescription), typeof(string), typeof(SystemBifurcationDialog));

        private readonly Window _window;

        public SystemBifurcationDialog(Window window)
        {
            _window = window;
            InitializeComponent();
        }

        public string SystemDescription
        {
            get => (string)GetValue(SystemDescriptionProperty);
            set => SetValue(SystemDescriptionProperty, value);
        }

        public SystemBifurcationResult Result { get; private set; }

        private void CreateNewButton_Click(object sender, RoutedEventArgs e) => Close(true);

        private void UseExistingButton_Click(object sender, RoutedEventArgs e) => Close(false);

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Result = null;
            _window.DialogResult = false;
        }

        private void Close(bool createNewSystem)
        {
            Result = new SystemBifurcationResult
            {
                CreateNewSystem = createNewSystem,
                MakeThisDefault = MakeDefaultCheckBox.IsChecked == true,
            };
            _window.DialogResult = true;
        }
    }
}
