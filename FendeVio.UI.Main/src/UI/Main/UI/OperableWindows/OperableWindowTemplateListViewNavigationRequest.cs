/*
 * Carries the picker mode that the template list should use after navigation.
 */
using FendeVio.UI.Common.UI;

namespace FendeVio.UI.Main.UI.OperableWindows;

public class OperableWindowTemplateListViewNavigationRequest(PickerMode pickerMode)
{
    public PickerMode PickerMode { get; set; } = pickerMode;
}
