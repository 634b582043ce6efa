/*
 * Each of the three buttons stores a ZeroProfileChoice in Result and then closes the Window passed
 * to the constructor, if one was given.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.UI.Main.UI.DoorLeaves;

/// <summary>
/// Interaction logic for ZeroProfileDialog.xaml
/// </summary>
public partial class ZeroProfileDialog : UserControl
{
    private Window _window;

    /// <summary>
    /// Starts as DoNothing, so closing the window without pressing any button leaves Result as
    /// DoNothing.
    /// </summary>
    public ZeroProfileChoice Result { get; private set; } = ZeroProfileChoice.DoNothing;

    public ZeroProfileDialog()
    {
        InitializeComponent();
    }

    public ZeroProfileDialog(Window window) : this()
    {
        _window = window;
    }

    private void StilesOnly_Click(object sender, RoutedEventArgs e)
    {
        Result = ZeroProfileChoice.StilesOnly;
        // With the parameterless constructor _window is null, so the choice is stored but no
        // window closes.
        _window?.Close();
    }

    private void AllSides_Click(object sender, RoutedEventArgs e)
    {
        Result = ZeroProfileChoice.AllSides;
        _window?.Close();
    }

    private void DoNothing_Click(object sender, RoutedEventArgs e)
    {
        Result = ZeroProfileChoice.DoNothing;
        _window?.Close();
    }
}
