namespace FendeVio.Modules.Main.Services;

/// <summary>
/// Lets windows that are not aware of the JOB ROOT contract
/// (Report Designer, Print Preview, CAD Explorer, Vendor List, every dialog
/// that edits a job without a SOCKET session) respect normal session lock.
/// These instances may accept the view but the host JobPane will set
/// <c>IsReadOnly=true</c> on the panes when another instance prevents taking socket
/// hold.
///
/// Registered as a singleton by <c>ContentProviderBase.RegisterServices</c>. Window VMs inject this and check
/// <see cref="IsReady"/> before applying mutations: if the editor has not opened (or has closed) the job, the write must be
/// dropped or routed through the editor's save path.
/// </summary>
public interface IEditorJobGate
{
	/// <summary>
	/// True only between a successful OpenJobRoot and the matching CloseJobRoot. Window VMs must check
	/// this before applying mutations that would otherwise survive past the editor's close.
	/// </summary>
	bool IsReady { get; }

	/// <summary>
	/// Editor (or any host with the SOCKET session) calls this on successful
	/// open. Last-wins: the most recent attached open delegate is used by <see cref="OpenAsync"/>.
	/// </summary>
	void Attach(Func<string, bool, CancellationToken, Task<EditorJobOpenOutcome>> open);

	/// <summary>
	/// Editor (or any host with the SOCKET session) calls this on close / app shutdown.
	/// Only the currently-attached delegate can detach itself; mismatched calls are ignored so a stale editor cannot clobber a new caller.
	/// </summary>
	void Detach(Func<string, bool, CancellationToken, Task<EditorJobOpenOutcome>> open);

	/// <summary>
	/// Ask the current HOST to open the SOCKET session, load JobRoot, and populate window caches. Returns the outcome and last session
	/// (useful for dialog callers to know when the job has been locked by another editor).
	///
	/// Multi-caller windows coupled to the same JOB-ROOT invariant should share a single call by resolving the Job-scoped <c>JobSession</c> registered in the EditorSessionHost registry, rather than
	/// each calling <see cref="OpenAsync"/>.
	/// </summary>
	Task<EditorJobOpenOutcome> OpenAsync(string jobId, bool takeControl, CancellationToken cancellationToken);
}
