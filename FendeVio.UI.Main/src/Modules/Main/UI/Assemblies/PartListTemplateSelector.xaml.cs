/*
 * Holds a part lookup item that copies its part's number into a bindable property, and a template
 * selector that leaves template choice to the default DataTemplateSelector.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Assemblies;

public class PartListLookupItem : Prism.Mvvm.BindableBase
{
    private string _partNumber;
    private Models.Part _part;

    public PartListLookupItem(Models.Part part)
    {
        // A null part is rejected here, before the Part setter reads its part number.
        Part = part ?? throw new ArgumentNullException(nameof(part));
    }

    public string PartNumber
    {
        get => _partNumber;
        set => SetProperty(ref _partNumber, value);
    }

    public Models.Part Part
    {
        get => _part;
        set
        {
            SetProperty(ref _part, value);
            // Runs on every set of Part, so PartNumber follows the new part.
            PartNumber = _part.PartNumber;
        }
    }

}// End of class PartListLookupItem

public class PartListTemplateSelector : DataTemplateSelector
{
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        return base.SelectTemplate(item, container);
    }

}// End of class PartListTemplateSelector
