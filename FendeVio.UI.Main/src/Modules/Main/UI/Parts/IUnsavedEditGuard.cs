using System.Threading.Tasks;

namespace FendeVio.Modules.Main.UI.Parts {
	/// <summary>
	/// Implemented by the quick entry view so the parts picker can ask it before leaving.
	/// </summary>
	public interface IUnsavedEditGuard
	{
		/// <summary>
		/// Called by PartsPickerView before it cancels a back-navigation triggered while the quick entry
		/// view has in-progress input. Returns true if the input was committed (navigation should
		/// be retried), false if discarded (navigation should proceed as-is). If saveCustomPart
		/// throws, the exception propagates rather than returning false.
		/// </summary>
		Task<bool> ConfirmLeaveAsync();
	}
}
