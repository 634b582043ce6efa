/*
 * Loads and saves FormPosition values keyed by form name, saves many at once, and clears all
 * stored positions.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

using FendeVio.Entities;

namespace FendeVio.Services
{
    [Guid("bb6c6256-9dec-4917-9433-08ee61ac7958")]
    [ComVisible(true)]
    public interface IFormSettingService
    {
        FormPosition Load(string formName);
        void Save(FormPosition formPosition, string formName);
        /// <summary>
        /// Hidden from COM because a generic Dictionary cannot be exposed through COM interop; COM
        /// clients use Save for one form at a time.
        /// </summary>
        [ComVisible(false)]
        void SaveFormPositions(Dictionary<string, FormPosition> formPositions);
        void ClearAllFormPositions();
    }
}
