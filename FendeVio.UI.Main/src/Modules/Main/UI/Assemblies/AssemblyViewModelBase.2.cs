/*
 * Wraps an AssemblyBase model for binding and validation. Each scalar property reads straight from
 * the model, and each setter writes to the model, raises change notification and then validates.
 * Parts and splice parts are copied into view model collections through
 * AssemblyPartViewModelFactory at construction, and edits to those collections reach the model
 * only when UpdateModel runs. The model and the view model share one splice configuration object,
 * and MemberTypes is refilled with the MemberType items on construction.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Mvvm;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.Assemblies
{
    public class AssemblyViewModelBase : ValidatableBindableBase
    {
        /// <summary>
        /// Chains to the model constructor with a fresh AssemblyBase, which has already filled
        /// MemberTypes. Clearing before refilling keeps each member type from being listed twice.
        /// </summary>
        public AssemblyViewModelBase()
            : this(new AssemblyBase())
        {
            MemberTypes.Clear();
            foreach (var enumeration in typeof(MemberType).ToList())
            {
                MemberTypes.Add(enumeration);
            }
        }

        /// <summary>
        /// The initialiser runs before either constructor body, so the collection exists when the
        /// loops fill it.
        /// </summary>
        public ObservableCollection<EnumItem> MemberTypes { get; } = new();

        public AssemblyViewModelBase(AssemblyBase assembly)
        {
            this.Model = assembly;
            // Each part is wrapped according to its runtime type, so vertical and horizontal parts
            // get their own view model subclasses. The new collections are separate from the
            // model's lists.
            var assemblyPartViewModelFactory = new AssemblyPartViewModelFactory();
            this.AssemblyParts =
                new ObservableCollection<AssemblyPartViewModel>(assembly.AssemblyParts.Select(ap => assemblyPartViewModelFactory.Create(ap)));

            this.SplicedParts = new ObservableCollection<AssemblyPartViewModel>(assembly.SpliceParts.Select(ap => assemblyPartViewModelFactory.Create(ap)));

            // A missing splice configuration is created and stored on the model, so the view model
            // starts with one even when the model arrived without one.
            if (assembly.SpliceConfigurationModel == null)
                this.SpliceConfigurationModel = assembly.SpliceConfigurationModel = new SpliceConfigurationModel();
            else
                this.SpliceConfigurationModel = assembly.SpliceConfigurationModel;

            MemberTypes.Clear();
            foreach (var enumeration in typeof(MemberType).ToList())
            {
                MemberTypes.Add(enumeration);
            }
        }

        public AssemblyBase Model { get; private set; }

        public string Id
        {
            get
            {
                return this.Model.Id;
            }
            set
            {
                this.Model.Id = value;
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(Id), value);
            }
        }

        public AssemblyType Type
        {
            get
            {
                return this.Model.Type;
            }
            set
            {
                this.Model.Type = value;
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(Type), value);
            }
        }

        public int Order
        {
            get
            {
                return this.Model.Order;
            }
            set
            {
                this.Model.Order = value;
                this.RaisePropertyChanged();
                // IsDefault is derived from Order, so bindings to it are told to refresh as well.
                this.RaisePropertyChanged(nameof(IsDefault));
                this.ValidateProperty(nameof(Order), value);
            }
        }

        public String Name
        {
            get
            {
                return this.Model.Name;
            }
            set
            {
                this.Model.Name = value;
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(Name), value);
            }
        }

        public String DetailFilePath
        {
            get
            {
                return this.Model.DetailFilePath;
            }
            set
            {
                this.Model.DetailFilePath = value;
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(DetailFilePath), value);
            }
        }

        public String GlassStopAssemblyId
        {
            get
            {
                return this.Model.GlassStopAssemblyId;
            }
            set
            {
                this.Model.GlassStopAssemblyId = value;
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(GlassStopAssemblyId), value);
            }
        }

        /// <summary>
        /// True only when this instance is a FramingSystemComponentViewModel or derives from it.
        /// </summary>
        public bool IsFramingSystemAssembly
        {
            get
            {
                return this is FramingSystemComponentViewModel;
            }
        }

        /// <summary>
        /// Order 0 marks the default assembly. Order 3, for example, gives false.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                if (this.Order == 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Replacing either collection raises no change notification, so bound views see only edits
        /// made inside the existing collection.
        /// </summary>
        public ObservableCollection<AssemblyPartViewModel> AssemblyParts { get; set; }

        public ObservableCollection<AssemblyPartViewModel> SplicedParts { get; set; }

        public SpliceConfigurationModel SpliceConfigurationModel
        {
            get
            {
                return this.Model.SpliceConfigurationModel;
            }
            set
            {
                this.Model.SpliceConfigurationModel = value;
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(SpliceConfigurationModel), value);
            }
        }

        /// <summary>
        /// Writes both view model collections back to the model as new lists in their current
        /// order, taking each part view model's Model. Until this runs, the model keeps its earlier
        /// part lists.
        /// </summary>
        public void UpdateModel()
        {
            this.Model.AssemblyParts = new System.Collections.Generic.List<AssemblyPart>(this.AssemblyParts.Select(ap => ap.Model));
            this.Model.SpliceParts = new System.Collections.Generic.List<AssemblyPart>(this.SplicedParts.Select(ap => ap.Model));
            this.Model.SpliceConfigurationModel = this.SpliceConfigurationModel;
        }
    }
}
