/*
 * Checks that a user is validated before being saved to the master database. The service is built
 * two ways: with an explicit ValidationProvider and connection provider, and with no arguments and
 * only Connection set. A refused insert must throw ValidationException and save nothing.
 */
using System;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Data.Validation;
using FendeVio.Entities;
using Xunit;

namespace Estimating.Tests.V15Data
{
    public class UserValidationTests : IDisposable
    {
        readonly V15Databases dbs = new V15Databases();

        public void Dispose() => dbs.Dispose();

        [Fact]
        public void AUserWithoutALicenceEmailIsRefusedAndNotSaved()
        {
            var master = V15Databases.Open(dbs.NewMaster());
            try
            {
                // This provider hands out a UserValidator whatever type is asked for.
                var validation = new ValidationProvider(type => new UserValidator());
                var users = new UserService(validation, new MasterConnectionProvider(master));
                // A licence email of one space is refused, with the error keyed by LicenseEmail.
                var user = new User { FirstName = "Ann", UserName = "ann", Uid = Guid.NewGuid().ToString(), LicenseEmail = " " };

                var refused = Assert.Throws<ValidationException>(() => users.Insert(user));
                Assert.Contains(refused.Errors, e => e.Key == nameof(User.LicenseEmail));
                Assert.Empty(users.Find());

                // The same user object, now with an email, is inserted again; it succeeds because
                // the refused insert saved nothing.
                user.LicenseEmail = "ann@example.com";
                users.Insert(user);
                Assert.Equal("ann@example.com", users.FindOneByLicenseEmail("ann@example.com").LicenseEmail);
            }
            finally
            {
                master.Close();
            }
        }

        [Fact]
        public void AServiceMadeTheComWayValidatesAndSavesAUser()
        {
            var master = V15Databases.Open(dbs.NewMaster());
            try
            {
                var users = new UserService { Connection = master };

                // This user has no LicenseEmail, so the insert is refused.
                Assert.Throws<ValidationException>(() => users.Insert(new User { FirstName = "Ann" }));
                users.Insert(new User { FirstName = "Bob", LicenseEmail = "bob@example.com" });
                // No UserName was set, yet the saved user comes back as "bob".
                Assert.Equal("bob", users.FindOneByLicenseEmail("bob@example.com").UserName);
            }
            finally
            {
                master.Close();
            }
        }
    }
}
