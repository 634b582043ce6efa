/*
 * Plain holder pairing a short error title with its detail text.
 */
namespace FendeVio.Data.Services.ApiErrors
{
    public class ErrorDetails 
    {
        public string Title { get; set; }
        public string Detail { get; set; }
    }
}
