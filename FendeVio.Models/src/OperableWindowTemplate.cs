/*
 * Defines stored operable window templates: a base with deducts, glass bites and a default
 * profile, a standard panel template with panels and a divide orientation, and hung and sliding
 * variants that add rows and columns. The description constructors set Type and, for hung and
 * sliding, a starting Divide; the parameterless ones leave both at their defaults. EndInit on the
 * standard template converts a legacy stored orientation into Divide and stamps Version 1, so a
 * later EndInit on the same data skips the conversion.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace FendeVio.Models
{
public abstract class OperableWindowTemplate : MongoModel, ISupportInitialize
{
	public abstract void BeginInit();

	public abstract void EndInit();

	[Range(0, 10)]
	public double DefaultProfile
	{
		get;
		set;
	} = 1;

	public OperableWindowTemplate()
	{
	}

	public OperableWindowTemplate(string description)
	{
		Description = description;
	}

	public string Description
	{
		get;
		set;
	}

	public string ShowLabel
	{
		get;
		set;
	}

	public string DatasetId
	{
		get;
		set;
	}

	public string Id
	{
		get;
		set;
	}

	public double HeightDeduct
	{
		get;
		set;
	}

	public double WidthDeduct
	{
		get;
		set;
	}

	public double LeftGlassBite
	{
		get;
		set;
	}

	public double RightGlassBite
	{
		get;
		set;
	}

	public double TopGlassBite
	{
		get;
		set;
	}

	public double BottomGlassBite
	{
		get;
		set;
	}

	[BsonRepresentation(BsonType.String)]
	[JsonConverter(typeof(StringEnumConverter))]
	public OperableWindowTemplateType Type
	{
		get;
		set;
	}
}

public class StandardPanelWindowTemplate : OperableWindowTemplate
{
	public List<WindowPanel> WindowPanels { get; set; } = new List<WindowPanel>();

	/// <summary>
	/// Leaves Type at its default value.
	/// </summary>
	public StandardPanelWindowTemplate() : base()
	{

	}

	public StandardPanelWindowTemplate(string description) : base(description)
	{
		Type = OperableWindowTemplateType.Standard;
	}

	[BsonRepresentation(BsonType.String)]
	[JsonConverter(typeof(StringEnumConverter))]
	public Orientation Divide
	{
		get;
		set;
	}

	public override void BeginInit()
	{
		
	}

	/// <summary>
	/// Legacy templates stored an "orientation" value in the opposite sense of Divide, with the
	/// panel swings mirrored to match. When that value is present it is converted into Divide
	/// (Vertical becomes Horizontal, anything else Vertical), removed, and every panel's swing
	/// is mirrored (Left/Right and Top/Bottom swapped).
	/// </summary>
	public override void EndInit()
	{
		// Version 1 or above means the data is already converted; null or anything below 1 falls
		// through to the conversion.
		if(Version is not null and >= 1)
		{
			return;
		}

		// A null ExData or a missing key skips the conversion but still stamps the version below.
		if(ExData?.TryGetValue("orientation", out object stored) ?? false)
		{
			// The stored value may be an Orientation, a string or a number from extra elements.
			Divide = IsStoredVertical(stored)
				? Orientation.Horizontal
				: Orientation.Vertical;
			// Removing the key stops the old value from being saved back with the extra elements.
			ExData.Remove("orientation");

			foreach(WindowPanel panel in WindowPanels)
			{
				// Swing values other than the four sides pass through unchanged.
				panel.Swing = panel.Swing switch
				{
					Side.Left => Side.Right,
					Side.Right => Side.Left,
					Side.Top => Side.Bottom,
					Side.Bottom => Side.Top,
					_ => panel.Swing
				};
			}
		}

		Version = 1;
	}

	private static bool IsStoredVertical(object stored)
	{
		// For example, the string "vertical" parses case-insensitively to Vertical and gives true,
		// so Divide becomes Horizontal; any other type gives false and so Vertical.
		return stored switch
		{
			Orientation o => o == Orientation.Vertical,
			string s => System.Enum.TryParse(s, true, out Orientation parsed) && parsed == Orientation.Vertical,
			int or long or double => System.Convert.ToInt64(stored) == (long)Orientation.Vertical,
			_ => false
		};
	}
}

public class HungWindowTemplate : StandardPanelWindowTemplate
{
	public HungWindowTemplate() : base()
	{
	}

	public HungWindowTemplate(string description) : base(description)
	{
		Type = OperableWindowTemplateType.Hung;
		// Hung templates start divided vertically, sliding ones horizontally.
		Divide = Orientation.Vertical;
	}

	public int Rows
	{
		get;
		set;
	}

	public int Columns
	{
		get;
		set;
	}
}

public class SlidingWindowTemplate : StandardPanelWindowTemplate
{
	public SlidingWindowTemplate() : base()
	{
	}

	public SlidingWindowTemplate(string description) : base(description)
	{
		Type = OperableWindowTemplateType.Sliding;
		Divide = Orientation.Horizontal;
	}

	public int Rows
	{
		get;
		set;
	}

	public int Columns
	{
		get;
		set;
	}
}

public class WindowPanel : MongoModel
{
	[BsonRepresentation(BsonType.String)]
	[JsonConverter(typeof(StringEnumConverter))]
	public Side Swing { get; set; }

	[Range(0, 10)]
	public double? Profile { get; set; }
}
}
