/// <summary>
/// Holds a view-name constant whose value equals its own field name.
/// </summary>
public static class ViewNameConstants
{
    public const string EntranceBuilderView = "EntranceBuilderView";
}
