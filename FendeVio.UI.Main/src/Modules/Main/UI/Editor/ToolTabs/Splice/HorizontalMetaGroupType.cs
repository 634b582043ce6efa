namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Splice;

/// <summary>
/// The continuous run a head/sill splice cuts, stored in the splice command's Selection
/// (sill 0 and head 1, as the receptor splices store their side).
/// </summary>
public enum HorizontalMetaGroupType
{
    ContinuousSill = 0,
    ContinuousHead = 1,
}
