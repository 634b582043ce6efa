namespace FendeVio.Models
{
    /// <summary>
    /// How a cut list line came about or was changed: generated from the elevations, edited, added
    /// or removed by hand, or left out.
    /// </summary>
    public enum CutListItemState
    {
        Default = 0,
        Generated = 1,
        Modified = 2,
        Added = 3,
        Deleted = 4,
        New = 6,
        NewElement = 7,
    }
}
