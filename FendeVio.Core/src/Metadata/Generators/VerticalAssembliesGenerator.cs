/*
 * Assigns a default assembly to each vertical of an elevation's metadata. On the framing-system
 * path it fills only empty verticals, choosing a left jamb, right jamb or intermediate vertical by
 * position. For punched openings, or when there is no framing system, it puts door jambs from the
 * single entrance's door frame on the first two verticals.
 */
using System;
using FendeVio.Models;

namespace FendeVio.Core.Metadata.Generators
{
    public class VerticalAssembliesGenerator
    {

        private ElevationMetadata _metadata;
        private Elevation _elevation;
        private FramingSystem _framingSystem;

        public VerticalAssembliesGenerator(Elevation elevation, FramingSystem framingSystem, ElevationMetadata metadata)
        {
            _elevation = elevation;
            _metadata = metadata;
            _framingSystem = framingSystem;
        }

        internal void DefineDefaultVerticalAssemblies()
        {
            if (_framingSystem != null && !_elevation.IsPunchOpening)
            {
                // The bound is inclusive because N panels sit between N+1 verticals; for example,
                // 3 panels give verticals 0 to 3, so Verticals needs at least NumberOfPanels+1
                // entries.
                for (int index = 0; index <= _elevation.NumberOfPanels; index++)
                {
                    MetaVertical vertical = _metadata.Verticals[index];
                    // Verticals that already have an assembly are kept, so running this again
                    // changes nothing.
                    if (vertical.Assembly == null)
                    {
                        // If NumberOfPanels is 0, only index 0 is visited, and it gets a left jamb
                        // but no right jamb.
                        if (index == 0)
                        {
                            vertical.Assembly = new SharedGenerator().GeVerticalAssemblyByTypeOrDefault(_framingSystem, _elevation, Models.Assemblies.AssemblyType.LeftJamb, _metadata, index);
                        }
                        else if (index == _elevation.NumberOfPanels)
                        {
                            vertical.Assembly = new SharedGenerator().GeVerticalAssemblyByTypeOrDefault(_framingSystem, _elevation, Models.Assemblies.AssemblyType.RightJamb, _metadata, index);
                        }
                        else
                        {
                            vertical.Assembly = new SharedGenerator().GeVerticalAssemblyByTypeOrDefault(_framingSystem, _elevation, Models.Assemblies.AssemblyType.Vertical, _metadata, index);
                        }
                    }
                }
            }
            else
            {
                // Both calls run before any assignment, so a wrong entrance count leaves the
                // verticals untouched.
                var leftJamb = GetAssemblyPunchOpening(Models.Assemblies.AssemblyType.LeftDoorJamb);
                var rightjamb = GetAssemblyPunchOpening(Models.Assemblies.AssemblyType.RightDoorJamb);

                // Unlike the loop above, this overwrites existing assemblies.
                _metadata.Verticals[0].Assembly = leftJamb;
                _metadata.Verticals[1].Assembly = rightjamb;
            }
        }

        private Models.Assemblies.DoorFrameAssembly GetAssemblyPunchOpening(Models.Assemblies.AssemblyType assemblyType)
        {
            var helper = new SharedGenerator();
            if (_metadata.Entrances.Count != 1)
            {
                throw new Exception($"Expected punched opening to have 1 entrance system but instead found {_metadata.Entrances.Count}");
            }
            // The jamb side follows assemblyType, so the result may be a right jamb despite its
            // name.
            var leftJamb = helper.GetDoorJambAssembly(_metadata.Entrances[0].System.DoorFrame, assemblyType, _elevation);
            return leftJamb;
        }
    }
}
