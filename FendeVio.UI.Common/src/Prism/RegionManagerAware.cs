using System.Windows;
using Prism.Regions;

namespace FendeVio.UI.Common.Prism
{
    /// <summary>
    /// The region manager scoped to an element (a window and what it hosts); the
    /// <see cref="RegionManagerAwareBehavior"/> hands it to IRegionManagerAware views and view models.
    /// </summary>
    public static class RegionManagerAware
    {
        public static readonly DependencyProperty RegionManagerProperty =
            DependencyProperty.RegisterAttached("RegionManager", typeof(IRegionManager), typeof(RegionManagerAware),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static IRegionManager GetRegionManager(DependencyObject obj) => (IRegionManager)obj.GetValue(RegionManagerProperty);

        public static void SetRegionManager(DependencyObject obj, IRegionManager value) => obj.SetValue(RegionManagerProperty, value);
    }
}
