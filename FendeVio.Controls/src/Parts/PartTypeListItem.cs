/*
 * Holds one part type name as a row in the part type grids.
 */
namespace FendeVio.Controls.Parts
{
    public class PartTypeListItem
    {
        public string PartType { get; set; }
    }
}
