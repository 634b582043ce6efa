/*
 * Pairs a glass type name with its numeric Id.
 */
namespace FendeVio.Entities
{
    public class GlassType
    {
        public int Id { get; set; }
        public string TypeName { get; set; }
    }
}
