using System.Collections.Generic;
using System.Collections.ObjectModel;
using Prism.Mvvm;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    /// <summary>
    /// Wrapper class for table items in the Elevation Explorer.
    /// </summary>
    public class ExplorerTablesListItem : BindableBase
    {
        /// <summary>
        /// The three table items are created by their property initializers before this constructor
        /// body runs, so Tables holds the same instances and not nulls.
        /// </summary>
        public ExplorerTablesListItem()
        {
            // Initialize the tables list with framing systems, glass products, and labor configurations

            Tables = new List<object> { FramingSystems, GlassProducts, LaborConfigurations };
        }
        /// <summary>
        /// This fixes the display order to framing systems, glass products, then labor
        /// configurations.
        /// </summary>
        public List<object> Tables { get; set; }

        public ExplorerFramingSystemsTableListItem FramingSystems { get; } = new ExplorerFramingSystemsTableListItem();
        public ExplorerGlassProductsTableListItem GlassProducts { get; } = new ExplorerGlassProductsTableListItem();

        public ExplorerLaborConfigurationsTableListItem LaborConfigurations { get; } = new ExplorerLaborConfigurationsTableListItem();
    }
    /// <summary>
    /// Wrapper class for framing systems table item in the Elevation Explorer.
    /// </summary>
    public class ExplorerFramingSystemsTableListItem : BindableBase
    {
        public ExplorerFramingSystemsTableListItem()
        {
            Systems = new ObservableCollection<ExplorerFramingSystemListItem>();
        }

        public ObservableCollection<ExplorerFramingSystemListItem> Systems { get; set; }
    }
    /// <summary>
    /// Wrapper class for an individual framing system list item in the Elevation Explorer.
    /// </summary>
    public class ExplorerFramingSystemListItem : BindableBase
    {

        public ExplorerFramingSystemListItem(string description, string frameId)
        {
            Description = description;
            FrameId = frameId;
        }

        public string Description { get; }
        public string FrameId { get; }
    }

    /// <summary>
    /// Wrapper class for glass products table item in the Elevation Explorer.
    /// </summary>
    public class ExplorerGlassProductsTableListItem : BindableBase
    {
        public ExplorerGlassProductsTableListItem()
        {
            Products = new ObservableCollection<ExplorerGlassProductListItem>();
        }

        public ObservableCollection<ExplorerGlassProductListItem> Products { get; set; }
    }

    /// <summary>
    /// Wrapper class for an individual glass product list item in the Elevation Explorer.
    /// </summary>
    public class ExplorerGlassProductListItem : BindableBase
    {
        public ExplorerGlassProductListItem(string description, string id)
        {
            Description = description;
            Id = id;
        }
        public string Description { get; set; }
        public string Id { get; set; }
    }

    /// <summary>
    /// Wrapper class for labor configurations table item in the Elevation Explorer.
    /// </summary>
    public class ExplorerLaborConfigurationsTableListItem : BindableBase
    {
        public ExplorerLaborConfigurationsTableListItem()
        {
            Configurations = new ObservableCollection<ExplorerLaborConfigurationListItem>();
        }
        public ObservableCollection<ExplorerLaborConfigurationListItem> Configurations { get; set; }
    }

    /// <summary>
    /// Wrapper class for an individual labor configuration list item in the Elevation Explorer.
    /// </summary>
    public class ExplorerLaborConfigurationListItem : BindableBase
    {
        public ExplorerLaborConfigurationListItem(string name, string configId)
        {
            Name = name;
            ConfigId = configId;
        }
        public string Name { get; }
        public string ConfigId { get; }
    }
}
