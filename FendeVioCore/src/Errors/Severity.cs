/*
 * Two error levels; Fault comes first, so it is zero and the default.
 */
namespace FendeVioCore.Errors
{
	public enum Severity
	{
		Fault,
		Warning
	}
}
