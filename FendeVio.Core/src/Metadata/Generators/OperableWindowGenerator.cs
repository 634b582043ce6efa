/*
 * Marks glass lites as operable windows according to the elevation's OperableWindowCommands and
 * builds window metadata for them. Each command is matched by OperableWindowTemplateId to a
 * template in the job, and a command with no matching template is skipped. Lites are picked by
 * location label, leaving out door leaf lites and non-rectangular lites. Every picked lite is
 * flagged, but a StandardPanelOperableWindow is created, filled through DefineMetadata and added
 * to the metadata only when the template is a StandardPanelWindowTemplate.
 */
using System;
using System.Linq;
using System.Threading;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;

namespace FendeVio.Core.Metadata.Generators
{
    public class OperableWindowGenerator
    {
        private ElevationMetadata _metadata;
        private Elevation _elevation;
        private FramingSystem _framingSystem;
        private SharedGenerator _sharedGenerator;
        private Job _job;
        private readonly IErrorLogger _errorLogger;
        private readonly CancellationToken _cancellationToken;

        public OperableWindowGenerator(Elevation elevation, FramingSystem framingSystem, ElevationMetadata metadata, Job job, IErrorLogger errorLogger, CancellationToken cancellationToken)
        {
            _elevation = elevation;
            _metadata = metadata;
            _framingSystem = framingSystem;
            _sharedGenerator = new SharedGenerator();
            _job = job;
            _errorLogger = errorLogger;
            _cancellationToken = cancellationToken;
        }    

        public void DetermineOperableWindows()
        {
            var commands = _elevation
                .Commands
                .OfType<OperableWindowCommand>()
                .ToList(); // Work on snapshot, which protects us from modification of collection.
            foreach (var command in commands)
            {
                
                var OperableWindowTem = _job.OperableWindowTemplates.FirstOrDefault(t => t.Id == command.OperableWindowTemplateId);
               if(OperableWindowTem != null)
                {
                    // A lite without a location label is never matched, and a lite named by more
                    // than one command is processed once for each of them.
                    foreach (var lite in _metadata.Lites.Where(l => l.LocationLabel != null && command.GlassLocationLabels.Contains(l.LocationLabel)).Where(l => l.IsDoorLeafLite is false && l.IsNonRectangular is false))
                    {
                        lite.IsOperableWindow = true;
                        if (OperableWindowTem is StandardPanelWindowTemplate)
                        {
                            var standardPanelOperableWindow = new StandardPanelOperableWindow(command, lite, OperableWindowTem);
                            // Receives the same shared metadata and error logger that were passed
                            // to this generator.
                            standardPanelOperableWindow.DefineMetadata(_metadata, _errorLogger);
                            _metadata.OperableWindows.Add(standardPanelOperableWindow);
                        }
                    }
                }                                              
            }
        }

        
    }
}
