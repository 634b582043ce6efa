/*
 * Rebuilds a Job from the JSON the exporter writes, using camel-case names and custom converters
 * for several model types, then a pass over the entrances. The input can be raw text, a path read
 * through the file service, or a name inside the relative JobFiles folder. Every route ends in
 * ImportJobFromJson.
 */
using System.IO;
using CalvaVex.MVVM.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using FendeVio.Models;
using FendeVio.Models.Json;

namespace FendeVio.Core.Services
{
    public class JobImportService:IJobImportService
    {
        private readonly IFileService _fileService;

        public JobImportService(IFileService fileService)
        {
            _fileService = fileService;
        }

        /// <summary>
        /// Without an injected service, a FileService is created here so that file reads still
        /// work.
        /// </summary>
        public JobImportService()
        {          
            _fileService = new FileService();
        }

        public Job ImportJobFromJson(string serializedJob)
        {
            var serializerSettings = new JsonSerializerSettings()
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
            // The converters are used for the types they handle in this one deserialization. The
            // resolver must stay camel case to match the names the exporter writes.
            serializerSettings.Converters.Add(new AssemblyBaseConverter());
            serializerSettings.Converters.Add(new AssemblyPartConverter());
            serializerSettings.Converters.Add(new ElevationCommandConverter());
            serializerSettings.Converters.Add(new OperableWindowTemplateConverter());
            serializerSettings.Converters.Add(new AnnotationConverter());

            // Only the envelope's Job is returned, so its export time and version are read but
            // dropped.
            JobExport jobExport = JsonConvert.DeserializeObject<JobExport>(serializedJob, serializerSettings);

            // EndInit is called on each entrance's first door leaf only after the whole graph is
            // read, so it runs once all properties are set. Entrances without a first leaf are
            // skipped.
            foreach (var entrance in jobExport.Job.Entrances)
            {
                if (entrance.DoorLeaf1 != null)
                {
                    entrance.DoorLeaf1.EndInit();
                }
            }


            return jobExport.Job;
        }


        public Job ImportJob(string filePath)
        {
            // A null path returns null without reading anything.
            if (filePath == null)
                return null;

            string json = _fileService.ReadAllText(filePath);
            var result = ImportJobFromJson(json);

            return result;
        }

        public Job ImportJobFromJobFilesFolder(string fileName)
        {
            if (fileName == null)
                return null;

            // The folder is relative and so is resolved against the working directory.
            string directory = "JobFiles";
            string json = _fileService.ReadAllText(Path.Combine(directory, fileName));

            var result = ImportJobFromJson(json);

            return result;

        }

    }

}
