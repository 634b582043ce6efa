namespace FendeVio.Core.Entrances
{
    /// <summary>
    /// Which part of an entrance is being edited: frame alone, leaf alone or the whole entrance.
    /// </summary>
    public enum EntranceEditorMode
    {
        Frame,
        Leaf,
        Entrance,
        // Members the screens use (how the entrance editor was opened).
        Drag3D,
        ReadOnly,
        PredefinedCatalog,
        Doors,
    }
}
