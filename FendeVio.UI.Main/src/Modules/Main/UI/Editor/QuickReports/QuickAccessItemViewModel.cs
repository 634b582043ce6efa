using FendeVio.Models;
using FendeVio.UI.Main.Reports;
using Prism.Mvvm;

namespace FendeVio.Modules.Main.UI.Editor.QuickReports
{
    /// <summary>
    /// One report, export or view in the reports side panel; favourites are kept by
    /// <see cref="UniqueId"/> in their saved order.
    /// </summary>
    public class QuickAccessItemViewModel : BindableBase
    {
        private bool _isFavorite;
        private int _favoriteOrder = int.MaxValue;

        public QuickAccessItemType ItemType { get; set; }

        /// <summary>"Report:n", "Export:id" or "View:id".</summary>
        public string UniqueId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Shortcut { get; set; }

        /// <summary>The report a report item opens; null for exports and views.</summary>
        public CalvobexReport? ReportId { get; set; }

        public bool CanExport { get; set; }

        public bool CanPrint { get; set; }

        public bool IsElevationReport { get; set; }

        public bool IsFavorite
        {
            get => _isFavorite;
            set => SetProperty(ref _isFavorite, value);
        }

        public int FavoriteOrder
        {
            get => _favoriteOrder;
            set => SetProperty(ref _favoriteOrder, value);
        }
    }
}
