using System.ComponentModel;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Json;
using System.Linq;
using MongoDB.Bson;
using System.Runtime.Serialization;

namespace FendeVio.Models;

public class DoorLeaf : MongoModel, IVendorObject, ISystemOfParts, ISupportInitialize
{
    /// <summary>
    /// Increment this whenever a new calculation has been added or changed.
    ///
    /// 1 Added default glass bite.
    /// 2 Added a bottom gap.
    /// 3 Moved door height and width deduct to door leaf properties and changed deduct math.
    /// 4 End() moved mid rail center distances to mid rails and added mid rail controls.
    /// </summary>
    public const int LATEST_VERSION = 4;

    /// <summary>
    /// New leaves start at the latest version so EndInit runs no upgrades on them.
    /// </summary>
    public DoorLeaf()
    {
        Assemblies = new();
        LinealComponents = new();
        AccessoryLists = new();
        MidRails = new List<MidRail>();
        Version = LATEST_VERSION;
    }

    [BsonRepresentation(BsonType.ObjectId)] public string? Id { get; set; }

    [BsonRepresentation(BsonType.ObjectId)] public string? DoorLeafId { get; set; }

    [BsonRepresentation(BsonType.ObjectId)] public string? OriginalId { get; set; }

    [BsonRepresentation(BsonType.ObjectId)] public string? VendorId { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    [BsonIgnoreIfDefault]
    public string? DatasetId { get; set; }

    public DateTime? LastModified { get; set; }
    public List<MidRail> MidRails { get; set; }

    [BsonIgnoreIfDefault]
    public bool EquallySpacedMidRails { get; set; }

    [BsonIgnore]
    [JsonIgnore] // so it does not decode incoming json
    public bool HasMidRail
    {
        get
        {
            var rails = MidRails;
            return rails != null && rails.Count > 0;
        }
    }

    public bool IsShowroomDoors { get; set; }

    public double LeftLeafWidth { get; set; }

    public double RightLeafWidth { get; set; }

    public double DefaultProfile { get; set; }

    public string? Description { get; set; }

    public double OpeningWidth { get; set; }

    public double OpeningHeight { get; set; }

    /// <summary>
    /// Which door type is this leaf. Controls which parts are shown in the Assembly Parts
    /// table for example.
    /// </summary>
    public DoorLeafType LeafType { get; set; }

    /// <summary>
    /// Stiles are only used by standard doors. See <see cref="LeafType"/>.
    /// </summary>
    [BsonIgnore]
    [JsonIgnore] // so it does not decode incoming json
    public bool UsesStiles => LeafType == DoorLeafType.Standard;

    /// <summary>
    /// Rails are used by all but flush doors. See <see cref="LeafType"/>.
    /// </summary>
    [BsonIgnore]
    [JsonIgnore] // so it does not decode incoming json
    public bool UsesRails => LeafType != DoorLeafType.Flush;

    /// <summary>
    /// Glass is used by all but flush doors. See <see cref="LeafType"/>.
    /// </summary>
    [BsonIgnore]
    [JsonIgnore] // so it does not decode incoming json
    public bool UsesGlass => LeafType != DoorLeafType.Flush;

    public DoorStile DoorStile { get; set; }

    public Hand Hand { get; set; }

    public Swing Swing { get; set; }

    [BsonIgnoreIfDefault]
    public ActiveLeaf ActiveLeaf { get; set; }

    public Pivot Hinge { get; set; }

    public PanicType PanicType { get; set; }

    public ClosureType ClosureType { get; set; }

    public string? Url { get; set; }

    public string? Notes { get; set; }

    /// <summary>
    /// Default glass bids used when a new assembly part is added to the door leaf.
    /// </summary>
    public double DefaultGlassBite { get; set; }

    public double ThresholdHeight { get; set; }

    public double BottomGap { get; set; }
    /// <summary>How much narrower and shorter the leaf is than its opening, the gap under it and
    /// the height of the mid-rail centre above the bottom of the leaf, as the door metadata uses them.</summary>
    public double DoorWidthDeduct { get; set; }
    public double DoorHeightDeduct { get; set; }
    public double BottomDoorGap { get; set; }
    public double RailCenter { get; set; }
    public double TopGap { get; set; }
    public double HingeSideGap { get; set; }

    [BsonIgnoreIfDefault]
    public bool? NeedsReview { get; set; }

    public double LatchSideGap { get; set; }

    public List<Assemblies.DoorLeafAssembly> Assemblies { get; set; }

    public List<LinealComponent> LinealComponents { get; set; }

    public List<AccessoryList> AccessoryLists { get; set; }

    /// <summary>
    /// Union of all part numbers referenced by any assembly, lineal, or accessory on this door leaf.
    /// Empty / whitespace entries are dropped. The caller resolves returned part numbers via
    /// <c>UnitOfWork.PartsByPartNumberCache</c> for the active vendor.
    /// </summary>
    public HashSet<string> GetReferencedPartNumbers()
    {
        var partNumbers = new List<string?>();

        partNumbers.AddRange(Assemblies.Where(a => a.AssemblyParts != null).SelectMany(a => a.AssemblyParts).Select(ap => ap.PartNumber));
        partNumbers.AddRange(LinealComponents.SelectMany(lc => lc.Parts).Select(lcp => lcp.PartNumber));
        partNumbers.AddRange(AccessoryLists.SelectMany(al => al.AccessoryParts).Select(ap => ap.PartNumber));

        // Nulls are removed here, which is what makes the null-forgiving conversion below hold.
        // The set also collapses duplicates, though it compares case-sensitively.
        partNumbers.RemoveAll(string.IsNullOrWhiteSpace);

        return new HashSet<string>(partNumbers!);
    }

    /// <summary>
    /// Performs a deep copy of the current DoorLeaf object using JSON serialization.
    /// </summary>
    /// <returns>A new <see cref="DoorLeaf"/> instance that is a deep copy of the current object.</returns>
    public DoorLeaf DeepCopy()
    {
        JsonSerializerSettings settings = new()
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        // These converters are needed to round-trip the polymorphic members. Without them,
        // deserialization cannot rebuild the concrete types.
        settings.Converters.Add(new ElevationCommandConverter());
        settings.Converters.Add(new AssemblyPartConverter());
        settings.Converters.Add(new AssemblyBaseConverter());

        // If you create a new polymorthic class for a door leaf, you must also create a converter
        // and add it to the list above.

        var json = JsonConvert.SerializeObject(this, settings);

        return JsonConvert.DeserializeObject<DoorLeaf>(json, settings)!;
    }

    /// <summary>
    /// Clears all parts in the door leaf, including assembly parts, lineal parts, and accessory parts.
    /// </summary>
    public void ClearAllParts()
    {
        foreach (var assembly in Assemblies)
        {
            if (assembly.AssemblyParts != null)
            {
                // Replaced with a new list rather than cleared, so any other holder of the old
                // list keeps its items. Null lists stay null.
                assembly.AssemblyParts = [];
            }

            if (assembly.SpliceParts != null)
            {
                assembly.SpliceParts = [];
            }
        }

        foreach (var accessoryList in AccessoryLists)
        {
            accessoryList.AccessoryParts.Clear();
        }

        foreach (var linealComponent in LinealComponents)
        {
            linealComponent.Parts = [];
        }
    }

    private bool TryGetExDataBool(string key)
    {
        // A missing key, a null ExData or an unconvertible value all read as false rather than
        // throwing.
        if (!(ExData?.TryGetValue(key, out var value) ?? false) || value == null)
        {
            return false;
        }

        try
        {
            return Convert.ToBoolean(value);
        }
        catch
        {
            return false;
        }
    }

    private double TryGetExDataDouble(string key)
    {
        if (!(ExData?.TryGetValue(key, out var value) ?? false) || value == null)
        {
            return 0;
        }
        try
        {
            return Convert.ToDouble(value);
        }
        catch
        {
            return 0;
        }
    }

    // Lets check various versions and make any upgrades here.
    public void BeginInit()
    {
        // A stored leaf without a version field predates versioning, so the constructor's latest
        // version is cleared before the stored fields are read.
        Version = null;
    }

    [OnDeserializing]
    private void OnDeserializing(StreamingContext context) => BeginInit();

    public void EndInit()
    {
        try
        {
            // Read before the upgrade steps because both step 2 and step 4 use these legacy
            // values, and ExData is cleared at the end.
            var hasMidRail = TryGetExDataBool("hasMidRail");
            var railCenter = TryGetExDataDouble("railCenter");

            //BEGIN_UPGRADES
            if (Version == null || Version < 1)
            {
                // Only a boxed double is taken; a stored integer or string is ignored, leaving the
                // glass bite at its default.
                if ((ExData?.TryGetValue("daylightTop", out var daylightTop) ?? false) && daylightTop is double)
                {
                    DefaultGlassBite = (double)daylightTop;
                }

                Version = 1;
            }

            if (Version < 2)
            {
                object? heightDeduct = null;
                ExData?.TryGetValue("doorHeightDeduct", out heightDeduct);
                // Converted rather than unboxed, so any numeric type is read and an unconvertible
                // value reads as 0.
                var doorHeightDeduct = TryGetExDataDouble("doorHeightDeduct");

                object? thresholdHeight = null;
                ExData?.TryGetValue("bottomDoorGap", out thresholdHeight);
                var bottomDoorGap = TryGetExDataDouble("bottomDoorGap");

                if (hasMidRail)
                {
                    if (bottomDoorGap > 0 || doorHeightDeduct > 0)
                    {
                        // Legacy rail centers were measured including the bottom gap plus half the
                        // height deduct. For example, a gap of 0.5 and a deduct of 1.0 give 1.0,
                        // so a center of 40 becomes 39.
                        var raw = bottomDoorGap + (doorHeightDeduct / 2.0);
                        // If true then we know it was the old format..
                        if (railCenter > raw)
                        {
                            // Only the local copy changes; step 4 below turns it into the new mid
                            // rail height.
                            railCenter -= raw;
                        }
                    }
                }

                Version = 2;
            }

            if (Version < 3)
            {
                if ((ExData?.TryGetValue("bottomDoorGap", out var thresholdHeight) ?? false) &&
                    thresholdHeight is double thresholdHeightValue)
                {
                    ThresholdHeight = thresholdHeightValue;
                }

                object? heightDeductValue = null;
                var heightDeduct = ExData?.TryGetValue("doorHeightDeduct", out heightDeductValue) ?? false
                    ? TryGetExDataDouble("doorHeightDeduct")
                    : 0;

                object? widthDeductValue = null;
                var widthDeduct = ExData?.TryGetValue("doorWidthDeduct", out widthDeductValue) ?? false ? TryGetExDataDouble("doorWidthDeduct") : 0.0;
                
                // The old total deduct is split evenly across both sides, for example a height
                // deduct of 0.25 gives 0.125 top and 0.125 bottom.
                BottomGap = TopGap = heightDeduct / 2.0;
                HingeSideGap = LatchSideGap = widthDeduct / 2.0;

                if (Hand == Hand.Pair)
                {

                    // Pairs meet at the center and have no latch jamb, so the latch side gap is
                    // zeroed.
                    LatchSideGap = 0.0;

                }


                if (Swing == Swing.In)
                {
                    if (Hand == Hand.Left || Hand == Hand.Right)
                    {
                        // Single in-swing leaves are flagged because the new gap math may not
                        // match their old results.
                        NeedsReview = true;
                    }
                }

                Version = 3;
            }

            if (Version < 4)
            {

                if (hasMidRail && railCenter > 0)
                {
                    // Make a new mid rail...
                    if (MidRails == null)
                    {
                        MidRails = [];
                    }

                    // A rail is created only when none exist yet, so running the upgrade again
                    // does not duplicate it.
                    if (MidRails.Count == 0)
                    {
                        var assembly = Assemblies?.FirstOrDefault(a => a.Type == AssemblyType.MidRail);
                        MidRails.Add(new MidRail
                        {
                            AssemblyId = assembly?.Id,
                            Height = railCenter
                        });
                    }
                }

                Version = LATEST_VERSION;
            }

            // Leaves MidRails non-null for later callers, even when the stored document had no
            // rails.
            if (MidRails == null) MidRails = [];

            // Legacy keys are dropped once consumed, so the upgrade cannot read them a second
            // time.
            ExData?.Clear();
        }
        catch
        {
        }
    }


    public bool HingeIsOnTheLeft()
    {
        // Out-swing and double action mirror the in-swing rule: a right hand with out swing hinges
        // on the left, and a left hand with in swing hinges on the left too.
        return ((Swing == Swing.Out || Swing == Swing.Both) && Hand == Hand.Right) ||
            (Swing == Swing.In && Hand == Hand.Left);
    }

    /// <summary>
    /// Returns the mid rail assembly material for the given mid rail position, or null if the
    /// leaf has no mid rails (or no mid rail assembly to draw from). Falls back to the first
    /// mid rail assembly on legacy leaves whose <see cref="MidRail.AssemblyId"/> doesn't match.
    /// </summary>
    public FendeVio.Models.Assemblies.DoorLeafAssembly? GetMidRailAssembly(MidRail? midRail)
    {
        if (midRail == null || Assemblies == null) return null;

        var match = Assemblies.FirstOrDefault(a => a.Type == FendeVio.Models.Assemblies.AssemblyType.MidRail
                                                   && a.Id == midRail.AssemblyId);
        // Falls back when AssemblyId is null or stale, which is the case for rails created by the
        // version 4 upgrade when no mid rail assembly existed.
        return match ?? Assemblies.FirstOrDefault(a => a.Type == FendeVio.Models.Assemblies.AssemblyType.MidRail);
    }

}
