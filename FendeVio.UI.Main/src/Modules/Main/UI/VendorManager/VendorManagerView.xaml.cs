/*
 * Holds the row models for the Vendor Manager list. Each CatalogVendorRowViewModel pairs a catalog
 * vendor with an optional job child vendor and tracks whether its Add button can be used. Its
 * optional quality info turns a VendorConfidenceSummary into five stars for the composite score
 * plus five per category, all built by VendorConfidenceStarRating. The view class itself only
 * loads its XAML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Prism.Mvvm;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.VendorManager
{
    public sealed class CatalogVendorQualityStar
    {
        public CatalogVendorQualityStar(bool isFilled)
        {
            IsFilled = isFilled;
        }

        public bool IsFilled { get; }
    }

    /// <summary>
    /// One category on the Vendor Manager vendor list. <see cref="Stars"/> always holds five
    /// cells; when <p><paramref name="score"/></p> is null every cell is hollow.
    /// </summary>
    public sealed class CatalogVendorQualitySection
    {
        public CatalogVendorQualitySection(string name, double? score)
        {
            Name = name;
            Stars = VendorConfidenceStarRating.CreateStars(score);
        }

        public string Name { get; }

        public IReadOnlyList<CatalogVendorQualityStar> Stars { get; }
    }

    /// <summary>Composite + category rows shown on the Vendor Manager vendor list.</summary>
    public sealed class CatalogVendorQualityInfo
    {
        private CatalogVendorQualityInfo(
            IReadOnlyList<CatalogVendorQualityStar> overallStars,
            IReadOnlyList<CatalogVendorQualitySection> sections)
        {
            OverallStars = overallStars;
            Sections = sections;
        }

        public IReadOnlyList<CatalogVendorQualityStar> OverallStars { get; }

        public IReadOnlyList<CatalogVendorQualitySection> Sections { get; }

        public static CatalogVendorQualityInfo FromSummary(VendorConfidenceSummary summary)
        {
            // Categories are ordered by their Category key, not by display name. A category whose
            // value is null gets five hollow stars.
            var sections = summary.Categories
                .OrderBy(c => c.Category)
                .Select(c => new CatalogVendorQualitySection(c.Name, c.Value))
                .ToList();

            return new CatalogVendorQualityInfo(
                VendorConfidenceStarRating.CreateStars(summary.Composite),
                sections);
        }
    }

    internal static class VendorConfidenceStarRating
    {
        /// <summary>Five cells; <p><paramref name="score"/></p> null or &lt;= 0 → hollow.</summary>
        public static IReadOnlyList<CatalogVendorQualityStar> CreateStars(double? score)
        {
            var filled = 0;
            if (score is double value)
            {
                // A score out of ten maps to five stars, rounded half away from zero. For example,
                // 7 gives 3.5 and so 4 filled, and 0.9 gives 0.45 and so none. A score of 12 would
                // give 6 and is clamped to 5, and a negative score is clamped to 0.
                filled = (int)Math.Round(value / 10.0 * 5, MidpointRounding.AwayFromZero);
                filled = Math.Clamp(filled, 0, 5);
            }

            // Cell i is filled when i <= filled, so the filled stars always come first.
            return Enumerable.Range(1, 5)
                .Select(i => new CatalogVendorQualityStar(i <= filled))
                .ToList();
        }
    }

    /// <summary>
    /// One row in the Vendor Manager list: predefined (catalog) vendor plus optional
    /// job child vendor, with Add state for the inline "+" button.
    /// </summary>
    public sealed class CatalogVendorRowViewModel : BindableBase
    {
        private CatalogVendorQualityInfo _quality;
        private VendorList.VendorViewModel _childVendor;
        private bool _isPreparing;

        public CatalogVendorRowViewModel(
            VendorList.VendorViewModel predefined,
            VendorList.VendorViewModel childVendor = null)
        {
            Predefined = predefined;
            _childVendor = childVendor;
        }

        public VendorList.VendorViewModel Predefined { get; }

        /// <summary>Job confidence summary; null until on-demand calc finishes.</summary>
        public CatalogVendorQualityInfo Quality
        {
            get => _quality;
            private set
            {
                // HasQuality is derived from Quality, so it is raised only when the value actually
                // changes.
                if (SetProperty(ref _quality, value))
                    RaisePropertyChanged(nameof(HasQuality));
            }
        }

        public bool HasQuality => Quality is not null;

        public void SetQualitySummary(VendorConfidenceSummary summary)
        {
            // A null summary, or one without a composite score, clears the quality and leaves
            // HasQuality false.
            Quality = summary?.Composite.HasValue == true
                ? CatalogVendorQualityInfo.FromSummary(summary)
                : null;
        }

        public string Name => Predefined.Name ?? string.Empty;

        public VendorList.VendorViewModel ChildVendor
        {
            get => _childVendor;
            set
            {
                // IsAdded, IsAddEnabled and SortPriority all derive from ChildVendor, so the
                // bindings on them are refreshed together.
                if (SetProperty(ref _childVendor, value))
                {
                    RaisePropertyChanged(nameof(IsAdded));
                    RaisePropertyChanged(nameof(IsAddEnabled));
                    RaisePropertyChanged(nameof(SortPriority));
                }
            }
        }

        public bool IsAdded => ChildVendor is not null;

        public bool IsPreparing
        {
            get => _isPreparing;
            set
            {
                // IsAddEnabled also depends on IsPreparing, so a row that is being prepared shows
                // a disabled Add button.
                if (SetProperty(ref _isPreparing, value))
                    RaisePropertyChanged(nameof(IsAddEnabled));
            }
        }

        public bool IsAddEnabled => !IsAdded && !IsPreparing;

        /// <summary>
        /// An ascending sort on this value puts rows that already have a child vendor ahead of
        /// those that don't.
        /// </summary>
        public int SortPriority => IsAdded ? 0 : 1;
    }

    public partial class VendorManagerView : UserControl
    {
        public VendorManagerView()
        {
            InitializeComponent();
        }
    }
}
