/*
 * Round-trips job data through a vendor database file. The tests cover jobs with their elevations,
 * the job loader that assembles a whole job from its tables, job locks, saving under a comma
 * decimal separator, job parts and elevation splices. The constructor opens one vendor connection
 * and provider per test instance, and the database tests all use them. Dispose closes the
 * connection before disposing the database files. Elevations need a framing system row, so tests
 * that add elevations first call InsertFramingSystem with the job id.
 */
using System;
using System.Globalization;
using System.Linq;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using Xunit;

namespace Estimating.Tests.V15Data
{
    public class JobDataTests : IDisposable
    {
        readonly V15Databases dbs = new V15Databases();
        readonly ADODB.Connection vendor;
        readonly VendorConnectionProvider provider;

        public JobDataTests()
        {
            vendor = V15Databases.Open(dbs.NewVendor());
            provider = new VendorConnectionProvider(vendor);
        }

        /// <summary>
        /// Closes the connection first, in the reverse of the constructor's order.
        /// </summary>
        public void Dispose()
        {
            vendor.Close();
            dbs.Dispose();
        }

        /// <summary>
        /// The fields test quoting and types on the round trip: an apostrophe in the estimator, a
        /// date with a time, a float rate, decimals, a nullable override that is set here, and
        /// notes with a line break.
        /// </summary>
        static JobModel NewJob(string name) => new JobModel
        {
            Name = name,
            Status = "Bid",
            Estimator = "O'Neil",
            BidDate = new DateTime(2024, 3, 5, 14, 30, 0),
            StockMarkupRate = 12.5f,
            AddToMaterial = 150.25m,
            StockTotalOverride = 999.99m,
            Notes = "line one\nline two",
        };

        /// <summary>
        /// Adds a framing system owned by the job and returns its generated id, which the
        /// elevations use as their FrameId.
        /// </summary>
        int InsertFramingSystem(int jobId)
        {
            var system = new FramingSystem { JobId = jobId, Description = "Job copy of a storefront system", FrameType = "Storefront", Profile = 1.75, LastModified = DateTime.Today };
            new FramingSystemService(provider, new FramingComponentPartService(provider), new FramingSystemUpdater()).Insert(system);
            return system.Id;
        }

        [Fact]
        public void JobWithElevationsIsInsertedFoundUpdatedAndDeleted()
        {
            var jobs = new JobService(provider);
            var elevations = new ElevationService(provider);

            var job = NewJob("Main St. Storefront");
            jobs.Insert(job);
            // Insert writes the generated id back into the job object.
            Assert.True(job.Id > 0);
            var frameId = InsertFramingSystem(job.Id);

            var elevation = new ElevationModel { JobId = job.Id, FrameId = frameId, Name = "E1", Code = "A1", Quantity = 2, OriginalWidth = 120.5, OriginalHeight = 96.25 };
            elevations.Insert(elevation);
            elevations.Insert(new ElevationModel { JobId = job.Id, FrameId = frameId, Name = "E2", Code = "A2", Quantity = 1 });
            // Recounts the job's elevations, so FindOne then reports an ElevationCount of 2.
            jobs.UpdateElevationCount(job.Id);

            var found = jobs.FindOne(job.Id);
            Assert.Equal("Main St. Storefront", found.Name);
            Assert.Equal("O'Neil", found.Estimator);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), found.BidDate);
            Assert.Equal(12.5f, found.StockMarkupRate);
            Assert.Equal(150.25m, found.AddToMaterial);
            Assert.Equal(999.99m, found.StockTotalOverride);
            Assert.Equal(2, found.ElevationCount);
            Assert.Equal(new[] { "E1", "E2" }, elevations.FindByJobId(job.Id).Select(e => e.Name).OrderBy(n => n));

            // Setting the override to null and updating must clear it in the row rather than keep
            // 999.99.
            found.Name = "Main St. Storefront, rev. 2";
            found.StockTotalOverride = null;
            jobs.Update(found);
            var updated = jobs.FindByName("Main St. Storefront, rev. 2");
            Assert.Equal(job.Id, updated.Id);
            Assert.Null(updated.StockTotalOverride);

            var e1 = elevations.FindOne(elevation.Id);
            // The width is compared to three decimal places.
            Assert.Equal(120.5, e1.OriginalWidth, 3);
            Assert.Equal(2, e1.Quantity);

            elevations.Delete(elevation.Id);
            Assert.Null(elevations.FindOne(elevation.Id));
            jobs.DeleteById(job.Id);
            Assert.Null(jobs.FindOne(job.Id));
            // Deleting a job that is already gone throws. Assert.Throws requires exactly Exception
            // here, not a derived type.
            Assert.Throws<Exception>(() => jobs.DeleteById(job.Id));
        }
    
        [Fact]
        public void JobLoaderLoadsTheWholeJobGraph()
        {
            // The company lives in a separate master database, which the loader reads through
            // CompanyService for the cover page.
            var master = V15Databases.Open(dbs.NewMaster());
            try
            {
                var masterProvider = new MasterConnectionProvider(master);
                new CompanyService(masterProvider).Insert(new Company { Name = "Glass & Glazing Co." });

                var jobs = new JobService(provider);
                var job = NewJob("Loaded job");
                jobs.Insert(job);
                var frameId = InsertFramingSystem(job.Id);
                var elevations = new ElevationService(provider);
                var elevation = new ElevationModel { JobId = job.Id, FrameId = frameId, Name = "Front", Code = "F1", Quantity = 1, FinishColor = "Clear" };
                elevations.Insert(elevation);
                var selectedPanels = new SelectedPanelService(provider);
                // A command is inserted with the job id as well as the elevation id.
                new ElevationCommandService(provider, selectedPanels).Insert(new ElevationCommand
                {
                    ElevationId = elevation.Id, CommandName = "Horizontal", Index = 1, Panel = 1, EndPanel = 2, Quantity = 1, Width = "24.5", Y = 36.25, EndY = 36.25,
                }, job.Id);
                new LiteService(provider).Insert(new Lite { JobId = job.Id, ElevationId = elevation.Id, Label = "G1", Width = 30.5, Height = 40.25, PanelNumber = 1, RowNumber = 1 });
                new JobLaborService(provider).Insert(new LaborLineItem { JobId = job.Id, ItemName = "Caulking", Rate = 55.5m, Hours = 2.5f });

                var finishes = new FinishService(provider);
                var doorComponents = new DoorComponentPartService(provider);
                var doorFrameComponents = new DoorFrameComponentPartService(provider);
                // The loader is assembled from one service per table, all on the vendor provider
                // except CompanyService, which uses the master provider.
                var loader = new JobLoaderService(jobs, elevations,
                    new ElevationLoaderService(elevations, new ElevationCommandService(provider, selectedPanels),
                        new FramingSystemService(provider, new FramingComponentPartService(provider), new FramingSystemUpdater()),
                        new DoorFrameService(provider, doorFrameComponents), new DoorService(provider, doorComponents),
                        doorComponents, doorFrameComponents, new FrameLaborService(provider), new LiteService(provider)),
                    new JobPartService(provider, finishes), new CoverPageService(provider), new CutListItemService(provider),
                    new MiscJobPartService(provider), new JobLaborService(provider), new CompanyService(masterProvider), finishes);

                var loaded = loader.Load(job.Id, new UserDefaults(), dbs.Folder, false);

                Assert.Equal("Loaded job", loaded.Name);
                var front = Assert.Single(loaded.Elevations);
                Assert.Equal("Front", front.Name);
                Assert.Equal(frameId, front.Frame.Id);
                var command = Assert.Single(front.Commands);
                Assert.Equal("Horizontal", command.CommandName);
                Assert.Equal(36.25, command.Y);
                var lite = Assert.Single(front.Lites);
                Assert.Equal("G1", lite.Label);
                Assert.Equal(40.25, lite.Height);
                Assert.Equal(55.5m, Assert.Single(loaded.LaborLineItems).Rate);
                // Clear is the only finish colour in this job, and it is set on the elevation.
                Assert.Equal("Clear", loaded.DefaultFinish);
                // The cover page's glazing contractor is the company name taken from the master
                // database.
                Assert.Equal("Glass & Glazing Co.", loaded.CoverPageData.GlazingContractor);
                // An id with no matching job loads as null instead of throwing.
                Assert.Null(loader.Load(job.Id + 100, new UserDefaults(), dbs.Folder, false));
            }
            finally
            {
                master.Close();
            }
        }

        [Fact]
        public void AJobLockedByOneUserIsRefusedToAnotherUnlessForced()
        {
            var job = NewJob("Locked job");
            new JobService(provider).Insert(job);
            var locks = new JobLockService(provider);

            // A second user is refused while the first holds the lock, and the holder's uid is the
            // one reported.
            Assert.True(locks.ObtainJobLock(job.Id, "user-a"));
            Assert.False(locks.ObtainJobLock(job.Id, "user-b"));
            Assert.Equal("user-a", locks.GetUidOfUserWithLock(job.Id));

            // With force the second user takes the lock over. The old holder's release afterwards
            // leaves the new holder's lock in place.
            Assert.True(locks.ObtainJobLock(job.Id, "user-b", force: true));
            locks.ReleaseJobLock(job.Id, "user-a");
            Assert.Equal("user-b", locks.GetUidOfUserWithLock(job.Id));
            locks.ReleaseJobLock(job.Id, "user-b");
            // Once the current holder releases the lock, no uid is reported.
            Assert.Null(locks.GetUidOfUserWithLock(job.Id));

            // A job id with no job row throws InvalidOperationException rather than returning
            // false.
            Assert.Throws<InvalidOperationException>(() => locks.ObtainJobLock(job.Id + 1, "user-a"));
        }

        [Fact]
        public void AJobIsSavedWhereTheDecimalSeparatorIsAComma()
        {
            var culture = CultureInfo.CurrentCulture;
            // Cloning the invariant culture and changing only its decimal separator makes 12.5
            // format as 12,5.
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.CurrentCulture = comma;
            try
            {
                var jobs = new JobService(provider);
                var job = NewJob("Comma job");
                jobs.Insert(job);

                var found = jobs.FindOne(job.Id);
                // The values must come back unchanged even though the current culture uses a
                // comma.
                Assert.Equal(12.5f, found.StockMarkupRate);
                Assert.Equal(150.25m, found.AddToMaterial);
            }
            finally
            {
                // Restored in finally so that later code on this thread does not inherit the comma
                // culture.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AJobPartKeepsItsDetailName()
        {
            var job = NewJob("Job with parts");
            new JobService(provider).Insert(job);
            var jobParts = new JobPartService(provider, new FinishService(provider));

            // The test sets PartID itself, and the part is found again by that id together with
            // the job id.
            jobParts.Insert(new Part { JobID = job.Id, PartID = 7, PartNumber = "SILL-450", PartType = "Stock", DetailName = "Sill 2", Multiplier = 1, StockLength = 288 });

            Assert.Equal("Sill 2", jobParts.FindOne(7, job.Id).DetailName);
        }

        [Fact]
        public void ASpliceAtAHalfOffsetIndexIsFoundByItsIndex()
        {
            var elevation = new ElevationModel();
            elevation.Splices.Add(new SpliceCommand { Index = 31.5, Position = 12 });

            // A half index such as 31.5 must match exactly; the lookup returns that splice's
            // Position, 12.
            Assert.Equal(12, elevation.Splices.GetPositionByIndex(31.5));
        }
    }
}
