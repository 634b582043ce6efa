using System.Collections.Generic;

namespace FendeVio.Models
{
    public class QuickReportsSettings : MongoModel
    {
        /// <summary>
        /// Every collection starts empty so a new settings document never holds nulls.
        /// </summary>
        public QuickReportsSettings()
        {
            FavoriteReportIds = new List<int>();
            FavoriteReportOrder = new Dictionary<string, int>();
            FavoriteItemIds = new List<string>();
            FavoriteItemOrder = new Dictionary<string, int>();
        }

        /// <summary>
        /// Favorited QuickReports identified by their reportId.
        /// </summary>
        public List<int> FavoriteReportIds { get; set; }

        /// <summary>
        /// Optional display order for favorited reports, keyed by the report's id string.
        /// </summary>
        public Dictionary<string, int> FavoriteReportOrder { get; set; }

        /// <summary>
        /// Favorited QuickReport items identified by their job item id.
        /// </summary>
        public List<string> FavoriteItemIds { get; set; }

        /// <summary>
        /// Optional display order for favorited report items, keyed by job item id.
        /// </summary>
        public Dictionary<string, int> FavoriteItemOrder { get; set; }
    }
}
