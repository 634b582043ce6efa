namespace FendeVio.Entities
{
    /// <summary>
    /// Values of AssemblyCut.Visibility: -1 (the default) is a visible cut; 1 is a cut the user
    /// excluded, drawn dashed; 0 is a cut taken up by a T-joint or mitre, which is neither drawn
    /// nor sent to the cut list.
    /// </summary>
    public static class AssemblyCutVisibility
    {
        public const short Visible = -1;
        public const short InvisibleTjMitre = 0;
    }
}
