/*
 * Checks whether an entrance mark is already used as a command code anywhere in a job. For the
 * active elevation it counts the wrapper's ElevationCommands list in place of that elevation's
 * stored commands.
 */
using System.Collections.Generic;
using System.Linq;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Common;


namespace FendeVio.Modules.Main.UI.Entrances
{
    public static class EntranceMarkValidator
    {
        /// <summary>
        /// Returns false for a null job or a blank mark. Codes and mark are both trimmed and
        /// compared ignoring case, so " a-1 " matches "A-1". A command whose Id equals
        /// excludeCommand's Id is skipped, so a command being edited doesn't clash with its own
        /// mark.
        /// </summary>
        public static bool IsMarkInUse(Job job, ElevationWrapper activeElevation, string mark, EntranceCommand excludeCommand = null)
        {
            if (job is null || string.IsNullOrWhiteSpace(mark))
                return false;

            return AllEntranceCommands(job, activeElevation).Any(c =>
                c.Id != excludeCommand?.Id &&
                string.Equals(c.Code?.Trim(), mark.Trim(), System.StringComparison.OrdinalIgnoreCase));
        }

        private static IEnumerable<EntranceCommand> AllEntranceCommands(Job job, ElevationWrapper activeElevation)
        {
            // The active elevation is filtered out by Id here and then added back from its
            // wrapper's list, so it is counted once. The sequence is lazy, so Any stops at the
            // first match.
            var commands = job.Elevations
                .Where(e => activeElevation is null || e.Id != activeElevation.Id)
                .SelectMany(e => e.Commands.OfType<EntranceCommand>());

            if (activeElevation is not null)
                commands = commands.Concat(activeElevation.ElevationCommands.OfType<EntranceCommand>());

            return commands;
        }
    }
}
