/*
 * Records a panel chosen for an elevation within a job, with its quantity and length adjustment.
 */
namespace FendeVio.Entities
{
    public class SelectedPanel
    {
        public int JobId { get; set; }
        public int ElevationId { get; set; }
        public int PartId { get; set; }
        public string CommandName { get; set; }
        public int Index { get; set; }

        public string UniqueCommandKey
        {
            get
            {
                // Joins the three values with no separator: ElevationId 12, CommandName "Head" and
                // Index 3 give "12Head3"; JobId and PartId are not part of the key.
                return $"{ElevationId}{CommandName}{Index}";
            }
        }

        public short PanelNumber { get; set; }
        public int Quantity { get; set; }
        public float LengthAdjustment { get; set; }
    }
}
