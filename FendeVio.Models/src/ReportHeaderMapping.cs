using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace FendeVio.Models;

public class ReportHeaderMapping
{
	public List<ReportHeaderSlot> Slots { get; set; } = [];
	public byte[] LogoImageBytes { get; set; }

	/// <summary>
	/// The default header always has exactly eight slots. Slot 3 is intentionally empty, and the
	/// discard arm is never reached for indexes 0 to 7.
	/// </summary>
	public static ReportHeaderMapping CreateDefault() => new()
	{
		Slots = Enumerable.Range(0, 8).Select(i => i switch
	{
		0 => new ReportHeaderSlot("Job Name", ReportHeaderField.JobName),
		1 => new ReportHeaderSlot("Vendor", ReportHeaderField.JobVendorName),
		2 => new ReportHeaderSlot("Finish", ReportHeaderField.JobFinish),
		3 => new ReportHeaderSlot("", ReportHeaderField.None),
		4 => new ReportHeaderSlot("Phone", ReportHeaderField.JobPhone),
		5 => new ReportHeaderSlot("Email", ReportHeaderField.JobEmail),
		6 => new ReportHeaderSlot("Company", ReportHeaderField.JobCompany),
		7 => new ReportHeaderSlot("Estimator", ReportHeaderField.JobEstimator),
		_ => new ReportHeaderSlot("", ReportHeaderField.None)
	}).ToList()
	};
}

public class ReportHeaderLayout
{
	public string Name { get; set; } = "";
	public ReportHeaderMapping Mapping { get; set; } = new();
}

public static class ReportHeaderLayoutDefaults
{
	public const string SeededDefaultName = "Default";

	public static bool EnsureSeeded(TeamWbpSettings team)
	{
		team.HeaderLayouts ??= [];
		// Seeding happens only when the list is empty. A team that has any layouts but none named
		// "Default" is left unchanged.
		if (team.HeaderLayouts.Count > 0) return false;
		team.HeaderLayouts.Add(new ReportHeaderLayout { Name = SeededDefaultName, Mapping = ReportHeaderMapping.CreateDefault() });
		// A true result means the team object was modified here.
		return true;
	}

	public static ReportHeaderMapping ResolveForNewJob(TeamWbpSettings team, string userDefaultName)
	{
		// This also accepts a null team. EnsureSeeded, by contrast, dereferences its argument
		// without checking it.
		if (team?.HeaderLayouts == null || team.HeaderLayouts.Count == 0)
			return ReportHeaderMapping.CreateDefault();

		if (!string.IsNullOrWhiteSpace(userDefaultName))
		{
			// Names match case-insensitively, and if several layouts share a name, the first one
			// in list order wins.
			var match = team.HeaderLayouts.FirstOrDefault(l => string.Equals(l.Name, userDefaultName, StringComparison.OrdinalIgnoreCase));
			// The mapping is cloned so that editing a job's header leaves the team layout
			// untouched. The slots are new objects, but the logo byte array is the same instance.
			if (match != null) return CloneMapping(match.Mapping);
		}

		// A blank name or a name with no match returns the built-in mapping, not the team's seeded
		// "Default" layout.
		return ReportHeaderMapping.CreateDefault();
	}

	/// <summary>
	/// Each slot is rebuilt through its constructor, and the static text is copied separately
	/// because that constructor does not take it.
	/// </summary>
	public static ReportHeaderMapping CloneMapping(ReportHeaderMapping source) => new()
	{
		Slots = source.Slots.Select(s => new ReportHeaderSlot(s.CustomLabel, s.Field) { StaticTextValue = s.StaticTextValue }).ToList(),
		LogoImageBytes = source.LogoImageBytes
	};
}

public class ReportHeaderSlot
{
	public string CustomLabel { get; set; } = "";
	public ReportHeaderSlot() { }
	public ReportHeaderSlot(string label, ReportHeaderField field) { CustomLabel = label; Field = field; }
	/// <summary>
	/// The field is stored by enum member name, so reordering ReportHeaderField is harmless.
	/// Renaming a member, however, breaks reading of documents saved under the old name.
	/// </summary>
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public ReportHeaderField Field { get; set; }
	public string StaticTextValue { get; set; }
}

public class ReportParameter(string name, object value)
{
	public string Name { get; set; } = name;
	public object Value { get; set; } = value;
}

public class ReportProfile(string name)
{
	public string Name { get; set; } = name;
	public bool IsDefault { get; set; }
	/// <summary>
	/// Parameters are grouped per report under the report's id string, and each report has its own
	/// ordered list.
	/// </summary>
	public Dictionary<string, List<ReportParameter>> ParametersByReportId { get; set; } = new();
}

public class ReportSettings : ISupportInitialize
{
	public LabelReportSettings LabelReportSettings { get; set; }
	public GlassLabelReportSettings GlassLabelReportSettings { get; set; }

	/// <summary>
	/// The header-related strings are omitted from the document when null, so older documents
	/// without them load as null.
	/// </summary>
	[MongoDB.Bson.Serialization.Attributes.BsonIgnoreIfNull]
	public string DefaultHeaderLayoutName { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonIgnoreIfNull]
	public string PersonalHeaderName { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonIgnoreIfNull]
	public string PersonalHeaderPhone { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonIgnoreIfNull]
	public string PersonalHeaderEmail { get; set; }
	/// <summary>
	/// ReportOrder is left out of the document when it is null, so a null value and a stored value
	/// must both be handled when it is read back.
	/// </summary>
	[MongoDB.Bson.Serialization.Attributes.BsonIgnoreIfNull]
	public List<int> ReportOrder { get; set; }

	/// <summary>
	/// The constructor supplies defaults for the nested settings, and deserialization may then
	/// replace them.
	/// </summary>
	public ReportSettings()
	{
		LabelReportSettings = new LabelReportSettings();
		GlassLabelReportSettings = new GlassLabelReportSettings();
	}

	public void BeginInit() { }

	public void EndInit()
	{
		// A stored document can hold an explicit null for either nested settings object, which
		// would overwrite the instances the constructor made. These lines restore them.
		LabelReportSettings ??= new LabelReportSettings();
		GlassLabelReportSettings ??= new GlassLabelReportSettings();
		// Glass label settings have no EndInit, so only the part-label migration runs when the
		// report settings finish loading.
		LabelReportSettings?.EndInit();
	}
}

public class LabelReportSettings : ISupportInitialize
{
	public LabelReportSettings()
	{
		// LARGE FORMAT (Standard engineered sequence)
		LargeField1 = LabelField.ElevationMark;    // Row 1 Left (Limit 2)
		LargeField2 = LabelField.Length;           // Row 2 Left
		LargeField3 = LabelField.Assembly;         // Row 3
		LargeField4 = LabelField.StockNumber;      // Row 4
		LargeField5 = LabelField.PartNumber;       // Row 5
		LargeField6 = LabelField.Finish;           // Row 6
		LargeField7 = LabelField.Description;      // Row 7
		LargeField8 = LabelField.None;             // Row 8
		LargeField9 = LabelField.CutLabel;         // Row 9 Left (00, 01)
		LargeField10 = LabelField.MiterAngles;     // Row 9 Right (45/90)
		LargeField11 = LabelField.Job;            // Row 10 Left

		// SMALL FORMAT
		SmallField1 = LabelField.JobElevationShorthand;
		SmallField2 = LabelField.Length;
		SmallField3 = LabelField.Assembly;
		SmallField4 = LabelField.StockNumber;
		SmallField5 = LabelField.PartNumber;

		// Markers and the legend are on by default, and a stored false value overrides these
		// defaults on load.
		DisplayMarkers = true;
		PrintLabelLegend = true;
	}

	public bool DisplayMarkers { get; set; }
	public bool PrintLabelLegend { get; set; }
	public LabelSize SelectedSize { get; set; }

	/// <summary>
	/// The label fields are stored by enum member name, so renaming a LabelField member stops older
	/// documents from loading that value.
	/// </summary>
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public LabelField SmallField1 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public LabelField SmallField2 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public LabelField SmallField3 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public LabelField SmallField4 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public LabelField SmallField5 { get; set; }

	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public LabelField LargeField1 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public LabelField LargeField2 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public LabelField LargeField3 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public LabelField LargeField4 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public LabelField LargeField5 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public LabelField LargeField6 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public LabelField LargeField7 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public LabelField LargeField8 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public LabelField LargeField9 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public LabelField LargeField10 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public LabelField LargeField11 { get; set; }

	// --- BACKWARDS COMPATIBILITY SHIMS ---
	// These capture the old variables so Mongo and JSON don't crash during deserialization
	[MongoDB.Bson.Serialization.Attributes.BsonElement("selectedTemplate")]
	[MongoDB.Bson.Serialization.Attributes.BsonIgnoreIfDefault]
	[Newtonsoft.Json.JsonProperty("selectedTemplate", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
	private LabelLayout? _legacySelectedTemplate { get; set; }

	/// <summary>
	/// These private shims exist so both serializers bind the old element names instead of failing
	/// on them. Because default values are ignored, a shim that has been cleared to null is left
	/// out the next time the object is saved.
	/// </summary>
	[MongoDB.Bson.Serialization.Attributes.BsonElement("elevationIdentifierSlot")]
	[MongoDB.Bson.Serialization.Attributes.BsonIgnoreIfDefault]
	[Newtonsoft.Json.JsonProperty("elevationIdentifierSlot", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
	private string _legacyElevationIdentifierSlot { get; set; }

	public void BeginInit() { }

	public void EndInit()
	{
		// Migration: If an old job is opened, translate 'selectedTemplate' into 'SmallFieldX' and 'LargeFieldX'
		if (_legacySelectedTemplate != null)
		{
			// We check the legacy template to determine the user's intended SelectedSize
			if (_legacySelectedTemplate == LabelLayout.SmallA || _legacySelectedTemplate == LabelLayout.SmallB)
			{
				// Small A and Small B both map to the single small size, and Large A and Large B
				// both map to large. The A/B distinction is not carried over.
				SelectedSize = LabelSize.Small;
			}
			else if (_legacySelectedTemplate == LabelLayout.LargeA || _legacySelectedTemplate == LabelLayout.LargeB)
			{
				SelectedSize = LabelSize.Large;
			}
			else
			{
				// Any other legacy template value, including ones this code does not list, falls
				// back to the small size.
				SelectedSize = LabelSize.Small;
			}

			// Wipe the legacy variable so modern EndInit isn't triggered repeatedly
			_legacySelectedTemplate = null;

			// A fresh instance only serves as a source of constructor defaults. Its legacy
			// template is null, so nothing here recurses into migration.
			var defaults = new LabelReportSettings();
			// Only the field set for the chosen size is reset. The other size keeps whatever
			// values were deserialized.
			if (SelectedSize == LabelSize.Small)
			{
				SmallField1 = defaults.SmallField1;
				SmallField2 = defaults.SmallField2;
				SmallField3 = defaults.SmallField3;
				SmallField4 = defaults.SmallField4;
				SmallField5 = defaults.SmallField5;
			}
			else
			{
				LargeField1 = defaults.LargeField1;
				LargeField2 = defaults.LargeField2;
				LargeField3 = defaults.LargeField3;
				LargeField4 = defaults.LargeField4;
				LargeField5 = defaults.LargeField5;
				LargeField6 = defaults.LargeField6;
				LargeField7 = defaults.LargeField7;
				LargeField8 = defaults.LargeField8;
				LargeField9 = defaults.LargeField9;
				LargeField10 = defaults.LargeField10;
				LargeField11 = defaults.LargeField11;
			}
		}

		// Strip legacy slot fields if they exist
		if (!string.IsNullOrEmpty(_legacyElevationIdentifierSlot))
		{
			// Clearing the value means the old element is dropped on the next save. Its content is
			// never read.
			_legacyElevationIdentifierSlot = null;
		}
	}
}

public class GlassLabelReportSettings
{
	public GlassLabelReportSettings()
	{
		// Default Large Label Layout:
		LargeGlassField1 = GlassLabelField.ProductLabel; // Row 1 Left
		LargeGlassField2 = GlassLabelField.GlassType;    // Row 2 Left
		LargeGlassField3 = GlassLabelField.Cut;          // Row 3 Left
		LargeGlassField4 = GlassLabelField.None;         // Row 4 Left
		LargeGlassField5 = GlassLabelField.Description;  // Row 5 Left
		LargeGlassField6 = GlassLabelField.None;         // Row 6 Left

		LargeGlassField7 = GlassLabelField.ElevationMark;// Row 1 Right
		LargeGlassField8 = GlassLabelField.CustomCut;    // Row 2 Right
		LargeGlassField9 = GlassLabelField.None;         // Row 3 Right
		LargeGlassField10 = GlassLabelField.None;        // Row 4 Right
		LargeGlassField11 = GlassLabelField.JobName;     // Row 7 Left
		LargeGlassField12 = GlassLabelField.LiteThickness;// Row 7 Right

		// Default Small Label
		SmallGlassField1 = GlassLabelField.ProductLabel;
		SmallGlassField2 = GlassLabelField.ElevationMark;
		SmallGlassField3 = GlassLabelField.Cut;
		SmallGlassField4 = GlassLabelField.CustomCut;
		SmallGlassField5 = GlassLabelField.Description;
		SmallGlassField6 = GlassLabelField.None;

		PrintLabelLegend = true;
	}

	public bool PrintLabelLegend { get; set; }
	public LabelSize SelectedSize { get; set; }

	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public GlassLabelField SmallGlassField1 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public GlassLabelField SmallGlassField2 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public GlassLabelField SmallGlassField3 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public GlassLabelField SmallGlassField4 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public GlassLabelField SmallGlassField5 { get; set; }
	/// <summary>
	/// This field carries no string representation attribute, so it is stored in the default enum
	/// form, unlike the other glass fields.
	/// </summary>
	public GlassLabelField SmallGlassField6 { get; set; }

	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public GlassLabelField LargeGlassField1 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public GlassLabelField LargeGlassField2 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public GlassLabelField LargeGlassField3 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public GlassLabelField LargeGlassField4 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public GlassLabelField LargeGlassField5 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public GlassLabelField LargeGlassField6 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public GlassLabelField LargeGlassField7 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public GlassLabelField LargeGlassField8 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public GlassLabelField LargeGlassField9 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public GlassLabelField LargeGlassField10 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public GlassLabelField LargeGlassField11 { get; set; }
	[MongoDB.Bson.Serialization.Attributes.BsonRepresentation(MongoDB.Bson.BsonType.String)]
	public GlassLabelField LargeGlassField12 { get; set; }

	// --- BACKWARDS COMPATIBILITY SHIMS ---
	[MongoDB.Bson.Serialization.Attributes.BsonElement("selectedTemplate")]
	[MongoDB.Bson.Serialization.Attributes.BsonIgnoreIfDefault]
	[Newtonsoft.Json.JsonProperty("selectedTemplate", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
	private LabelLayout? _legacySelectedTemplate { get; set; }

	[MongoDB.Bson.Serialization.Attributes.BsonElement("elevationIdentifierSlot")]
	[MongoDB.Bson.Serialization.Attributes.BsonIgnoreIfDefault]
	[Newtonsoft.Json.JsonProperty("elevationIdentifierSlot", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
	private string _legacyElevationIdentifierSlot { get; set; }

}
