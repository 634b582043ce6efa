/*
 * Static helpers that test an elevation code against the codes already in a job and propose the
 * lowest free numeric code.
 */
#nullable disable
using System.Linq;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Elevations
{
    public static class ElevationCodeValidation
    {
        /// <summary>
        /// An unchanged code passes without scanning, so an edited elevation keeps its own code;
        /// otherwise a match ignoring case and surrounding spaces fails, so " A1" blocks "a1 ".
        /// </summary>
        public static bool IsItValid(Job job, string code, string originalCode = null)
        {
            if (code == originalCode)
            {
                return true;
            }

            foreach (var elevation in job.Elevations)
            {
                if (elevation.Code.Trim().ToLower() == code.Trim().ToLower())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the smallest of "1".."n" (n = code count) missing as an exact string, e.g.
        /// {"1","3"} gives "2"; if none is missing, n+1 is free.
        /// </summary>
        public static string GetAvailableElevationCode(Job job)
        {
            var codes = job.Elevations.Select(x => x.Code).ToList();

            for (var i = 1; i <= codes.Count(); i++)
            {
                if (!codes.Contains(i.ToString()))
                {
                    return i.ToString();
                }
            }
            return (codes.Count + 1).ToString();
        }
    }
}
