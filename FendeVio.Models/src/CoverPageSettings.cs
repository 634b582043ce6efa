/*
 * CoverPageSettings holds the available cover page profiles and the one chosen as the default.
 */
namespace FendeVio.Models
{
    public class CoverPageSettings
    {
        public CoverPageSettings()
        {
            // Only the profile list is created here, so DefaultCoverPage starts null.
            CoverPageProfiles = new List<CoverPageProfile>();
        }

        public CoverPageProfile DefaultCoverPage { get; set; }

        public List<CoverPageProfile> CoverPageProfiles { get; set; }
    }
}
