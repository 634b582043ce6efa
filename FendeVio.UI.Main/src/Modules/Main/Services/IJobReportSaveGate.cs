namespace FendeVio.Modules.Main.Services;

/// <summary>
/// Answers whether a report's "Save"-to-persist controls should be
/// enabled for the current job, based on whether the user holds this job's SOCKET
/// lock.
/// </summary>
public interface IJobReportSaveGate
{
	/// <summary>
	/// Report save controls should follow this on every check, because the socket lock can change
	/// while a report is open.
	/// </summary>
	bool IsSavingEnabled();
}
