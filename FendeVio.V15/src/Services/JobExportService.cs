/*
 * Builds a JSON snapshot of a job. It first fills the JobModel with data from the injected
 * services: finishes, labor, misc parts and their part records, cut-list items, lites, and
 * frame-type labor. It then serializes the job inside a JobExport envelope that carries the master
 * database id, the application version, the export time and a format version. ExportJobToDirectory
 * writes the result to a file named after the job. ExportJob asks for a target with a save dialog
 * and shows any error in a message box. ExportJobToJson changes the job object that is passed to
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Newtonsoft.Json;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Services
{
    [Guid("61be0488-f91e-4412-ac4c-ffb4eb79166d")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IJobExportService))]
    public class JobExportService : IJobExportService
    {
        private readonly IMasterInfoService _masterInfoService;
        private readonly IFinishService _finishService;
        private readonly IJobLaborService jobLaborService;
        private readonly IFrameLaborService frameLaborService;
        private readonly IMiscJobPartService miscJobPartService;
        private readonly ICutListItemService cutListItemService;
        private readonly IJobPartService jobPartService;
        private readonly IPartService partService;
        private readonly ILiteService liteService;
        private readonly ILaborFrameTypeService laborFrameTypeService;
        private readonly ILaborFrameTypeGlazingTimeService laborFrameTypeGlazingTimeService;


        /// <summary>
        /// Every data service is injected, so each lookup made during an export goes through these
        /// instances.
        /// </summary>
        public JobExportService(IMasterInfoService masterInfoService, IFinishService finishService, IJobLaborService jobLaborService, IFrameLaborService frameLaborService, IMiscJobPartService miscJobPartService, ICutListItemService cutListItemService, IJobPartService jobPartService, IPartService partService, ILiteService liteService, ILaborFrameTypeService laborFrameTypeService, ILaborFrameTypeGlazingTimeService laborFrameTypeGlazingTimeService)
        {

            _masterInfoService = masterInfoService;
            _finishService = finishService;
            this.jobLaborService = jobLaborService;
            this.frameLaborService = frameLaborService;
            this.miscJobPartService = miscJobPartService;
            this.cutListItemService = cutListItemService;
            this.jobPartService = jobPartService;
            this.partService = partService;
            this.liteService = liteService;
            this.laborFrameTypeService = laborFrameTypeService;
            this.laborFrameTypeGlazingTimeService = laborFrameTypeGlazingTimeService;
        }

        public void ExportJobToDirectory(JobModel job, System.Version applicationVersion, string directory)
        {
            // A null directory throws before anything is built or written.
            if (directory == null)
            {
                throw new ArgumentNullException("directory");
            }

            IFileService fileService = new FileService();

            // Quotes are stripped from the name, and the ID keeps exports of jobs with the same
            // name apart. Other characters that are invalid in file names are removed as well.
            var fileName = Path.Combine(directory, new string(job.Name.Replace("'", "").Replace("\"", "").Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray()) + " (ID " + job.Id.ToString() + ").wbpj");
            // Exceptions from building the JSON, such as JobExportException, propagate to the
            // caller here, unlike in ExportJob.
            var jsonOutput = this.ExportJobToJson(job, applicationVersion);

            // For example, a job named Lobby "A"/B with Id 7 becomes Lobby AB (ID 7).wbpj inside
            // the directory, because the quotes are stripped and / is not valid in file names.
            fileService.WriteAllText(fileName, jsonOutput);
        }

        public void ExportJob(JobModel job, System.Version applicationVersion)
        {
            try
            {
                // The JSON is built before the dialog opens, so a failed export shows the error
                // without asking for a file.
                var jsonOutput = ExportJobToJson(job, applicationVersion);

                IFileService fileService = new FileService();
                var file = fileService.SaveFileDialog("FendeVio Job File .wbpj|*.wbpj", job.Name, Environment.GetFolderPath(Environment.SpecialFolder.Desktop));

                // A null result from the dialog skips both the write and the opening of the file's
                // location.
                if (file != null)
                {
                    fileService.WriteAllText(file, jsonOutput);
                    fileService.OpenFileLocation(file);
                }
            }
            catch (Exception ex)
            {
                // Every exception is shown as its full text, including stack trace, and none
                // reaches the caller.
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// When isBackupDB is true, job.Finishes keeps whatever it already holds. Otherwise it is
        /// replaced with every finish found.
        /// </summary>
        public string ExportJobToJson(JobModel job, System.Version applicationVersion, bool isBackupDB = false)
        {
            // attach list of Plant-On Finishes in the job
            if (!isBackupDB)
                job.Finishes = _finishService.Find();

            // load master Labor
            job.LaborLineItems = jobLaborService.FindListByJobId(job.Id);

            // load all labor
            var elevationDictionary = job.Elevations.ToDictionary(e => e.Id);
            // Elevations are keyed by Id on the line above, so two elevations with the same Id
            // make ToDictionary throw.
            IList<FrameLabor> allLabor = frameLaborService.FindByJobId(job.Id).ToList();

            // Labor rows are attached to the elevation with the matching id. Rows for ids not in
            // the job are ignored, and when several rows share an id the last one wins.
            foreach(FrameLabor labor in allLabor)
            {
                if(elevationDictionary.ContainsKey(labor.ElevationId))
                {
                    elevationDictionary[labor.ElevationId].Labor = labor;
                }
            }

            // miscParts and job.ModifiedMiscParts are the same list, so removals in the loop below
            // change what gets exported.
            MiscPartList miscParts = job.ModifiedMiscParts = miscJobPartService.FindListByJobId(job.Id);
            // Job parts are keyed by PartID, so duplicate part ids make ToDictionary throw.
            var parts = job.Parts = new PartDictionary(jobPartService.FindByJobId(job.Id).ToDictionary(jp => jp.PartID));

            // Each misc part whose part is not yet in the job is fetched from the master part
            // service and added. Once a part is added, later misc parts with the same PartId find
            // it through ContainsKey and are not fetched again.
            for(var i = 0; i < miscParts.Count; i++)
            {
                var miscPart = miscParts[i];

                if (!parts.ContainsKey(miscPart.PartId))
                {
                    var part = partService.FindOne(miscPart.PartId);

                    //Don't add a part if it cannot be retrieved from the database
                    if (part == null)
                    {
                        // Get rid of the MiscPart.  There is nothing we can do without the more detailed part info.
                        miscParts.RemoveAt(i);
                        // After RemoveAt(i) the next element shifts into slot i. Stepping back
                        // keeps it from being skipped: removing index 2 of 5 moves the old index 3
                        // to 2, and the loop's i++ brings it back to 2.
                        i--;
                        continue;
                    }

                    // The part is stamped with this job's id before it joins job.Parts.
                    part.JobID = job.Id;
                    job.Parts.Add(part.PartID, part);
                }
            }

            // Cut-list items are loaded only when the job does not already carry a list.
            job.ModifiedCutListItems = job.ModifiedCutListItems ?? cutListItemService.FindByJobId(job.Id);
            job.ManuallyAddedLites = liteService.FindAllByJobId(job.Id, true); 


            // Frame types are de-duplicated ignoring case, so Door and DOOR are looked up once,
            // using the first spelling. Elevations without a frame are skipped.
            var frameTypesUsed = job.Elevations.Where(e => e.Frame != null).Select(e => e.Frame.FrameType).Distinct(StringComparer.CurrentCultureIgnoreCase);
            job.LaborFrameTypes = new List<LaborFrameType>();
            job.LaborFrameTypesGlazingTime = new List<LaborFrameTypeGlazingTime>();
            foreach (string frameType in frameTypesUsed)
            {
                var laborFrameType = laborFrameTypeService.FindOne(frameType);

                // A frame type missing from the master database stops the whole export with
                // JobExportException.
                if(laborFrameType == null)
                {
                    throw new JobExportException("Missing frame type '" + frameType + "'. One or more elevations reference this frame type but it does not exist in the master database.");
                }

                job.LaborFrameTypes.Add(laborFrameType);
                job.LaborFrameTypesGlazingTime.AddRange(laborFrameTypeGlazingTimeService.FindByFrameType(frameType));
            }//foreach frameType in job

            // The first master info record supplies the id written into the export as MasterId.
            var masterInfoModel = _masterInfoService.FindFirst();
            return JsonConvert.SerializeObject(new JobExport(job, masterInfoModel.Id, applicationVersion));
        }
    }

    /// <summary>
    /// Envelope that is serialized around the job. It records which master database and application
    /// version produced the export.
    /// </summary>
    public class JobExport
    {
        public JobExport(JobModel job, Guid masterId, System.Version applicationVersion)
        {
            this.Job = job;
            this.MasterId = masterId;
            this.ApplicationVersion = applicationVersion;
            // DateTime.Now stores local time, not UTC.
            this.ExportedAt = DateTime.Now;
            this.Version = new Version(0, 1, 0, 0);
        }

        public Guid MasterId { get; set; }
        public DateTime ExportedAt { get; set; }
        public System.Version ApplicationVersion { get; set; }
        public System.Version Version { get; set; }
        public JobModel Job { get; set; }
    }
}
