using Newtonsoft.Json;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
public class OperableWindowItem
{
	public OperableWindowItem()
	{
	}

	/// <summary>
	/// Description will be copied from OperableWindowInstruction - for scheduling queues:  width, height, Quantity, and Description.
	/// </summary>
	public string Description
	{
		get;
		set;
	}

	public string Label
	{
		get;
		set;
	}

	public double Width
	{
		get;
		set;
	}

	public double Height
	{
		get;
		set;
	}

	/// <summary>
	/// A double rather than an int, so fractional quantities are possible.
	/// </summary>
	public double Quantity
	{
		get;
		set;
	}

	/// <summary>
	/// The Id of the Elevation (or OperableWindowInstruction) that produced this scheduling item.
	/// Required for per-elevation, per-operable-window-type scheduling exports — without it two
	/// elevations of the same operable window are indistinguishable down-stream and either get
	/// merged by description lookup or grouped together at quantities times more than they should be.
	/// </summary>
	public string ElevationId
	{
		get;
		set;
	}

	/// <summary>The name of the elevation the window is in, for schedules.</summary>
	public string ElevationName
	{
		get;
		set;
	}

	/// <summary>
	/// The Elevation.Mark (e.g. "D1") for this operable window item. Copied alongside ElevationId
	/// so downstream code grouping by elevation can use the mark directly without an Id-to-Mark
	/// lookup pass. Null when the source is a bare OperableWindowInstruction (no elevation context).
	/// </summary>
	public string ElevationMark
	{
		get;
		set;
	}

	/// <summary>
	/// The glass product object is held by reference, not copied.
	/// </summary>
	public GlassProduct GlassProduct
	{
		get;
		set;
	}

	public string GlassType
	{
		get;
		set;
	}



}
}
