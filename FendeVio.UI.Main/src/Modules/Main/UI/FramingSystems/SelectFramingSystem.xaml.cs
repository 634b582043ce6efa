using System.Windows;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
  /// <summary>
  /// Interaction logic for SelectFramingSystem.xaml
  /// </summary>
  public partial class SelectFramingSystem : Window
  {
    public SelectFramingSystem()
    {
      // Loads the XAML markup defined for this window.
      InitializeComponent();
    }
  }
}
