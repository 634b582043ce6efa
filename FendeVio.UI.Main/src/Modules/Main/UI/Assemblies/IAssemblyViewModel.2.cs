/*
 * Describes the editable view of an AssemblyBase: identity, type, order, detail file and glass
 * stop settings, three part collections and a splice configuration. It reports changes and
 * validation errors through INotifyPropertyChanged, IValidatableObservable and
 * INotifyDataErrorInfo.
 */
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using System.ComponentModel;
using System.Collections.ObjectModel;
using FendeVio.UI.Common.Extensions;
using FendeVio.Modules.Main.UI.FramingSystems;

namespace FendeVio.Modules.Main.UI.Assemblies;

public interface IAssemblyViewModel : INotifyPropertyChanged, IValidatableObservable, INotifyDataErrorInfo
{
    /// <summary>
    /// Model has only a getter, so implementations decide which AssemblyBase instance is wrapped.
    /// </summary>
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
    /// <summary>
    /// ContinuousType is nullable, so an unset value stays distinct from every enum member.
    /// </summary>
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
