/*
 * Holds one assembly choice for list binding: a display name, an optional assembly id, the
 * assembly's types and free-text details, raising PropertyChanged on each set. AssemblyType,
 * IsGenericOption, IsVerticalType and IsHorizontalType are computed on each read from those
 * values. ToString returns Name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.FramingSystems;

public class AssemblySelectionItem : INotifyPropertyChanged
{
  #region INotifyPropertyChanged

  public event PropertyChangedEventHandler? PropertyChanged;

  /// <summary>
  /// Raises the <see cref="PropertyChanged"/> event.
  /// </summary>
  /// <param name="propertyName">The name of the property that changed.</param>
  protected virtual void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

  #endregion

  #region Name
  private string _name = string.Empty;

  public string Name
  {
    get => _name;
    set
    {
      _name = value;
      OnPropertyChanged(nameof(Name));
    }
  }
  #endregion

  #region AssemblyId
  private string? _assemblyId;

  public string? AssemblyId
  {
    get => _assemblyId;
    set
    {
      _assemblyId = value;
      OnPropertyChanged(nameof(AssemblyId));
    }
  }
  #endregion

  #region AssemblyTypes
  /// <summary>
  /// Starts as an empty list so the derived properties give null or false instead of failing before
  /// any types are set.
  /// </summary>
  private List<AssemblyType> _assemblyTypes = new(0);
  public List<AssemblyType> AssemblyTypes
  {
    get => _assemblyTypes;
    set
    {
      _assemblyTypes = value;
      OnPropertyChanged(nameof(AssemblyTypes));
      // The two flags are computed from AssemblyTypes, so they are notified here because they have
      // no setters of their own.
      OnPropertyChanged(nameof(IsVerticalType));
      OnPropertyChanged(nameof(IsHorizontalType));
    }
  }
  #endregion

  #region AssemblyDetails
  private string? _assemblyDetails;

  public string? AssemblyDetails
  {
    get => _assemblyDetails;
    set
    {
      _assemblyDetails = value;
      OnPropertyChanged(nameof(AssemblyDetails));
    }
  }
  #endregion

  #region AssemblyType
  public AssemblyType? AssemblyType => AssemblyTypes.FirstOrDefault();
  #endregion

  #region IsGenericOption
  /// <summary>
  /// A null or empty id marks a generic choice, which JointConfigurationViewModel saves by Name
  /// instead of by id.
  /// </summary>
  public bool IsGenericOption => string.IsNullOrEmpty(AssemblyId);
  #endregion

  #region IsVerticalType
  public bool IsVerticalType => AssemblyTypes.Any(t => AssemblyBaseWithProfile.IsATypeOfVerticalMullion(t));
  #endregion

  #region IsHorizontalType
  public bool IsHorizontalType => AssemblyTypes.Any(t => AssemblyBaseWithProfile.IsATypeOfHorizontalMullion(t));
  #endregion

  public override string ToString() => Name;
}
