namespace FendeVio.Entities
{
    /// <summary>
    /// Values shared by the priced items of a job. A glazing labor line without a stored labor code is
    /// priced at the average code of the glass labor scale (1 easy, 2 average, 3 and up harder).
    /// </summary>
    public static class Priceable
    {
        public const short LABORCODE_AVERAGE = 2;
    }
}
