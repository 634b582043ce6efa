/*
 * Bindable view of one assembly that raises PropertyChanged and is validatable, wrapping an
 * AssemblyBase exposed through a get-only Model. Identity, type, order, detail, glass stop and
 * continuous settings are editable, as are the assembly, spliced and end-dam part collections and
 * the splice configuration, while MemberTypes, IsDefault and IsFramingSystemAssembly are
 * read-only. UpdateModel is the only declared method.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.Assemblies;

public interface IAssemblyViewModel : INotifyPropertyChanged, IValidatableObservable
{
    AssemblyBase Model { get; }
    string Id { get; set; }
    AssemblyType Type { get; set; }
    int Order { get; set; }
    string Name { get; set; }
    FendeVioResourceName DetailFilePath { get; set; }
    string DetailLabel { get; set; }
    string GlassStopAssemblyId { get; set; }
    GlassStopSide GlassStopSide { get; set; }
    string SecondaryGlassStopAssemblyId { get; set; }
    ContinuousType? ContinuousType { get; set; }
    bool IsFramingSystemAssembly { get; }
    bool IsDefault { get; }
    ObservableCollection<EnumItem> MemberTypes { get; }
    ObservableCollection<AssemblyPartViewModel> AssemblyParts { get; set; }
    ObservableCollection<AssemblyPartViewModel> SplicedParts { get; set; }
    ObservableCollection<AssemblyPartViewModel> EndDamParts { get; set; }
    SpliceConfigurationModel SpliceConfigurationModel { get; set; }
    void UpdateModel();
}
