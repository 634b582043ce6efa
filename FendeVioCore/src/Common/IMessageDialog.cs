/*
 * Contract for displaying a message text under a given caption.
 */
namespace FendeVioCore.Common
{
	public interface IMessageDialog
	{
		void ShowMessage(string message, string caption);
	}
}
