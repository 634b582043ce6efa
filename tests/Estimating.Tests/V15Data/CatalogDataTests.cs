/*
 * Round-trips catalog data through vendor and hardware database files opened with ADODB. The tests
 * cover parts with per-finish prices, framing systems and their component parts, a rolled-back
 * transaction, copying every part from one vendor catalog to another, and hardware part edits.
 * V15Databases, held by the test instance, creates the database files and is disposed after each
 * test. Each test opens its own connection and closes it in a finally block. The copy tests close
 * theirs before calling PartCopyService, which is given only the file paths.
 */
using System;
using System.Linq;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services;
using Xunit;

namespace Estimating.Tests.V15Data
{
    public class CatalogDataTests : IDisposable
    {
        /// <summary>
        /// There is one set of database files per test instance, because xUnit creates an instance
        /// for each test.
        /// </summary>
        readonly V15Databases dbs = new V15Databases();

        public void Dispose() => dbs.Dispose();

        /// <summary>
        /// price0 is the price at finish index 0. price3, when given, adds a second price at finish
        /// index 3, so GetPrice(3) reads back null when it is left out.
        /// </summary>
        static Part NewPart(string number, decimal price0, decimal? price3)
        {
            // The description holds double quotes for inches, and the float fields use values that
            // are exact in binary, so equality can be asserted after the round trip.
            var part = new Part
            {
                PartNumber = number,
                PartType = "Stock",
                Description = "Mullion 1-3/4\" x 4-1/2\"",
                Multiplier = 1.25f,
                StockLength = 288f,
                Weight = 1.375f,
                PackageQuantity = 4,
                DoesNotNeedCleanupCuts = true,
                Supplier = "Metals Inc.",
                LastModified = new DateTime(2024, 1, 2, 3, 4, 5),
            };
            part.Finishes.Add(new PartFinish { Index = 0, UnitPrice = price0 });
            if (price3.HasValue)
            {
                part.Finishes.Add(new PartFinish { Index = 3, UnitPrice = price3 });
            }
            return part;
        }

        /// <summary>
        /// Builds the framing system service over the given provider, together with its component
        /// part service and updater.
        /// </summary>
        static FramingSystemService FramingSystems(VendorConnectionProvider provider) =>
            new FramingSystemService(provider, new FramingComponentPartService(provider), new FramingSystemUpdater());

        [Fact]
        public void PartsAndAFramingSystemAreSavedAndReadBackWithTheirTypes()
        {
            var vendor = V15Databases.Open(dbs.NewVendor());
            try
            {
                var provider = new VendorConnectionProvider(vendor);
                var parts = new PartService(provider);
                var part = NewPart("MUL-450", 12.3456m, null);
                // The part read back must carry the same PartID as the object that was inserted.
                parts.Insert(part);

                var read = parts.FindOne("MUL-450");
                Assert.Equal(part.PartID, read.PartID);
                Assert.Equal(1.25f, read.Multiplier);
                Assert.Equal(288f, read.StockLength);
                Assert.Equal(1.375f, read.Weight);
                Assert.Equal(4, read.PackageQuantity);
                Assert.True(read.DoesNotNeedCleanupCuts);
                Assert.Equal("Mullion 1-3/4\" x 4-1/2\"", read.Description);
                // The decimal price keeps all four decimal places, and finish index 3 has no price
                // at all.
                Assert.Equal(12.3456m, read.GetPrice(0));
                Assert.Null(read.GetPrice(3));
                Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), read.LastModified);

                var framingSystems = FramingSystems(provider);
                var system = new FramingSystem
                {
                    Description = "Center set 4-1/2\"", FrameType = "Storefront", GlassThickness = 1, Profile = 1.75,
                    HeadProfile = 1.75, SillProfile = 1.75, VerticalProfile = 1.75, HorizontalProfile = 1.75,
                    HasHeadReceptor = true, HeadReceptorProfile = 0.5, WallJambsInterruptHead = true, LastModified = DateTime.Today,
                };
                framingSystems.Insert(system);
                // The component links the part to the system as component 1. Components is keyed
                // by component id, so Components[1] reads it back.
                new FramingComponentPartService(provider).Insert(new ComponentPart
                {
                    SystemId = system.Id, PartId = part.PartID, ComponentId = 1, Quantity = 2, Index = 0, LengthAdjustment = -0.125f,
                    LastModified = DateTime.Today, Spacing = 24.5,
                });

                var readSystem = framingSystems.FindOne(system.Id);
                Assert.Equal("Center set 4-1/2\"", readSystem.Description);
                Assert.Equal(1.75, readSystem.Profile);
                Assert.True(readSystem.HasHeadReceptor);
                Assert.Equal(0.5, readSystem.HeadReceptorProfile);
                Assert.True(readSystem.WallJambsInterruptHead);
                var component = readSystem.Components[1].Single();
                Assert.Equal(part.PartID, component.PartId);
                Assert.Equal(2, component.Quantity);
                Assert.Equal(-0.125f, component.LengthAdjustment);
                Assert.Equal(24.5, component.Spacing);
                // The part is found through the framing system it is a component of.
                Assert.Equal(new[] { "MUL-450" }, parts.FindPartsByFramingSystem(system.Id).Select(p => p.PartNumber));
            }
            finally
            {
                vendor.Close();
            }
        }

        [Fact]
        public void ATransactionRolledBackLeavesNothing()
        {
            var vendor = V15Databases.Open(dbs.NewVendor());
            try
            {
                var provider = new VendorConnectionProvider(vendor);
                var transactions = new AdodbVendorTransactionService(provider);
                var parts = new PartService(provider);
                var jobs = new JobService(provider);

                // Parts and jobs share one provider, so both inserts fall inside the transaction
                // begun here. The part is still visible before the rollback.
                transactions.BeginTransaction();
                parts.Insert(NewPart("ROLLED-BACK", 1m, 2m));
                jobs.Insert(new JobModel { Name = "Rolled back" });
                Assert.NotNull(parts.FindOne("ROLLED-BACK"));
                transactions.RollbackTransaction();

                // After the rollback neither row exists, and the new vendor file holds no jobs at
                // all.
                Assert.Null(parts.FindOne("ROLLED-BACK"));
                Assert.Null(jobs.FindByName("Rolled back"));
                Assert.Empty(jobs.Find());
            }
            finally
            {
                vendor.Close();
            }
        }

        [Fact]
        public void CopyAllPartsToVendorUpdatesMatchingPartsAndAddsTheRest()
        {
            var fromPath = dbs.NewVendor("From");
            var toPath = dbs.NewVendor("To");
            var from = V15Databases.Open(fromPath);
            var to = V15Databases.Open(toPath);
            try
            {
                // Both catalogs get the same two finishes in the same order before any parts are
                // added.
                foreach (var catalog in new[] { from, to })
                {
                    var finishes = new FinishService(new VendorConnectionProvider(catalog));
                    finishes.Insert(new Finish { Name = "Clear" });
                    finishes.Insert(new Finish { Name = "Bronze" });
                }
                var fromParts = new PartService(new VendorConnectionProvider(from));
                fromParts.Insert(NewPart("A-100", 10m, 11m));
                fromParts.Insert(NewPart("B-200", 20m, null));
                var toParts = new PartService(new VendorConnectionProvider(to));
                toParts.Insert(NewPart("A-100", 1m, 1m));
                toParts.Insert(NewPart("Z-900", 90m, null));
            }
            finally
            {
                // Both connections are closed before the copy, which opens the catalogs from their
                // paths.
                from.Close();
                to.Close();
            }

            NoWpfOnThisMachine.Install();
            new PartCopyService().CopyAllPartsToVendor(fromPath, toPath);

            var target = V15Databases.Open(toPath);
            try
            {
                var targetProvider = new VendorConnectionProvider(target);
                // The finishes are not duplicated: the target still has Clear at index 0 and
                // Bronze at index 1.
                Assert.Equal(new[] { "Clear:0", "Bronze:1" }, new FinishService(targetProvider).Find().Select(f => f.Name + ":" + f.Index));
                var parts = new PartService(targetProvider).FindAll().ToDictionary(p => p.PartNumber);
                // A-100 takes the source prices of 10 and 11 over its own, B-200 is added, and
                // Z-900, which only the target had, stays.
                Assert.Equal(new[] { "A-100", "B-200", "Z-900" }, parts.Keys.OrderBy(k => k));
                Assert.Equal(10m, parts["A-100"].GetPrice(0));
                Assert.Equal(11m, parts["A-100"].GetPrice(3));
                Assert.Equal(20m, parts["B-200"].GetPrice(0));
                Assert.Equal(90m, parts["Z-900"].GetPrice(0));
            }
            finally
            {
                target.Close();
            }
        }

        /// <summary>Whether this process still holds the file open (Linux: a /proc/self/fd link names it).</summary>
        static bool IsHeldOpen(string path) =>
            System.IO.Directory.GetFiles("/proc/self/fd").Any(fd =>
            {
                // A descriptor can close between listing and reading its link, and reading it may
                // then fail with an IOException. Such an entry counts as not naming the file.
                try { return new System.IO.FileInfo(fd).LinkTarget == path; }
                catch (System.IO.IOException) { return false; }
            });

        [Fact]
        public void CopyAllPartsToVendorLeavesNeitherCatalogOpen()
        {
            // The catalogs are only created here and never opened by the test, so any handle still
            // open afterwards was left by CopyAllPartsToVendor.
            var fromPath = dbs.NewVendor("From");
            var toPath = dbs.NewVendor("To");

            NoWpfOnThisMachine.Install();
            new PartCopyService().CopyAllPartsToVendor(fromPath, toPath);

            Assert.False(IsHeldOpen(fromPath));
            Assert.False(IsHeldOpen(toPath));
        }

        [Fact]
        public void AHardwarePartWhoseNumberIsChangedIsUpdatedInItsOwnRow()
        {
            // A hardware database is created at a fresh path inside the test folder.
            var path = System.IO.Path.Combine(dbs.Folder, "Hardware2.mdb");
            DatabaseSchema.CreateHardwareDatabase(path);
            var hardware = V15Databases.Open(path);
            try
            {
                var parts = new HardwarePartService(new HardwareConnectionProvider(hardware));
                var pull = new HardwarePart { PartNumber = "PULL-10", Description = "Door pull", SupplierId = 1, Multiplier = 1, LastModified = DateTime.Today };
                parts.Insert(pull);

                pull.PartNumber = "PULL-12";
                // Update finds the row by PartID, so the renamed part replaces its old row instead
                // of adding a new one under the new number.
                parts.Update(pull);

                Assert.Equal("PULL-12", parts.FindOne(pull.PartID).PartNumber);
                Assert.Null(parts.FindOne("PULL-10"));
            }
            finally
            {
                hardware.Close();
            }
        }

        [Fact]
        public void RepricingADeepCopyOfAHardwarePartLeavesTheOriginalsPrice()
        {
            var pull = new HardwarePart { PartNumber = "PULL-10" };
            pull.Finishes.Add(new HardwarePartFinish { Index = 0, UnitPrice = 12.5m });

            // Only the copy is repriced, so the original must not share its finish entry with the
            // copy.
            pull.DeepCopy().SetPrice(0, 15m);

            Assert.Equal(12.5m, pull.GetPrice(0));
        }
    }
}
