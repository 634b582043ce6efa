/*
 * Empty class with only a parameterless constructor; holds no state.
 */
namespace FendeVio.Core.Metadata
{
	public class PressurePlateRow
	{
		public PressurePlateRow()
		{
		}
	}
}
