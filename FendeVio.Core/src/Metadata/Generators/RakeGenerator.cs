/*
 * Stores the metadata, elevation and framing system given to its constructor; DefineRakes has an
 * empty body, so calling it leaves the metadata unchanged.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;

namespace FendeVio.Core.Metadata.Generators
{
    public class RakeGenerator
    {
        private ElevationMetadata _metadata;
        private Elevation _elevation;
        private FramingSystem _framingSystem;
       
        public RakeGenerator(ElevationMetadata metadata, Elevation elevation, FramingSystem framingSystem)
        {
            _metadata = metadata;
            _elevation = elevation;
            _framingSystem = framingSystem;
        }
        
        public void DefineRakes()
        {            
        }     
    }
}
