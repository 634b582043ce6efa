using System;
using System.Collections.Generic;
using System.IO;
using FendeVioCore;

namespace Estimating.Tests.Mono.V15WinForms
{
    /// <summary>
    /// FendeVioCore's cover page: the texts of the cover page editor drawn over the sheet template and saved
    /// into the job folder as a DXF (the VectorDraw stand-in's DXF writer).
    /// </summary>
    internal static class CoverPageTests
    {
        public static IEnumerable<KeyValuePair<string, Action>> All()
        {
            yield return Check.Test("CoverPageIsDrawnIntoTheJobFolder", CoverPageIsDrawnIntoTheJobFolder);
        }

        /// <summary>
        /// A 22x36 cover page with two headers and a two-line frame schedule: the file is
        /// "Cover Page.dxf" in the job folder and holds the texts, the schedule as two lines.
        /// </summary>
        private static void CoverPageIsDrawnIntoTheJobFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "coverpage-" + Guid.NewGuid().ToString("N"));
            try
            {
                string appPath = Path.Combine(folder, "App");
                Directory.CreateDirectory(appPath);
                // The sheet template the program ships (the stand-in engine opens it as an empty drawing).
                File.WriteAllText(Path.Combine(appPath, "CoverPage22x36.dwg"), string.Empty);
                string jobPath = Path.Combine(folder, "Jobs", "Lobby Storefront");
                CoverPageInfo info = new CoverPageInfo
                {
                    ProjectNameHeader1 = "City Library",
                    ProjectAddressHeader = "100 Main Street",
                    FrameScheduleHeader = "FRAME SCHEDULE",
                    FrameSchedule = "F1 Storefront 2x4-1/2\r\nF2 Curtain wall"
                };

                string path = new CoverPageDrawingService().CreateCoverPage(appPath, false, info, jobPath, false);

                Check.Equal(Path.Combine(jobPath, "Cover Page.dxf"), path, "saved file");
                string[] lines = File.ReadAllLines(path);
                // Each text is a DXF text value (the line after group code 1); the schedule's two
                // lines are two texts, split at the \P the line break became.
                foreach (string text in new[] { "City Library", "100 Main Street", "FRAME SCHEDULE", "F1 Storefront 2x4-1/2", "F2 Curtain wall" })
                {
                    int at = Array.IndexOf(lines, text);
                    Check.True(at > 0 && lines[at - 1].Trim() == "1", "the text \"" + text + "\" in the drawing");
                }
            }
            finally
            {
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }
    }
}
