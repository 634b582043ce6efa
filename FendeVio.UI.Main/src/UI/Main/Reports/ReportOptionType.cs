/*
 * Value kinds a report option can hold, from boolean to string.
 */
namespace FendeVio.UI.Main.Reports
{
	public enum ReportOptionType
	{
		Boolean,
		DateTime,
		Integer,
		Float,
		String,
	}
}
