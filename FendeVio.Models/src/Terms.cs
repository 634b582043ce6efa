/*
 * Records when the user agreed, null if no date is set.
 */
namespace FendeVio.Models

{
    public class Terms
    {
        public DateTime? DateUserAgreed { get; set; }
    }
}
