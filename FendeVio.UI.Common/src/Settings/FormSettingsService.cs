using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CalvaVex.MVVM.IO;
using FendeVio.UI.Common.Utils;
using Newtonsoft.Json;

namespace FendeVio.UI.Common.Settings
{
    /// <summary>
    /// Keeps every window's remembered size and position in one JSON file (FormPositions.json in the
    /// application data folder), keyed by the form (view) name. A position read back gets the
    /// catalog's reset for its form once: the reset is applied, the position is stamped with the
    /// reset's version and written back.
    /// </summary>
    public class FormSettingsService : IFormSettingsService
    {
        private readonly IFileService _fileService;
        private readonly IFormPositionUpdateCatalog _updateCatalog;

        public FormSettingsService(IFileService fileService)
            : this(fileService, new FormPositionUpdateCatalog())
        {
        }

        internal FormSettingsService(IFileService fileService, IFormPositionUpdateCatalog updateCatalog)
        {
            _fileService = fileService;
            _updateCatalog = updateCatalog;
        }

        public string FormPositionsFilePath => Path.Combine(SystemUtilities.GetApplicationDataFolder(), "FormPositions.json");

        /// <summary>
        /// Returns null when the file is missing, the form has no entry, or the form's reset clears
        /// its whole position.
        /// </summary>
        public FormPosition Load(string formName)
        {
            var allFormPositions = LoadAllFormPositions();
            if (!allFormPositions.TryGetValue(formName, out var formPosition) || formPosition == null)
            {
                return null;
            }

            var update = _updateCatalog.GetLatestFor(formName);
            if (update == null || formPosition.AppliedUpdateVersion >= update.UpdateVersion)
            {
                return formPosition;
            }

            if (update.Mode == FormPositionUpdateMode.ResetAll)
            {
                // Nothing is remembered any more; the window opens at its designed size and place.
                allFormPositions.Remove(formName);
                SerializeAndWrite(allFormPositions);
                return null;
            }

            // ResetSize: the view's declared size applies again; the window keeps its place.
            formPosition.Width = 0;
            formPosition.Height = 0;
            formPosition.ShowCmd = null;
            formPosition.NormalLeft = null;
            formPosition.NormalTop = null;
            formPosition.NormalRight = null;
            formPosition.NormalBottom = null;
            formPosition.AppliedUpdateVersion = update.UpdateVersion;
            allFormPositions[formName] = formPosition;
            SerializeAndWrite(allFormPositions);
            return formPosition;
        }

        /// <summary>
        /// Overwrites the form's entry; a position saved now already reflects the latest reset.
        /// </summary>
        public void Save(FormPosition formPosition, string formName)
        {
            var allFormPositions = LoadAllFormPositions();
            if (formPosition != null)
            {
                formPosition.AppliedUpdateVersion = _updateCatalog.GetLatestVersionFor(formName) ?? formPosition.AppliedUpdateVersion;
            }
            allFormPositions[formName] = formPosition;
            SerializeAndWrite(allFormPositions);
        }

        public void ResetFormPositions()
        {
            var path = Environment.ExpandEnvironmentVariables(FormPositionsFilePath);
            if (_fileService.Exists(path))
            {
                _fileService.Delete(path);
            }
        }

        /// <summary>
        /// Any read or parse failure gives an empty set, so the next save rewrites the file.
        /// </summary>
        private Dictionary<string, FormPosition> LoadAllFormPositions()
        {
            var path = Environment.ExpandEnvironmentVariables(FormPositionsFilePath);
            try
            {
                if (!_fileService.Exists(path))
                {
                    return new Dictionary<string, FormPosition>();
                }

                return JsonConvert.DeserializeObject<Dictionary<string, FormPosition>>(_fileService.ReadAllText(path),
                           new JsonSerializerSettings { Culture = CultureInfo.InvariantCulture })
                       ?? new Dictionary<string, FormPosition>();
            }
            catch (Exception)
            {
                return new Dictionary<string, FormPosition>();
            }
        }

        private void SerializeAndWrite(Dictionary<string, FormPosition> formPositions)
        {
            var path = Environment.ExpandEnvironmentVariables(FormPositionsFilePath);
            _fileService.EnsureDirectoryExists(Path.GetDirectoryName(path));
            _fileService.WriteAllText(path, JsonConvert.SerializeObject(formPositions, Formatting.Indented));
        }
    }
}
