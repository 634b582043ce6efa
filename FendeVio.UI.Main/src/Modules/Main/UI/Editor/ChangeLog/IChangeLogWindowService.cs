namespace FendeVio.Modules.Main.UI.Editor.ChangeLog;

/// <summary>
/// MDI child window that surfaces the editor's change-log rows
/// (own saves + remote arrivals) on demand for auditing.
/// </summary>
public interface IChangeLogWindowService
{
	/// <summary>Show (or focus, if already open) the change-log window.</summary>
	void Show(Action? onClosed = null);

	/// <summary>Close the window if it's currently open; no-op otherwise.</summary>
	void Close();
}
