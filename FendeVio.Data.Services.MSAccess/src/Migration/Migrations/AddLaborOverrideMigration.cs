/*
 * Adds a nullable CURRENCY column, JobLaborOverride, to JobSummary only when it is absent, so a
 * second run changes nothing.
 */
using System;

namespace FendeVio.Data.Services.MSAccess.Migration.Migrations
{
    public class AddLaborOverrideMigration: DbMigration
    {
        public override Guid Key => new Guid("DAEFE65F-8064-4A46-A0DF-6F4B650EFB91");
        internal override void RunMigration()
        {
            if (!FieldExistsInTable("JobSummary", "JobLaborOverride"))
            {
                Execute("ALTER TABLE [JobSummary] ADD COLUMN [JobLaborOverride] CURRENCY");
            }
        }
    }
}
