/*
 * Edits one joint configuration: the primary (join) and secondary (meet) assembly selections plus
 * three lists of part rows, and turns them into a JointConfiguration model. MeetsSaveCriteria and
 * GetValidationMessage test the same three conditions: at least one row with a non-null Part
 * across the three part lists, at least one primary selection and at least one secondary
 * selection. ToJointAssembly copies selections as strings and filled part rows as AssemblyPart
 * objects.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.FramingSystems;

public class JointConfigurationViewModel : INotifyPropertyChanged
{
  private AssemblyOption? _selectedPrimaryAssembly;
  private AssemblyOption? _selectedSecondaryAssembly;
  private IEnumerable<AssemblyOption>? _secondaryAssemblyOptions;

  /// <summary>
  /// Every collection starts empty rather than null. The setters are public, though, so the checks
  /// below still guard against null.
  /// </summary>
  public JointConfigurationViewModel()
  {
    PrimaryAssemblies = [];
    SecondaryAssemblies = [];
    SsgBridgeParts = [];
    EndPlugParts = [];
    PerJointParts = [];
  }

  public IEnumerable<AssemblyOption>? SecondaryAssemblyOptions
  {
    get => _secondaryAssemblyOptions;
    set
    {
      _secondaryAssemblyOptions = value;
      OnPropertyChanged(nameof(SecondaryAssemblyOptions));
      // The filtered list is computed from these options, so it is notified here too.
      OnPropertyChanged(nameof(FilteredSecondaryAssemblyOptions));
    }
  }

  public AssemblyOption? SelectedPrimaryAssembly
  {
    get => _selectedPrimaryAssembly;
    set
    {
      _selectedPrimaryAssembly = value;
      OnPropertyChanged(nameof(SelectedPrimaryAssembly));
      OnPropertyChanged(nameof(FilteredSecondaryAssemblyOptions));
    }
  }

  public AssemblyOption? SelectedSecondaryAssembly
  {
    get => _selectedSecondaryAssembly;
    set
    {
      _selectedSecondaryAssembly = value;
      OnPropertyChanged(nameof(SelectedSecondaryAssembly));
    }
  }

  public ObservableCollection<AssemblySelectionItem> PrimaryAssemblies { get; set; }
  public ObservableCollection<AssemblySelectionItem> SecondaryAssemblies { get; set; }

  public ObservableCollection<AssemblyPartViewModel> SsgBridgeParts { get; set; }
  public ObservableCollection<AssemblyPartViewModel> EndPlugParts { get; set; }
  public ObservableCollection<AssemblyPartViewModel> PerJointParts { get; set; }

  public bool MeetsSaveCriteria()
  {
    // Example: one end-plug row with a Part, one primary and one secondary selection gives true.
    // If every part row has a null Part, the result is false even when both assembly lists are
    // filled.
    return (SsgBridgeParts?.Any(p => p.Part is not null) == true || EndPlugParts?.Any(p => p.Part is not null) == true ||
            PerJointParts?.Any(p => p.Part is not null) == true)
        && PrimaryAssemblies?.Any() == true && SecondaryAssemblies?.Any() == true;
  }

  public string GetValidationMessage()
  {
    List<string> issues = new();

    // Each failing condition adds one message, joined by ", ", for example "No parts selected, No
    // join assembly or group selected". When every condition holds, the result is an empty string.
    if(SsgBridgeParts?.Any(p => p.Part is not null) != true && EndPlugParts?.Any(p => p.Part is not null) != true &&
      PerJointParts?.Any(p => p.Part is not null) != true)
      issues.Add("No parts selected");

    if(PrimaryAssemblies == null || !PrimaryAssemblies.Any())
      issues.Add("No join assembly or group selected");

    if(SecondaryAssemblies == null || !SecondaryAssemblies.Any())
      issues.Add("No meet assembly or group  selected");

    return string.Join(", ", issues);
  }

  public JointConfiguration ToJointAssembly()
  {
    JointConfiguration configuration = new();

    if(PrimaryAssemblies != null)
      foreach(AssemblySelectionItem primary in PrimaryAssemblies)
      {
        // Generic items are stored by Name because loading matches such strings against the
        // DisplayName of options that have a null AssemblyId. Specific items are stored by
        // AssemblyId.
        if(primary.IsGenericOption)
          configuration.JointAssemblySelections.Add(primary.Name);
        else if(!string.IsNullOrEmpty(primary.AssemblyId))
          configuration.JointAssemblySelections.Add(primary.AssemblyId);
      }

    if(SecondaryAssemblies != null)
      foreach(AssemblySelectionItem secondary in SecondaryAssemblies)
      {
        if(secondary.IsGenericOption)
          configuration.MeetAssemblySelections.Add(secondary.Name);
        else if(!string.IsNullOrEmpty(secondary.AssemblyId))
          configuration.MeetAssemblySelections.Add(secondary.AssemblyId);
      }

    if(SsgBridgeParts != null)
      foreach(AssemblyPartViewModel item in SsgBridgeParts.Where(p => p.Part is not null))
      {
        // Rows without a Part are skipped by the Where filter, so item.Part is non-null here.
        // Bridge rows are tagged SsgBridge.
        AssemblyPart part = new(AssemblyType.SsgBridge)
        {
          PartNumber = item.Part.PartNumber,
          Quantity = item.Quantity,
        };
        configuration.BridgeParts.Add(part);
      }

    if(EndPlugParts != null)
      foreach(AssemblyPartViewModel item in EndPlugParts.Where(p => p.Part is not null))
      {
        AssemblyPart part = new(AssemblyType.PlugPartAssembly)
        {
          PartNumber = item.Part.PartNumber,
          Quantity = item.Quantity,
        };
        configuration.PlugParts.Add(part);
      }

    if(PerJointParts != null)
      foreach(AssemblyPartViewModel item in PerJointParts.Where(p => p.Part is not null))
      {
        // Per-joint rows use the same PlugPartAssembly type as end-plug rows. They are told apart
        // only by the list they are added to.
        AssemblyPart part = new(AssemblyType.PlugPartAssembly)
        {
          PartNumber = item.Part.PartNumber,
          Quantity = item.Quantity,
        };
        configuration.PerJointParts.Add(part);
      }

    return configuration;
  }

  /// <summary>
  /// Builds a new list from the options on every read, so the binding gets a fresh copy. Null
  /// options give an empty list.
  /// </summary>
  public List<AssemblyOption> FilteredSecondaryAssemblyOptions => _secondaryAssemblyOptions?.ToList() ?? [];

  #region INotifyPropertyChanged

  public event PropertyChangedEventHandler? PropertyChanged;
  /// <summary>
  /// Raises the <see cref="PropertyChanged"/> event.
  /// </summary>
  /// <remarks>Only call this method from within the classes that inherit from this class.</remarks>
  /// <param name="propertyName">The name of the property that changed.</param>
  public virtual void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

  #endregion
}
