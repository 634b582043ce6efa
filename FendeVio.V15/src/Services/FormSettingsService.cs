/*
 * Stores window positions per form name in one JSON dictionary file under the roaming app data
 * folder, through an IFileService that defaults to FileService. Load reads a single entry. Save
 * and SaveFormPositions read the whole dictionary through LoadAllFormPositions, merge into it, and
 * rewrite the file in full through SerializeAndWrite. A file that cannot be parsed is treated as
 * empty, so the next save replaces it. Save overwrites an existing name, while SaveFormPositions
 * only adds names not yet stored.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using log4net;
using FendeVio.Entities;

namespace FendeVio.Services
{
    [Guid("49a03b65-57d1-4343-b8e9-4948a7722eac")]
    [ComVisible(true)]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IFormSettingService))]
    public class FormSettingsService : IFormSettingService
    {
        /// <summary>
        /// %appdata% is expanded with Environment.ExpandEnvironmentVariables each time the path is
        /// used, so it resolves to the current user's roaming folder.
        /// </summary>
        public const string FormPositionsFilePath = "%appdata%\\CALVOBEX Estimating\\FendeVio\\15.0\\FormPositions.json";

        readonly ILog logger;

        private IFileService _fileService;

        public FormSettingsService()
        {
            logger = LogManager.GetLogger("FormSettingsService"); 
            _fileService = new FileService();
        }

        /// <summary>
        /// Accepts a different file service, so file access can be supplied from outside instead of
        /// using FileService.
        /// </summary>
        public FormSettingsService(IFileService fileService)
        {
            logger = LogManager.GetLogger("FormSettingsService");
            _fileService = fileService;
        }

        /// <summary>
        /// Returns null when the file is missing, when FileNotFoundException is thrown, or when the
        /// name has no entry. Other read exceptions propagate from here, while LoadAllFormPositions
        /// catches every exception.
        /// </summary>
        public FormPosition Load(string formName)
        {
            #region Load File Into String

            string loadedJsonFile = null;
            var location = Environment.ExpandEnvironmentVariables(FormPositionsFilePath);

            try
            {
                if (_fileService.Exists(location))
                {
                    loadedJsonFile = _fileService.ReadAllText(location);
                }
                else
                {
                    return null;
                }
            }
            catch (FileNotFoundException)
            {
                return null;
            }

            #endregion

            Dictionary<string, FormPosition> allFormPositions = null;

            try
            {
                // Parse errors are swallowed. A file whose JSON is the literal null also yields
                // null, so both cases fall through to an empty dictionary.
                allFormPositions = JsonConvert.DeserializeObject<Dictionary<string,FormPosition>>(loadedJsonFile, new JsonSerializerSettings()
                {
                    Culture = CultureInfo.InvariantCulture
                });
            }
            catch { }

            if(allFormPositions == null)
            {
                allFormPositions = new Dictionary<string, FormPosition>();
            }

            FormPosition function = null;

            if (allFormPositions.ContainsKey(formName))
            {
                function = allFormPositions[formName];
            }

            return function;
        }


        /// <summary>
        /// Any read failure produces an empty dictionary. A save that follows a failed read
        /// therefore writes a file that holds only the entries being saved.
        /// </summary>
        private Dictionary<string, FormPosition> LoadAllFormPositions()
        {
            #region Load File Into String

            string loadedJsonFile = null;
            var location = Environment.ExpandEnvironmentVariables(FormPositionsFilePath);

            try
            {
                if (_fileService.Exists(location))
                {
                    loadedJsonFile = _fileService.ReadAllText(location);
                }
                else
                {
                    return new Dictionary<string, FormPosition>();
                }
            }
            catch (Exception)
            {
                return new Dictionary<string, FormPosition>();
            }

            #endregion

            Dictionary<string, FormPosition> allFormPositions = null;

            try
            {
                allFormPositions = JsonConvert.DeserializeObject<Dictionary<string, FormPosition>>(loadedJsonFile, new JsonSerializerSettings()
                {
                    Culture = CultureInfo.InvariantCulture
                });
            }
            catch { }

            if (allFormPositions == null)
            {
                allFormPositions = new Dictionary<string, FormPosition>();
            }

            return allFormPositions;
        }

        public void Save(FormPosition formPosition, string formName)
        {
            // A null position is only logged. It is still stored and serializes as a JSON null
            // value.
            if (formPosition == null)
                logger.Warn("Saving null form position for '" + formName + "'.");


            Dictionary<string, FormPosition> allFormPositions = LoadAllFormPositions();
            // The indexer adds the entry or overwrites an existing entry with the same name.
            allFormPositions[formName] = formPosition;

            SerializeAndWrite(allFormPositions);
        }

        public void SaveFormPositions(Dictionary<string, FormPosition> formPositions)
        {
            // A null argument throws. An empty dictionary returns without reading or writing the
            // file.
            if (formPositions == null) { throw new ArgumentNullException(); }

            if (formPositions.Count == 0)
                return;

            var allFormPositions = LoadAllFormPositions();

            foreach (var kvp in formPositions)
            {
                // Names already in the file keep their stored position, and the incoming value for
                // them is dropped.
                if (!allFormPositions.ContainsKey(kvp.Key))
                {
                    allFormPositions.Add(kvp.Key, kvp.Value);
                }
            }            

            SerializeAndWrite(allFormPositions);
        }

        private void SerializeAndWrite(Dictionary<string, FormPosition> formPositions)
        {
            #region Serialize to Json

            // The whole dictionary is written as indented JSON, replacing the previous file
            // contents.
            string serializedJsonFile = JsonConvert.SerializeObject(formPositions, Newtonsoft.Json.Formatting.Indented);
            #endregion


            _fileService.WriteAllText(Environment.ExpandEnvironmentVariables(FormPositionsFilePath), serializedJsonFile);
        }

        public void ClearAllFormPositions()
        {
            // After the file is deleted, Load returns null for every form until positions are
            // saved again.
            _fileService.Delete(Environment.ExpandEnvironmentVariables(FormPositionsFilePath));
        }
    }
}
