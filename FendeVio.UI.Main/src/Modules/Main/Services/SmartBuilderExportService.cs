/*
 * Builds a JSON export of a job for use by other software. JobExportBuilder gathers parts, glass,
 * elevations and entrances from the cache, with glass contours included. BuildJson wraps them in a
 * root object with fixed descriptive fields, the entry assembly's version, the job's name and id,
 * the metric flag and the UTC creation time. Export writes that string to a file.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Reports.Data.FinalGlass;
using FendeVio.Reports.Data.FinalParts;

namespace FendeVio.Modules.Main.Services
{
    /// <summary>
    /// WBP-7846: Exports a job to a Smart Builder JSON string using
    /// JobExportBuilder.
    /// </summary>
    public class SmartBuilderExportService
    {
        private readonly JobExportBuilder _exportBuilder;

        public SmartBuilderExportService(IFinalPartsService finalPartsService,
                                         IFinalGlassService finalGlassService)
        {
            // One builder per service instance, built from the parts and glass services.
            _exportBuilder = new JobExportBuilder(finalPartsService, finalGlassService);
        }

        /// <summary>Exports the job to a Smart Builder JSON file at <paramref name="filePath"/>.</summary>
        public void Export(string filePath, JobDataCache jobDataCache)
        {
            var json = BuildJson(jobDataCache);
            // WriteAllText creates the file or overwrites an existing one.
            File.WriteAllText(filePath, json);
        }

        /// <summary>Returns the full Smart Builder JSON string for the job.</summary>
        public string BuildJson(JobDataCache jobDataCache)
        {
            // Special-shape glass carries its contour (as DXF), as the earlier export wrote it.
            var export = _exportBuilder.Build(jobDataCache, includeGlassContours: true);

            var root = new JObject
            {
                ["description"] = "A generic export of all report data for a FendeVio job for use in third-party software.",
                ["reportVersion"] = "1.1",
                ["app"] = "FendeVio 16",
                ["appVersion"] = Assembly.GetEntryAssembly().GetName().Version.ToString(),
                ["job"] = jobDataCache.Model.Name,
                ["isMetric"] = export.IsMetric,
                ["createdAt"] = DateTime.UtcNow,
                ["jobId"] = jobDataCache.JobId,
                ["parts"]      = JArray.FromObject(export.Parts,      CamelCase),
                ["glass"]      = JArray.FromObject(export.Glass,      CamelCase),
                ["elevations"] = JArray.FromObject(export.Elevations, CamelCase),
                ["entrances"]  = JArray.FromObject(export.Entrances,  CamelCase),
            };

            // Written without indentation, using the default settings.
            return JsonConvert.SerializeObject(root);
        }

        /// <summary>
        /// Shared static serializer used only for the four arrays, to apply camelCase naming.
        /// </summary>
        private static readonly Newtonsoft.Json.JsonSerializer CamelCase =
            Newtonsoft.Json.JsonSerializer.Create(new Newtonsoft.Json.JsonSerializerSettings
            {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            });
    }
}
