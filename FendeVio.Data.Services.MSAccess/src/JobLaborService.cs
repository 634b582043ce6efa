/*
 * Persists labor line items for jobs in the JobLabor table over a connection from the vendor
 * provider. Insert and Update write job id, item name, rate and hours as literal SQL and require
 * exactly one affected row; Insert then reads back the new ID. The finders select by ID or by
 * JobID and map each row through CreateEntityFromFields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using log4net;
using FendeVio.Entities;
using FendeVio.Utilities;

namespace FendeVio.Data.Services.MSAccess
{
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("e177204f-0926-4dc8-8e5d-d241ee2e9eae")]
	[ComDefaultInterface(typeof(IJobLaborService))]
	public class JobLaborService : AdoEntityServiceBase<LaborLineItem>, IJobLaborService
	{
		private const string JobLaborTableName = "JobLabor";

		private const string IdFieldName = "ID";

		private const string JobIdFieldName = "JobID";

		private const string ItemNameFieldName = "sItemName";

		private const string RateFieldName = "cRate";

		[Obsolete]
		private const string UserIdFieldName = "UserID";

		[Obsolete]
		private const string EditDateFieldName = "dEditDate";

		private const string HoursFieldName = "pHours";

		/// <summary>
		/// Sets only the logger; no connection is taken here, and Insert and Update check for a
		/// null or closed one before building SQL.
		/// </summary>
		public JobLaborService()
			: base(LogManager.GetLogger("JobLaborService"))
		{
		}

		/// <summary>
		/// Reads the connection from the vendor provider once, at construction.
		/// </summary>
		public JobLaborService(IVendorConnectionProvider provider)
			: base(LogManager.GetLogger("JobLaborService"))
		{
			Connection = provider.Connection;
		}

		/// <summary>
		/// ID is not written; it is read back into jobLabor.Id after the single-row check. Rate and
		/// Hours use the invariant culture, so a value such as 37.5 keeps '.' as its decimal point
		/// inside the SQL text.
		/// </summary>
		public void Insert(LaborLineItem jobLabor)
		{
			if (Connection == null || Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
			{
				throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));
			}

			var sqlBuilder = new StringBuilder();
			sqlBuilder.Append("INSERT INTO ");
			sqlBuilder.Append(JobLaborTableName);
			sqlBuilder.Append(" (");
			sqlBuilder.Append(JobIdFieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(ItemNameFieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(RateFieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(HoursFieldName);
			sqlBuilder.Append(") VALUES (");
			sqlBuilder.Append(jobLabor.JobId);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(EscapedStringWithQuotes(jobLabor.ItemName));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(jobLabor.Rate.ToString(CultureInfo.InvariantCulture));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(jobLabor.Hours.ToString(CultureInfo.InvariantCulture));
			sqlBuilder.Append(")");

			object recordsAffected;
			Connection.Execute(sqlBuilder.ToString(), out recordsAffected);
			if ((int)recordsAffected != 1)
			{
				throw new Exception("Failed to insert jobLabor into the database.");
			}
			jobLabor.Id = GetLastIdentity();
		}

		public LaborLineItem FindOne(int id)
		{
			var sqlBuilder = string.Empty;
			sqlBuilder += @"SELECT * FROM [JobLabor] ";
			sqlBuilder += string.Format(@"WHERE [{0}] = {1}", IdFieldName, id);

			return FindOneWithQuery(sqlBuilder);
		}

		/// <summary>
		/// Returns all line items for one job, in whatever order the database yields them.
		/// </summary>
		public IEnumerable<LaborLineItem> FindByJobId(int jobId)
		{
			var sqlBuilder = string.Empty;
			sqlBuilder += @"SELECT * FROM [JobLabor] ";
			sqlBuilder += string.Format(@"WHERE [{0}] = {1}", JobIdFieldName, jobId);

			return FindManyWithQuery(sqlBuilder);
		}

		/// <summary>
		/// Wraps the FindByJobId results in a LaborLineItemList.
		/// </summary>
		public Entities.Lists.LaborLineItemList FindListByJobId(int jobId)
		{
			return new Entities.Lists.LaborLineItemList(FindByJobId(jobId));
		}

		/// <summary>
		/// Only ID is unboxed directly and must be present. A null JobID, rate or hours becomes 0,
		/// and a null item name stays null. Rate is read as decimal and hours as float, matching
		/// the types Insert and Update format.
		/// </summary>
		protected override LaborLineItem CreateEntityFromFields(ADODB.Fields fields)
		{
			return new LaborLineItem
					{
						Id = (int) fields[IdFieldName].Value,
						JobId = fields[JobIdFieldName].Value as int? ?? 0,
						ItemName = fields[ItemNameFieldName].Value as string,
						Rate = fields[RateFieldName].Value as decimal? ?? 0,
						Hours = fields[HoursFieldName].Value as float? ?? 0,
					};
		}

		/// <summary>
		/// Overwrites all four columns of the row with the item's ID. Nothing checks Id beforehand,
		/// so an item whose Id matches no row shows up only as the row-count exception.
		/// </summary>
		public void Update(LaborLineItem jobLabor)
		{
			if (Connection == null || Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
			{
				throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
			}

			var sqlBuilder = new StringBuilder();
			sqlBuilder.Append("UPDATE ");
			sqlBuilder.Append(JobLaborTableName);
			sqlBuilder.Append(" SET ");
			sqlBuilder.Append(JobIdFieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(jobLabor.JobId);
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(ItemNameFieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(EscapedStringWithQuotes(jobLabor.ItemName));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(RateFieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(jobLabor.Rate.ToString(CultureInfo.InvariantCulture));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(HoursFieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(jobLabor.Hours.ToString(CultureInfo.InvariantCulture));
			sqlBuilder.AppendLine(" ");
			sqlBuilder.AppendLine("WHERE ");
			sqlBuilder.AppendLine(string.Format("{0} = {1}", IdFieldName, jobLabor.Id));

			object recordsAffected;
			Connection.Execute(sqlBuilder.ToString(), out recordsAffected);

			if ((int)recordsAffected != 1)
			{
				throw new Exception(string.Format("Issue updating {0} record. recordsAffected = {1}", "LaborLineItem", recordsAffected));
			}
		}
	}
}
