namespace FendeVio.Entities
{
    /// <summary>
    /// Component type ids of the four horizontal kinds, as Nortetro gives them to a MetaHorizontal
    /// (3: Horizontal, 104: Horizontal 2, 105: Horizontal 3, 106: Horizontal 4).
    /// </summary>
    public enum Components
    {
        Type1Horizontal = 3,
        Type2Horizontal = 104,
        Type3Horizontal = 105,
        Type4Horizontal = 106
    }
}
