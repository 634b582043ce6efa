using CalvaVex.MVVM.Controls;
using System.Windows;

namespace FendeVio.App.Views.Main;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        // Installed after InitializeComponent so the fix sees the fully built window.
        WindowChromeMaximizeFix.Install(this);
    }
}
