/*
 * Carries typed part-number text through a routed event, and lets a handler report back whether it
 * added that part.
 */
using System.Windows;

namespace FendeVio.Modules.Main.Controls;

public class AddingNewPartEventArgs : RoutedEventArgs
{
    public AddingNewPartEventArgs(RoutedEvent routedEvent, object source, string partNumber)
        : base(routedEvent, source)
    {
        PartNumber = partNumber;
    }

    public string PartNumber { get; }

    public bool PartWasAdded { get; set; }
}
