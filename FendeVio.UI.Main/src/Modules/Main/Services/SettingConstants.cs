/*
 * Key names for two settings: the last opened job and the report base file path.
 */
using FendeVio.Data.Contracts;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Services
{
    public static class SettingConstants
    {
        public static string LastJobSettingName = "lastOpenedJob";
        public static string ReportBaseFilePath = "reportBaseFilePath";
    }
}
