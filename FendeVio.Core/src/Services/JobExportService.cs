/*
 * Saves jobs as camel-cased JSON wrapped in a JobExport envelope. ExportJob lets the user choose
 * the target in a save dialog and reports failures in a message box. ExportJobToDirectory writes
 * straight into a given folder, under a name built from the job's name and id, and lets exceptions
 * propagate.
 */
using System;
using System.IO;
using CalvaVex.MVVM.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Windows;
using FendeVio.Models;
using Window = System.Windows.Window;

namespace FendeVio.Core.Services
{
    public class JobExportService: IJobExportService
    {
        private IFileService _fileService;

        public JobExportService(IFileService fileService)
        {
            _fileService = fileService;
        }

        public void ExportJob(Job job, Version applicationVersion)
        {
            try
            {
                string json = ExportJobToJson(job, applicationVersion);
                // The dialog starts in the same test folder, three levels above the working
                // directory, that the entity export uses.
                string JobFilesPath = Directory.GetParent(Environment.CurrentDirectory).Parent.Parent.FullName +
                                      "\\Tests\\FendeVio.Tests\\JobFiles";

                // The job's name is the suggested file name, and a null result writes nothing.
                string uri = _fileService.SaveFileDialog("FendeVio Job File .wbpj|*.wbpj", job.Name, JobFilesPath);

                if(uri != null)
                    _fileService.WriteAllText(uri, json);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());

            }

        }

        public void ExportJobToDirectory(Job job, Version applicationVersion, string directory)
        {
            if (directory == null) throw new ArgumentNullException("directory");

            // This path creates its own FileService instead of using the injected one.
            IFileService fileService = new FileService();
            // Quotes and invalid file-name characters are stripped from the name and the id is
            // appended: a job named Side "A"/B with Id 7 becomes Side AB (ID 7).wbpj.
            var uri = Path.Combine(directory, new string(job.Name.Replace("'", "").Replace("\"", "").Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray()) + " (ID " + job.Id + ").wbpj");
            string json = ExportJobToJson(job, applicationVersion);
            fileService.WriteAllText(uri, json);

        }

        public string ExportJobToJson(Job job, Version applicationVersion)
        {
            var jsonSerializerSettings = new JsonSerializerSettings()
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
            // Property names are written in camel case, as the importer's resolver and its type
            // converters (which look up "commandName" and the like by exact name) read them.
            return JsonConvert.SerializeObject(new JobExport(job, applicationVersion), jsonSerializerSettings);
        }
    }


}
