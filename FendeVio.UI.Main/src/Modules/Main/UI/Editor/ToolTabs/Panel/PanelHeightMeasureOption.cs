namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel;

/// <summary>One choice of how the panel height is entered, with the text the picker shows.</summary>
public sealed class PanelHeightMeasureOption
{
    public PanelHeightMeasureOption(PanelHeightMeasure value, string label)
    {
        Value = value;
        Label = label;
    }

    public PanelHeightMeasure Value { get; }

    public string Label { get; }

    public override string ToString() => Label;
}
