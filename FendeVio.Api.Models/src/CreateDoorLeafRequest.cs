/*
 * Carries the fields for creating a door leaf: opening size, leaf widths, gaps, swing and hinge
 * settings, mid rails, and the assemblies, lineal components and accessory lists whose part
 * numbers it can gather into a set. It extends MongoModel and implements the vendor object create
 * request interface.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Api.Models;

public class CreateDoorLeafRequest : MongoModel, IVendorObjectCreateRequest
{
    /// <summary>
    /// Starts every collection empty and sets the inherited Version to 4, so
    /// GetReferencedPartNumbers can enumerate them without null checks unless a caller later
    /// assigns null.
    /// </summary>
    public CreateDoorLeafRequest()
    {
        this.Assemblies = [];
        this.LinealComponents = [];
        this.AccessoryLists = [];
        this.MidRails = [];
        this.Version = 4;
    }

    public string? DoorLeafId { get; set; }
    public string? OriginalId { get; set; }
    public string? VendorId { get; set; }
    public string? DatasetId { get; set; }

    public List<MidRail> MidRails { get; set; }

    public bool EquallySpacedMidRails { get; set; }

    public bool IsShowroomDoors { get; set; }

    public double LeftLeafWidth { get; set; }

    public double RightLeafWidth { get; set; }

    public double DefaultProfile { get; set; }

    /// <summary>
    /// Required with AllowEmptyStrings false rejects null, empty and whitespace-only descriptions.
    /// </summary>
    [Required(AllowEmptyStrings = false)]
    public string Description { get; set; }

    public double OpeningWidth { get; set; }

    public double OpeningHeight { get; set; }

    public DoorLeafType LeafType { get; set; }

    public DoorStile DoorStile { get; set; }

    public Hand Hand { get; set; }

    public Swing Swing { get; set; }
    public Pivot Hinge { get; set; }
    public ClosureType ClosureType { get; set; }
    public string? Url { get; set; }
    public string? Notes { get; set; }
    public double ThresholdHeight { get; set; }
    public double TopGap { get; set; }
    public double BottomGap { get; set; }
    public double HingeSideGap { get; set; }
    public double LatchSideGap { get; set; }
    public DateTime? LastModified { get; set; }

    public ObservableCollection<DoorLeafAssembly> Assemblies { get; set; }
    public List<LinealComponent> LinealComponents { get; set; }
    public List<AccessoryList> AccessoryLists { get; set; }

    /// <summary>
    /// Gathers part numbers from assembly parts, then lineal component parts, then accessory parts
    /// into one HashSet, so repeats collapse: P1 in an assembly and again in an accessory list
    /// yields one entry, while "P1" and "p1" stay distinct under ordinal string equality. A null
    /// collection, or a null part list inside one, throws.
    /// </summary>
    public HashSet<string> GetReferencedPartNumbers()
    {
        var referencedPartNumbers = Assemblies
          .SelectMany(a => a.AssemblyParts)
          .Select(ap => ap.PartNumber).ToList();

        referencedPartNumbers.AddRange(LinealComponents.SelectMany(lc => lc.Parts).Select(lcp => lcp.PartNumber));

        referencedPartNumbers.AddRange(AccessoryLists.SelectMany(al => al.AccessoryParts).Select(ap => ap.PartNumber));
        return new(referencedPartNumbers);
    }
}
