namespace FendeVio.Models
{
    /// <summary>
    /// As a record, two HandingOptions are equal when all five values match.
    /// </summary>
    public record HandingOption(
        string Acronym, 
        string Description, 
        Hand Hand, 
        Swing Swing, 
        ActiveLeaf ActiveLeaf);
}
