/*
 * One labor entry for an elevation in a job: labor code and minutes.
 */
namespace FendeVio.Entities
{
    public class GlazingLaborLineItem
    {
        public int Id { get; set; }
        public int JobId { get; set; }
        public int ElevationId { get; set; }
        public short LaborCode { get; set; }
        public float Minutes { get; set; }
    }
}
