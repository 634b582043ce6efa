/*
 * Code-behind that closes the handing and active-leaf drop-downs as soon as the user picks an
 * entry from their lists.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.Controls;

public partial class DoorHandingSelector : UserControl
{
    public DoorHandingSelector()
    {
        InitializeComponent();
    }

    private void HandingOptionsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only an added item closes it, so a pure deselection leaves the drop-down open.
        if (e.AddedItems.Count > 0)
            HandingDropDown.IsOpen = false;
    }

    private void ActiveLeafOptionsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.AddedItems.Count > 0)
            ActiveLeafDropDown.IsOpen = false;
    }
}
