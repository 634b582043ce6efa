/*
 * Keeps a per-job edit lock in the sLockedByUid column of JobSummary, where null or empty means
 * unlocked. ObtainJobLock reads the current holder through GetUidOfUserWithLock and, unless
 * forced, gives up when anyone holds the lock; otherwise it writes the caller's uid.
 * ReleaseJobLock clears the column only when the stored uid equals the caller's.
 */
using System;
using System.Runtime.InteropServices;
using log4net;

namespace FendeVio.Data.Services.MSAccess
{
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("DF44CA2D-7903-46E6-A687-23298542F235")]
	public class JobLockService : IJobLockService
	{
		private readonly ILog logger;

		private readonly ADODB.Connection connection;

		public JobLockService(IVendorConnectionProvider vendorConnectionProvider)
		{
			logger = LogManager.GetLogger("JobLockService");
			connection = vendorConnectionProvider.Connection;
		}

		/// <summary>
		/// Without force, any existing holder makes this return false, even when that holder is uid
		/// itself. A null uid is written as '', which GetUidOfUserWithLock later reads as unlocked.
		/// </summary>
		public bool ObtainJobLock(int jobId, string uid, bool force = false)
		{
			if (!force && !string.IsNullOrEmpty(GetUidOfUserWithLock(jobId)))
			{
				return false;
			}

			object rowsAffected;
			connection.Execute(string.Format("UPDATE JobSummary Set sLockedByUid = '{0}' WHERE JobID = {1}", EscapeQuotes(uid), jobId), out rowsAffected);

			if ((int)rowsAffected != 1)
			{
				throw new Exception("Locking the job failed. Unexpected recordsAffected value: " + rowsAffected);
			}

			return true;
		}

		/// <summary>
		/// Throws when no JobSummary row has this id. Otherwise it returns the stored uid, which is
		/// null for a job whose column is null.
		/// </summary>
		public string GetUidOfUserWithLock(int jobId)
		{
			var finder = string.Format("SELECT sLockedByUid FROM JobSummary WHERE JobID = {0}", jobId);
			logger.Debug(finder);
			var recordset = new ADODB.Recordset();
			recordset.CursorLocation = ADODB.CursorLocationEnum.adUseClient;
			recordset.Open(finder, connection, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly);
			if (recordset.EOF)
			{
				throw new InvalidOperationException(string.Format("Cannot lock the job with id '{0}' because it does not appear to exist.", jobId));
			}
			var uidThatOwnsLock = recordset.Fields["sLockedByUid"].Value as string;
			recordset.Close();

			return uidThatOwnsLock;
		}

		/// <summary>
		/// The affected-row count is not checked, so releasing with a uid that does not hold the
		/// lock leaves the lock in place without any error.
		/// </summary>
		public void ReleaseJobLock(int jobId, string uid)
		{
			object rowsAffected;
			var query = string.Format("UPDATE JobSummary Set sLockedByUid = Null WHERE JobID = {0} AND sLockedByUid = '{1}'", jobId, EscapeQuotes(uid));
			logger.Debug(query);
			connection.Execute(query, out rowsAffected);
		}

		/// <summary>
		/// Doubles single quotes for SQL string literals, so a'b becomes a''b; null becomes an
		/// empty string.
		/// </summary>
		private static string EscapeQuotes(string value)
		{
			return (value ?? string.Empty).Replace("'", "''");
		}
	}
}
