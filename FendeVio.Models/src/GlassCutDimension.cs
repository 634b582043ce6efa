namespace FendeVio.Models
{
    /// <summary>
    /// DeepCopy keeps the runtime type, so copying a subclass such as GableDimension yields that
    /// subclass.
    /// </summary>
    public class GlassCutDimension
    {
        public double Width  { get; set; }
        public double Height { get; set; }

        // MemberwiseClone is a field-by-field copy, and every field here is a double, so a copy
        // shares nothing with the original.
        public GlassCutDimension DeepCopy() => (GlassCutDimension)this.MemberwiseClone();
    }
}
