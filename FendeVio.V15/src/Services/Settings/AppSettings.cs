/*
 * Application settings holder. AcceptedEULA records whether the license agreement was accepted and
 * defaults to false.
 */
namespace FendeVio.Services.Settings
{
    public class AppSettings
    {
        public bool AcceptedEULA { get; set; }
    }
}
