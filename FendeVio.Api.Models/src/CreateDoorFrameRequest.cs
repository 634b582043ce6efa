/*
 * Carries the fields for creating a door frame: size, hand, swing, pivot and closure settings,
 * glass bite per edge, transom stop ids and optional assembly and accessory lists. It implements
 * the vendor object create request interface, so it can be handled alongside the other create
 * requests of that kind. Only Description is checked by data annotations here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Api.Models;

public class CreateDoorFrameRequest : IVendorObjectCreateRequest
{
    public string? DatasetId { get; set; }
    public string? OriginalId { get; set; }
    public string? VendorId { get; set; }
    public Vendor? Vendor { get; set; }
    /// <summary>
    /// Required with AllowEmptyStrings false rejects null, empty and whitespace-only descriptions.
    /// </summary>
    [Required(AllowEmptyStrings = false)]
    public string Description { get; set; }
    public Hand Hand { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double DefaultProfile { get; set; }
    public FillerAlongBulkheadSettings FillerAlongBulkheadSetting { get; set; }
    public DoorFrameType FrameType { get; set; }
    public Pivot Pivot { get; set; }
    public ClosureType ClosureType { get; set; }
    public Swing Swing { get; set; }
    public bool HasRemovableMullion { get; set; }
    public bool IsRemovableMullionHinge { get; set; }
    public string? Link { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// The four glass bite values, one per edge, are independent doubles with no range check.
    /// </summary>
    public double GlassBiteTop { get; set; }
    public double GlassBiteLeft { get; set; }
    public double GlassBiteRight { get; set; }
    public double GlassBiteBottom { get; set; }
    public string? TransomGlassPosition { get; set; }
    public string? TransomStopIdLeft { get; set; }
    public string? TransomStopIdTop { get; set; }
    public string? TransomStopIdRight { get; set; }
    public string? TransomStopIdBottom { get; set; }
    public string? Hinge { get; set; }
    /// <summary>
    /// Assemblies and AccessoryLists stay null unless set, unlike the door leaf request, which
    /// starts its collections empty.
    /// </summary>
    public ObservableCollection<DoorFrameAssembly>? Assemblies { get; set; }
    public List<AccessoryList>? AccessoryLists { get; set; }
    public ContinuousType? ContinuousType { get; set; }
    public DateTime? LastModified { get; set; }
}
