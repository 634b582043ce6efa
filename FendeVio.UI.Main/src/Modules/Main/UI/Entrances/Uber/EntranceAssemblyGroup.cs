using System.Collections;
using Prism.Mvvm;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.Entrances.Uber
{
   /// <summary>
   /// A checkbox-group header in the Entrances grid, naming one <see cref="Assemblies.AssemblyType"/>
   /// and the entrance's assemblies of that type.
   /// <see cref="Items"/> is the entrance's own live assembly collection for that type.
   /// </summary>
   public class EntranceAssemblyGroup : BindableBase
   {
      private bool _isExpanded;
      private bool _isVisible;

      /// <param name="items">The entrance's observable assembly collection for this type.</param>
      public EntranceAssemblyGroup(string header, AssemblyType assemblyType, IList items, bool showReveal = false, bool isVisible = true)
      {
         // Header, type, items and reveal are fixed at construction. Only IsVisible and IsExpanded
         // change afterwards.
         this.Header = header;
         this.AssemblyType = assemblyType;
         this.Items = items;
         this.ShowReveal = showReveal;
         _isVisible = isVisible;

         // Keep Count in sync as items are added or removed.
         if (items is System.Collections.Specialized.INotifyCollectionChanged changed)
            changed.CollectionChanged += (_, _) => this.RaisePropertyChanged(nameof(Count));
      }

      /// <summary>Group header text, e.g. "Door Frame".</summary>
      public string Header { get; }

      public AssemblyType AssemblyType { get; }

      /// <summary>The entrance's live assembly collection for <see cref="AssemblyType"/>.</summary>
      public IList Items { get; }

      /// <summary>Whether the reveal is shown for this group.</summary>
      public bool ShowReveal { get; }

      /// <summary>Whether the checkbox is checked / the group is shown.</summary>
      public bool IsVisible
      {
         get { return _isVisible; }
         set { this.SetProperty(ref _isVisible, value); }
      }

      /// <summary>Connected assemblies of this type on the entrance.</summary>
      public int Count => Items.Count;

      /// <summary>Row-header expander state (items list).</summary>
      public bool IsExpanded
      {
         get { return _isExpanded; }
         set { this.SetProperty(ref _isExpanded, value); }
      }
   }
}
