using FendeVio.Models;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.DoorLeaves
{
  /// <summary>
  /// Defines the data required to invoke <see cref="EditDoorLeafView"/>.
  /// </summary>
  public class EditDoorLeafNavigationRequest
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="EditDoorLeafNavigationRequest"/> class.
    /// </summary>
    public EditDoorLeafNavigationRequest(string vendorId, DoorLeaf doorLeaf)
    {
      // This overload never checks vendorId for null, and the id and copy-source properties keep
      // their defaults.
      VendorId = vendorId;
      DoorLeaf = doorLeaf;

      // The populated leaf always opens as an edit of an existing vendor-scope leaf.
      Mode = ModificationMode.Edit;
      TargetScope = ObjectScope.Catalog;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EditDoorLeafNavigationRequest"/> class.
    /// </summary>
    /// <exception cref="ArgumentNullException">
    /// vendorId is null.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// Cannot create a new door leaf in the job scope.
    /// </exception>
    public EditDoorLeafNavigationRequest(
        string vendorId,
        ModificationMode mode,
        ObjectScope targetScope,
        string doorLeafId,
        VendorObjectCopySource copySource = VendorObjectCopySource.None,
        DoorLeafPredefinedValues? predefinedValues = null,
        string entranceId = null,
        bool? isPredefined = null)
    {
      if (vendorId == null) throw new ArgumentNullException(nameof(vendorId));
      // A new leaf may be created only in a non-job scope, so CreateNew with Job is rejected
      // before any property is set.
      if (mode == ModificationMode.Create && targetScope == ObjectScope.Job) throw new InvalidOperationException("Cannot create a new door leaf in the job scope");

      VendorId = vendorId;
      Mode = mode;
      TargetScope = targetScope;
      DoorLeafId = doorLeafId;
      CopySource = copySource;
      PredefinedValues = predefinedValues;
      EntranceId = entranceId;
      IsPredefined = isPredefined;
    }

    /// <summary>
    /// Gets the id of the vendor to which the door leaf
    /// belongs.
    /// </summary>
    public string VendorId { get; }

    /// <summary>
    /// Gets the mode in which the view is being opened.
    /// </summary>
    public ModificationMode Mode { get; }

    /// <summary>
    /// Gets the scope in which the door leaf will be modified
    /// or placed.
    /// </summary>
    public ObjectScope TargetScope { get; }

    /// <summary>
    /// Gets the id of the door leaf to edit.
    /// </summary>
    public string DoorLeafId { get; }

    /// <summary>
    /// Gets a populated door leaf that will be used in place
    /// of the existing door leaf.
    /// </summary>
    public DoorLeaf DoorLeaf { get; }

    /// <summary>
    /// Gets a value indicating whether the view should be
    /// populated from a different object.
    /// </summary>
    public VendorObjectCopySource CopySource { get; }

    /// <summary>
    /// Gets a populated object of the predefined values for the
    /// door leaf.
    /// </summary>
    public DoorLeafPredefinedValues PredefinedValues { get; }

    public string EntranceId { get; }

    public bool? IsPredefined { get; }

    /// <summary>
    /// Values the caller fixes up front when the editor opens; all six are settable so the caller
    /// can fill them one by one.
    /// </summary>
    public class DoorLeafPredefinedValues
    {
      public Hand Hand { get; set; }

      public ClosureType ClosureType { get; set; }

      public Swing Swing { get; set; }

      public Pivot Hinge { get; set; }

      public DoorStile DoorStile { get; set; }

      public DoorLeafType LeafType { get; set; }
    }
  }
}
