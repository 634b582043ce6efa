/*
 * Finds the largest top Y among the highest horizontals of an elevation's panels, optionally
 * looking only at the listed panel numbers. For each panel the helper takes the last entry of
 * Horizontals, or else a standard-panel-sill glass horizontal. A panel with neither contributes
 * its own Y instead. The running maximum starts at 0, so the result is never negative and an
 * elevation with no matching panels gives 0.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Services
{
    [Guid("0661826C-ECEF-4C5C-A34F-11D791D2EC8E")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ElevationCommandHelpers : IElevationCommandHelpers
    {
        public double FindTheHighestHorizontalYInAnElevation(Elevation elevation, IntList panelsToSearch = null)
        {
            var panels = elevation.Metadata.Panels;
            var highestHorizontalY = 0d;

            foreach (var panel in panels)
            {
                // A null list means every panel is searched; otherwise panels whose Number is not
                // listed are skipped.
                if (panelsToSearch != null && !panelsToSearch.Contains(panel.Number))
                    continue;

                var horizontal = FindHighestHorizontalInAPanel(panel);

                // Example: panel A has a highest horizontal with TopY 120, and panel B has none
                // and Y 80; the result is Math.Max(Math.Max(0, 120), 80) = 120.
                highestHorizontalY = Math.Max(highestHorizontalY, horizontal?.TopY ?? panel.Y);
            }

            return highestHorizontalY;
        }

        private static MetaHorizontal FindHighestHorizontalInAPanel(MetaPanel panel)
        {
            var horizontals = panel.Horizontals;
            MetaHorizontal highestHorizontal = null;

            if (horizontals.Count > 0)
            {
                // The last horizontal in the list is taken as the highest one; no positions are
                // compared.
                highestHorizontal = horizontals[horizontals.Count - 1];
            }
            else if (panel.GlassHorizontals.Count > 1)
            {
                // The sill is searched only when there are two or more glass horizontals, and
                // FirstOrDefault yields null if none is a standard sill, so the caller falls back
                // to panel.Y.
                highestHorizontal = panel.GlassHorizontals.FirstOrDefault((h) => h.IsStandardPanelSill);
            }

            return highestHorizontal;
        }
    }
}
