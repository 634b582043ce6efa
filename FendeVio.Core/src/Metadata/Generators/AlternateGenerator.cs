/*
 * Marks horizontal and vertical metadata members as alternated according to the elevation's
 * assembly update commands. A command's assembly type decides what is searched and how:
 * horizontals by parent command and starting panel, ordinary verticals by parent command and
 * vertical number, door jambs by parent command and jamb type. It only sets flags on existing
 * metadata objects, so panels and verticals must be built before it runs.
 */
using System;
using System.Linq;
using FendeVio.Models;
using FendeVio.Models.Commands;

namespace FendeVio.Core.Metadata.Generators
{
    public class AlternateGenerator
    {
        private readonly ElevationMetadata _metadata;
        private readonly Elevation _elevation;

        public AlternateGenerator(Elevation elevation, ElevationMetadata metadata)
        {
            _elevation = elevation;
            _metadata = metadata;
        }

        /// <summary>
        /// Commands are handled in list order, and setting the flag again has no further effect, so
        /// repeated commands for one member are harmless; commands with other assembly types are
        /// ignored.
        /// </summary>
        public void AlternateElements()
        {
            foreach (var updateAssemblyCommand in _elevation.Commands.OfType<UpdateAssemblyCommand>())
            {
                if (updateAssemblyCommand.Type == Models.Assemblies.AssemblyType.FramingSystemPressurePlate 
                    || updateAssemblyCommand.Type == Models.Assemblies.AssemblyType.DoorHeader
                    || updateAssemblyCommand.Type == Models.Assemblies.AssemblyType.EntranceSill
                    || updateAssemblyCommand.Type == Models.Assemblies.AssemblyType.HorizontalSegmentPlain
                    || updateAssemblyCommand.Type == Models.Assemblies.AssemblyType.ExtentionMember)
                {
                    // Horizontals of all panels are flattened into one sequence and only the first
                    // match is flagged; MetaColumnNumber is compared with the start panel, so a
                    // command with column 3 marks the horizontal that begins at panel 3.
                    var horiz = _metadata.Panels.SelectMany(p => p.Horizontals).FirstOrDefault(h => h.ParentCommandId == updateAssemblyCommand.ParentCommandId && h.StartPanelNumber == updateAssemblyCommand.MetaColumnNumber);
                    if (horiz != null)
                    {
                        horiz.IsAlternated = true;
                    }

                } else if (updateAssemblyCommand.Type == Models.Assemblies.AssemblyType.VerticalSegment1
                    || updateAssemblyCommand.Type == Models.Assemblies.AssemblyType.Vertical
                    || updateAssemblyCommand.Type == Models.Assemblies.AssemblyType.VerticalSegment2)
                {
                    var vert = _metadata.Verticals.FirstOrDefault(v => v.ParentCommandId == updateAssemblyCommand.ParentCommandId && v.VerticalNumber == updateAssemblyCommand.MetaColumnNumber);
                    if (vert != null)
                    {
                        vert.IsAlternated = true;
                    }
                } else if (updateAssemblyCommand.Type == Models.Assemblies.AssemblyType.LeftDoorJamb
                    || updateAssemblyCommand.Type == Models.Assemblies.AssemblyType.RightDoorJamb)
                {
                    // Jambs are matched by assembly type instead of a number, so the first left or
                    // right jamb under the same parent command is the one flagged.
                    var vert = _metadata.Verticals.FirstOrDefault(v => v.ParentCommandId == updateAssemblyCommand.ParentCommandId && v.Assembly.Type == updateAssemblyCommand.Type);
                    if (vert != null)
                    {
                        vert.IsAlternated = true;
                    }
                }
            }
        }
    }
}
