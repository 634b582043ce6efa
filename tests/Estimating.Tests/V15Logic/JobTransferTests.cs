/*
 * Checks that a job exported to JSON comes back through import as a separate job with the same
 * elevation, frame, commands, parts and hand-entered cut. It also checks that a framing system
 * written to a file by one catalog can be read into a fresh catalog, and that the job mapper
 * converts a loaded job to its view model and back. Each test gets its own V15Root, built in the
 * constructor and disposed afterwards, so no catalog data carries over between tests. The
 * AnsweredDialogs instance is handed to every root, so whatever path a test puts in Answer is what
 * the save and open dialogs return, including in a second root made inside a test.
 */
using System;
using System.IO;
using System.Linq;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.Services.Exports;
using FendeVio.Services.Mappers;
using Xunit;

namespace Estimating.Tests.V15Logic
{
    /// <summary>Jobs and framing systems leaving one catalog and coming back, and the job mapper.</summary>
    public class JobTransferTests : IDisposable
    {
        /// <summary>The file service the program uses, with the file dialogs answered by the test.</summary>
        sealed class AnsweredDialogs : FileService, IFileService
        {
            /// <summary>
            /// Null until a test sets it, so both dialogs return null by default.
            /// </summary>
            public string Answer { get; set; }
            /// <summary>
            /// The class lists IFileService again, so the interface is re-mapped to these new
            /// members and services holding an IFileService get Answer. A call through a
            /// FileService reference would still reach the base dialog.
            /// </summary>
            public new string SaveFileDialog(string filter, string defaultFilename, string initialDirectory = null) => Answer;
            public new string OpenFileDialog(string filter) => Answer;
        }

        /// <summary>
        /// Shared by this class's root and by any second root a test creates, so both see the same
        /// answer.
        /// </summary>
        readonly AnsweredDialogs dialogs = new AnsweredDialogs();
        readonly V15Root root;

        public JobTransferTests()
        {
            root = new V15Root(dialogs);
        }

        public void Dispose() => root.Dispose();

        /// <summary>
        /// Loads the job as a JobModel through IJobLoaderService against the root's vendor catalog.
        /// Export takes this model, while the root's LoadJob returns a Job with its cuts computed.
        /// </summary>
        JobModel LoadModel(int jobId) =>
            root.Get<IJobLoaderService>().Load(jobId, new UserDefaults(), root.VendorPath, true);

        [Fact]
        public void ExportedJobImportsAsANewJobThatCutsTheSame()
        {
            var jobId = root.AddJob();
            var elevationId = root.Get<IElevationService>().FindByJobId(jobId).Single().Id;
            // A hand-entered cut of 3 pieces at 30 inches from 288 stock, on the job's only
            // elevation. The import must repoint its ElevationId at the copied elevation.
            root.Get<ICutListItemService>().Insert(new CutListItem
            {
                JobId = jobId, ElevationId = elevationId, PartId = root.PartIds[3], PartNumber = "SF-3", Label = "N/A", AddedBy = "Cut List",
                Save = true, Quantity = 3, CutLengthNumber = 30, CutLengthString = "30", StockLength = 288,
            });
            root.Get<ILaborFrameTypeService>().Insert(new LaborFrameType { FrameType = "Storefront", TimePerCut = 0.1f });

            var json = root.Get<IJobExportService>().ExportJobToJson(LoadModel(jobId), V15Root.AppVersion);
            // Imports into the same catalog the job came from; the result is a new job id, not an
            // overwrite of the first job.
            var copyId = root.Get<IJobImportService>().ImportJobFromJson(json, V15Root.AppVersion);

            Assert.NotEqual(jobId, copyId);
            // LoadJob runs Nortetro on each elevation, so AssemblyCuts are computed from the frame
            // and the commands. Equal cuts show that the copy carries everything the cutting
            // depends on.
            var original = root.LoadJob(jobId);
            var copy = root.LoadJob(copyId);
            Assert.Equal("Main St. Storefront", copy.Name);
            var elevation = copy.Elevations.Single();
            Assert.NotEqual(elevationId, elevation.Id);
            Assert.Equal(("Front", 102.0, 84.0, 2), (elevation.Name, elevation.OriginalWidth, elevation.OriginalHeight, elevation.NumberOfPanels));
            Assert.Equal("Storefront 2 x 4-1/2", elevation.Frame.Description);
            // The copied frame still records the master system it was taken from.
            Assert.Equal(root.MasterSystem.Id, elevation.Frame.OriginalFrameId);
            Assert.Equal(original.Elevations.Single().Frame.Components.Keys.OrderBy(k => k), elevation.Frame.Components.Keys.OrderBy(k => k));
            Assert.Equal("horizht", elevation.Commands.Single().CommandName);
            Assert.Equal(original.Elevations.Single().AssemblyCuts.Select(c => (c.Label, c.LengthX, c.LengthY)),
                elevation.AssemblyCuts.Select(c => (c.Label, c.LengthX, c.LengthY)));
            Assert.Equal(original.Parts.Keys.OrderBy(k => k), copy.Parts.Keys.OrderBy(k => k));
            // Assert.Single fails if the hand cut was dropped or duplicated on import.
            var handCut = Assert.Single(root.Get<ICutListItemService>().FindByJobId(copyId));
            Assert.Equal((elevation.Id, 30.0, 3), (handCut.ElevationId, handCut.CutLengthNumber, handCut.Quantity));

            // A file of a later version is refused.
            var later = new Version(V15Root.AppVersion.Major, V15Root.AppVersion.Minor + 1, 0, 0);
            var laterJson = root.Get<IJobExportService>().ExportJobToJson(LoadModel(jobId), later);
            Assert.Throws<InvalidOperationException>(() => root.Get<IJobImportService>().ImportJobFromJson(laterJson, V15Root.AppVersion));
        }

        [Fact]
        public void FramingSystemExportedFromOneCatalogImportsIntoAnother()
        {
            // Only the framing system and its parts are needed here, not a job.
            root.AddMasterSystem();
            // The save dialog answers with a path under the root's folder. The second root shares
            // the same dialogs, so its open dialog returns this path and the import reads exactly
            // the exported file.
            dialogs.Answer = Path.Combine(root.Folder, "Exports", "storefront.wbpf");
            // Created first so the export has a folder to write into.
            Directory.CreateDirectory(Path.GetDirectoryName(dialogs.Answer));

            var file = root.Get<IFramingSystemExportService>().ExportToFile(root.MasterSystem.Id, "Storefront 2 x 4-1/2");
            // ExportToFile returns the path the dialog gave it.
            Assert.Equal(dialogs.Answer, file);

            // A second, separate pair of catalogs; the using block disposes it before the outer
            // root is disposed.
            using (var other = new V15Root(dialogs))
            {
                // Gives the target catalog the Clear finish at index 0, which the price check
                // below reads through GetPriceOrDefault(0).
                other.Get<IFinishService>().ReplaceAll(new[] { new Finish { Name = "Clear", Index = 0 } });
                var frameId = other.Get<IFramingSystemExportService>().ImportFromFile();

                var system = other.Get<IFramingSystemService>().FindOne(frameId, true);
                Assert.Equal(("Storefront 2 x 4-1/2", 2.0, 4.5), (system.Description, system.HeadProfile, system.Depth));
                // The parts came along and the components point at them in the new catalog.
                var parts = other.Get<IPartService>().FindAll().ToDictionary(p => p.PartID);
                // Eight parts: the six extrusions and the two misc parts that AddMasterSystem made
                // in the first catalog.
                Assert.Equal(8, parts.Count);
                // Parts are looked up by the ids stored in the new catalog, so a component still
                // holding a first-catalog id would not resolve to the right part number.
                Assert.Equal("SF-1", parts[system.Components[1].Single().PartId].PartNumber);
                Assert.Equal("MX-24", parts[system.Components[24].Single().PartId].PartNumber);
                // 72 is the extrusion price that AddMasterSystem set for Clear.
                Assert.Equal(72m, parts[system.Components[1].Single().PartId].GetPriceOrDefault(0));
            }
        }

        [Fact]
        public void JobMapperMapsAJobBothWays()
        {
            // A fresh job loaded as a JobModel, holding the single elevation that AddJob made.
            var model = LoadModel(root.AddJob());
            var mapper = root.Get<IJobMapper>();

            var job = mapper.MapToViewModel(model);
            Assert.Equal((model.Id, model.Name, "Clear"), (job.Id, job.Name, job.DefaultFinish));
            var elevation = job.Elevations.Single();
            // The view model's elevation points back at the very job object it belongs to.
            Assert.Same(job, elevation.Job);
            Assert.Equal(model.Elevations.Single().Frame.Description, elevation.Frame.Description);

            var back = mapper.MapToModel(job);
            Assert.Equal((job.Id, job.Name, 1), (back.Id, back.Name, back.ElevationCount));
            Assert.Equal("Front", back.Elevations.Single().Name);
            // With ignoreNestedModels the elevation count is kept, but the elevation list is left
            // null or empty.
            var summary = mapper.MapToModel(job, ignoreNestedModels: true);
            Assert.Equal(1, summary.ElevationCount);
            Assert.True(summary.Elevations == null || summary.Elevations.Count == 0);

            // Without elevations, the full mapping throws ArgumentException.
            job.Elevations = null;
            Assert.Throws<ArgumentException>(() => mapper.MapToModel(job));
        }
    }
}
