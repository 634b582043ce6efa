/*
 * Moves lists of Eyeshot entities to and from JSON text through an injected file service. Reading
 * takes a file name inside the relative JobFiles folder and deserializes its contents. Writing
 * serializes the list, asks the user for a target through a save dialog and writes the text there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using devDept.Eyeshot.Entities;
using CalvaVex.MVVM.IO;
using Newtonsoft.Json;
using FendeVio.Core.Services;

namespace FendeVio.Core.Services
{
    public class EntityImportExportService
    {
        private readonly IFileService FileService;

        public EntityImportExportService(IFileService fileService)
        {
            FileService = fileService;
        }

        public List<Entity> ImportEntitiesFromFile(string fileName)
        {

            string directory = "JobFiles";
            string json = FileService.ReadAllText(Path.Combine(directory, fileName));

            return ConvertJsonToEntities(json);


        }

        public List<Entity> ConvertJsonToEntities(string json)
        {
            return JsonConvert.DeserializeObject<List<Entity>>(json);
        }

        public string ConvertEntitiesToJson(List<Entity> entities)
        {
            return JsonConvert.SerializeObject(entities);
        }

        public void WriteEntitiesToFile(List<Entity> entities)
        {
            try
            {
                string json = ConvertEntitiesToJson(entities);
                // The dialog starts in a test folder three levels above the working directory:
                // from a working directory X\a\b\c it opens in X\Tests\FendeVio.Tests\JobFiles.
                string JobFilesPath = Directory.GetParent(Environment.CurrentDirectory).Parent.Parent.FullName +
                                      "\\Tests\\FendeVio.Tests\\JobFiles";

                string uri = FileService.SaveFileDialog("Entities File .wbpj|*.wbpj", "entites", JobFilesPath);

                // A null result from the dialog writes nothing.
                if (uri != null)
                    FileService.WriteAllText(uri, json);
            }
            catch (Exception e)
            {
                // Any failure in serializing, building the path or writing is shown to the user
                // and not rethrown, so the method returns normally either way.
                System.Windows.MessageBox.Show(e.ToString());

            }
        }
    }

}
