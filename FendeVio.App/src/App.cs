namespace FendeVio.App {
    public partial class App : System.Windows.Application, System.Windows.Markup.IComponentConnector {
        private bool _contentLoaded;
        public App() {
            System.Windows.Application.ResourceAssembly = typeof(App).Assembly;
            InitializeComponent();

            // Prevent the main window from displaying
            var mainWindow = new System.Windows.Window();
            mainWindow.Visibility = System.Windows.Visibility.Hidden;
        }
        public static void EnsureApplicationResources() {
            if (System.Windows.Application.Current == null) {
                // create the Application object
                new App();
            }
        }
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/FendeVio.App;component/app.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            this._contentLoaded = true;
        }
    }
}
