/*
 * Abstract base for every assembly model. It is stored in MongoDB and serialized with Json.NET,
 * and it holds static helpers that sort AssemblyType values into door-leaf, door-frame and filler
 * groups. A new instance gets a fresh ObjectId string, empty part, splice, end-dam and joinery
 * lists, and a new splice model. After each load, fabrication rules are cleaned: the MongoDB
 * driver's EndInit hook and Json.NET's OnDeserialized hook both drop null or unversioned rules.
 * AssemblyFactory uses the grouping helpers to pick a concrete subclass, and each concrete
 * subclass must supply DeepCopy.
 */
using Newtonsoft.Json;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System.ComponentModel;
using System.Runtime.Serialization;
using FendeVio.Fabricate.Models;
using FendeVio.Fabricate.Models.Json;
using FendeVio.Models.Json;

namespace FendeVio.Models.Assemblies;

/// <summary>
/// Stored fields with no matching property are skipped on load instead of raising an error.
/// </summary>
[BsonIgnoreExtraElements]
public abstract class AssemblyBase : MongoModel, ISupportInitialize
{
    /// <summary>
    /// Backing field for DetailFilePath, written only through its filtering setter.
    /// </summary>
    private FendeVioResourceName _detailFilePath;
	public AssemblyBase()
	{
        // BsonRepresentation on Id stores this string as a native ObjectId in the document.
        this.Id = ObjectId.GenerateNewId().ToString();
		this.AssemblyParts = new List<AssemblyPart>();
		this.SpliceParts = new List<AssemblyPart>();
		this.EndDamParts = new List<AssemblyPart>();
		this.SpliceConfigurationModel = new SpliceConfigurationModel();
		this.JoineryOptions = new List<JoineryOption>();
	}
	[BsonRepresentation(BsonType.ObjectId)]
	public string Id { get; set; }
	public AssemblyType Type { get; set; }
	
	public int Order { get; set; }
	public string Name { get; set; }

    public FendeVioResourceName DetailFilePath
    {
        get => _detailFilePath;
        set
        {
            // Only a resource whose ResourceType is exactly "asm-profile" is kept. Any other
            // non-null value clears the property to null rather than leaving the earlier value,
            // and null is stored as null.
            if (value != null && value.ResourceType != "asm-profile")
            {
                _detailFilePath = null;
                return;
            }
            _detailFilePath = value;
        }
    }

    public FendeVioResourceName EngineeringDetail { get; set; }
    public string EngineeringBlockName { get; set; }
	public string DetailLabel { get; set; }

	public IReadOnlyList<AssemblyPart> AssemblyParts { get; set; }
	public IReadOnlyList<AssemblyPart> SpliceParts { get; set; }
	public IReadOnlyList<AssemblyPart> EndDamParts { get; set; }

	public SpliceConfigurationModel SpliceConfigurationModel { get; set; }

	public string? GlassStopAssemblyId { get; set; }
	public GlassStopSide GlassStopSide { get; set; }
	public string? SecondaryGlassStopAssemblyId { get; set; }
    public ContinuousType? ContinuousType { get; set; }
	/// <summary>
	/// Ignored by both the MongoDB and Json.NET serializers, so it is never persisted and is not
	/// carried through the JSON round-trip DeepCopy overrides.
	/// </summary>
	[BsonIgnore]
	[JsonIgnore]
    public byte[] CadFile {  get; set; }
	public bool JoineryRequired { get; set; }
    public bool HasScrewSplineOption { get; set; }

    public List<JoineryOption> JoineryOptions { get; set; }

    /// <summary>
    /// A null list is left out of the stored document, which is why the cleanup below turns an
    /// empty list into null.
    /// </summary>
    [BsonIgnoreIfNull]
    public List<FabricationRule> FabricationRules { get; set; }

    private void RemoveUnversionedFabricationRules()
    {
        // Rules without a version (Version < 1) are considered invalid and
        // are discarded on load.
        if (FabricationRules == null)
        {
            return;
        }

        // Example: rules [null, Version 0, Version 2] become [Version 2], and [Version 0] alone
        // becomes empty and then null.
        FabricationRules.RemoveAll(rule => rule == null || rule.Version < 1);
        if (FabricationRules.Count == 0)
        {
            FabricationRules = null;
        }
    }

    void ISupportInitialize.BeginInit() { }

    /// <summary>
    /// The MongoDB driver calls this after it fills the properties from BSON, so rules are filtered
    /// on every database load.
    /// </summary>
    void ISupportInitialize.EndInit()
    {
        RemoveUnversionedFabricationRules();
    }

    /// <summary>
    /// Json.NET runs this after it populates the object from JSON, including the DeepCopy round
    /// trips of the subclasses.
    /// </summary>
    [OnDeserialized]
    internal void OnDeserializedRemoveUnversionedFabricationRules(StreamingContext context)
    {
        RemoveUnversionedFabricationRules();
    }

    /// <summary>
    /// MidRail is in this group; AssemblyFactory splits it off into MidRailAssembly.
    /// </summary>
    public static bool IsDoorLeafComponent(AssemblyType assemblyType)
	{
		return assemblyType == AssemblyType.HingeStile || 
		       assemblyType == AssemblyType.LockStile || 
		       assemblyType == AssemblyType.TopRail || 
		       assemblyType == AssemblyType.BottomRail || 
		       assemblyType == AssemblyType.MeetingStile ||
		       assemblyType == AssemblyType.MidRail || 
		       assemblyType == AssemblyType.LeafStop ||
		       // The door leaf members the v16 engine (FendeVio.Core) asks for.
		       assemblyType == AssemblyType.Stile ||
		       assemblyType == AssemblyType.OpeningLeft ||
		       assemblyType == AssemblyType.OpeningRight ||
		       assemblyType == AssemblyType.DoorFrameRail ||
		       assemblyType == AssemblyType.DoorFrameFoot;
	}
	
	public static bool IsFramingSystemFiller(AssemblyType assemblyType)
	{
		return assemblyType == AssemblyType.LeftFiller || 
		       assemblyType == AssemblyType.RightFiller || 
		       assemblyType == AssemblyType.BottomFiller;
	}
	
	/// <summary>
	/// All three of these types also appear in IsDoorFrameComponent.
	/// </summary>
	public static bool IsDoorFrameFiller(AssemblyType assemblyType)
	{
		return assemblyType == AssemblyType.LeftJambFiller || 
		       assemblyType == AssemblyType.RightJambFiller || 
		       assemblyType == AssemblyType.BulkheadFiller;
	}

	/// <summary>
	/// Matching is case-insensitive through Enum.TryParse, which also accepts numeric strings. A
	/// null or whitespace name matches nothing and returns false.
	/// </summary>
	public static bool TryParse(string? name, out AssemblyType type)
	{
		if(!String.IsNullOrWhiteSpace(name) && Enum.TryParse<AssemblyType>(name, true, out type))
			return true;

		if (String.Equals(name, nameof(AssemblyType.LeftJambFiller), StringComparison.OrdinalIgnoreCase))
        {
			type = AssemblyType.LeftFiller;
			return true;
		}
		if (String.Equals(name, nameof(AssemblyType.RightJambFiller), StringComparison.OrdinalIgnoreCase))
		{
			type = AssemblyType.RightFiller;
			return true;
		}

		// default is the enum's zero value.
		type = default;
        return false;
	}

	/// <summary>
	/// DoorHead and DoorHorizontal also count as horizontal mullions, and DoorLeftJamb and
	/// DoorRightJamb as vertical mullions, in AssemblyBaseWithProfile. AssemblyFactory tests this
	/// list first, so these types become DoorFrameAssembly.
	/// </summary>
	public static bool IsDoorFrameComponent(AssemblyType assemblyType)
	{
		return assemblyType == AssemblyType.DoorLeftJamb || 
		       assemblyType == AssemblyType.DoorRightJamb || 
		       assemblyType == AssemblyType.DoorHead || 
		       assemblyType == AssemblyType.DoorHorizontal || 
		       assemblyType == AssemblyType.DoorStop || 
		       assemblyType == AssemblyType.LiteStop || 
		       assemblyType == AssemblyType.ExteriorLiteStop || 
		       assemblyType == AssemblyType.SsgDoorGlassStop || 
		       assemblyType == AssemblyType.RightJambFiller || 
		       assemblyType == AssemblyType.LeftJambFiller || 
		       assemblyType == AssemblyType.BulkheadFiller || 
		       assemblyType == AssemblyType.Astragal || 
		       assemblyType == AssemblyType.SsgLiteGlassStop || 
		       assemblyType == AssemblyType.DoorGlassStabilizing || 
		       assemblyType == AssemblyType.H_Reinforcement ||
		       // The door frame members the v16 engine (FendeVio.Core) asks for.
		       assemblyType == AssemblyType.EntranceLeftJamb ||
		       assemblyType == AssemblyType.EntranceRightJamb ||
		       assemblyType == AssemblyType.EntranceHead ||
		       assemblyType == AssemblyType.EntranceSill ||
		       assemblyType == AssemblyType.LeftDoorJamb ||
		       assemblyType == AssemblyType.RightDoorJamb ||
		       assemblyType == AssemblyType.DoorFrameHead ||
		       assemblyType == AssemblyType.DoorTopFrame ||
		       assemblyType == AssemblyType.HeaderSection ||
		       assemblyType == AssemblyType.LeftSillExtension ||
		       assemblyType == AssemblyType.RightSillExtension ||
		       assemblyType == AssemblyType.SecondHeaderSection ||
		       assemblyType == AssemblyType.DoorFaceCover ||
		       assemblyType == AssemblyType.RemovableMullion ||
		       assemblyType == AssemblyType.TransomStop ||
		       assemblyType == AssemblyType.SubframeHeader ||
		       // The rest of the members the door-frame editor files.
		       assemblyType == AssemblyType.DoorHeader ||
		       assemblyType == AssemblyType.TransomHeader ||
		       assemblyType == AssemblyType.LeftJambDoorStop ||
		       assemblyType == AssemblyType.RightJambDoorStop ||
		       assemblyType == AssemblyType.HeaderDoorStop ||
		       assemblyType == AssemblyType.RightDoorJambFiller ||
		       assemblyType == AssemblyType.LeftDoorJambFiller ||
		       assemblyType == AssemblyType.DoorWallJambFiller ||
		       assemblyType == AssemblyType.Threshold;
	}

    /// <summary>
    /// The overrides shown serialize the instance to camelCase JSON with the assembly, part and
    /// fabrication converters, then read it back as their own type.
    /// </summary>
    public abstract AssemblyBase DeepCopy();
}
