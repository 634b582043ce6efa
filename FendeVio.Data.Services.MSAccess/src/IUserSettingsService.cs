/*
 * Exposes to COM per-user settings over a settable ADO connection: drawing settings, a save taking
 * both sValue and iValue, and lookups that take a caller-given defaultValue.
 */
using System.Runtime.InteropServices;
using ADODB;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("1719C058-DA27-4536-8721-1AD587AF6334")]
    public interface IUserSettingsService
    {
        Connection Connection { get; set; }
        DrawingSettings FindUserDrawingSettings(int userId);
        void SaveSetting(int userId, string settingName, string sValue, int iValue);

        string FindStringSetting(int userId, string action, string defaultValue);
        /// <summary>
        /// This overload adds formName; COM sees one of the two FindIntSetting overloads under a
        /// decorated name.
        /// </summary>
        int FindIntSetting(int userId, string action, string formName, int defaultValue);
        int FindIntSetting(int userId, string settingName, int defaultValue);
    }
}
