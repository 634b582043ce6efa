using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Metadata;
using FendeVio.Core.Util;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Common;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Cascades
{
    public static class SpliceCascades
    {
        /// <summary>
        /// Removes automatically generated receptor commands.
        /// </summary>
        /// <param name="elevation"></param>
		public static void RemoveGeneratedReceptorCommands(ElevationWrapper elevation)
        {
			if (elevation is null) return;

			// ToList takes a snapshot so commands can be removed from the collection without
			// breaking enumeration.
			elevation.ElevationCommands.OfType<SpliceCommand>()
				.Where(c => c.IsAutomaticallyGenerated && c.Type == SpliceType.Receptor)
				.ToList()
				.ForEach(c => elevation.ElevationCommands.Remove(c));
        }

		internal static void RemoveGeneratedHeadReceptorCommands(ElevationWrapper elevation)
		{
			if (elevation is null) return;

			elevation.ElevationCommands.OfType<SpliceCommand>()
				.Where(c => c.IsAutomaticallyGenerated && c.Type == SpliceType.Receptor && c.Selection.Contains((int)SpliceDirection.Head))
				.ToList()
				.ForEach(c => elevation.ElevationCommands.Remove(c));
		}

		internal static void RemoveGeneratedSillReceptorCommands(ElevationWrapper elevation)
		{
			if (elevation is null) return;

			elevation.ElevationCommands.OfType<SpliceCommand>()
				.Where(c => c.IsAutomaticallyGenerated && c.Type == SpliceType.Receptor && c.Selection.Contains((int)SpliceDirection.Sill))
				.ToList()
				.ForEach(c => elevation.ElevationCommands.Remove(c));
		}

        /// <summary>
        /// Removes generated vertical splice commands.
        /// </summary>
        /// <param name="elevation"></param>
        /// <param name="affectedVerticals">Optional list of vertical numbers to filter by. Only removes splice commands for these verticals. If null or empty, removes all vertical splice commands.</param>
        public static void RemoveGeneratedVerticalSpliceCommands(ElevationWrapper elevation, List<int> affectedVerticals = null)
        {
            if (elevation is null) return;

            // This query stays deferred until the ToList below, so the optional filter can be
            // chained on first.
            var verticalSpliceCommands = elevation.ElevationCommands.OfType<SpliceCommand>()
                .Where(c => c.IsAutomaticallyGenerated && c.Type == SpliceType.Vertical);

            // Filter by affected verticals if provided
            if (affectedVerticals != null && affectedVerticals.Count > 0)
            {
                // A Selection containing -1 is removed whenever any filter is given, regardless of
                // which verticals are listed.
                verticalSpliceCommands = verticalSpliceCommands.Where(c =>
                    c.Selection.Contains(-1) ||
                    c.Selection.Any(v => affectedVerticals.Contains(v)));
            }

            // Remove the filtered commands
            foreach (var command in verticalSpliceCommands.ToList())
            {
                elevation.ElevationCommands.Remove(command);
            }
        }
    }
}
