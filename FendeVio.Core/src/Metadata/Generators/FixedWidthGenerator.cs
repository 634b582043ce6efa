/*
 * Applies widths from fixed-width commands to the metadata panels they list, then flags those
 * panels as fixed. Panel numbers are 1-based, and numbers beyond the panel count are skipped. A
 * null panel list, or a null width for a listed panel that is not yet fixed, throws
 * NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Models;
using FendeVio.Models.Commands;

namespace FendeVio.Core.Metadata.Generators
{
    public class FixedWidthGenerator
    {
        private ElevationMetadata _metadata;
        private Elevation _elevation;

        public FixedWidthGenerator(Elevation elevation, ElevationMetadata metadata)
        {
            _elevation = elevation;
            _metadata = metadata;
        }

        internal void DefineFixedWidth()
        {
            var changedFixedWidthPanels = new List<MetaPanel>();
            foreach(var command in _elevation.Commands.OfType<FixedWidthCommand>())
            {
                if(command.Panels == null)
                {
                    throw new NullReferenceException($"{nameof(command)}.{nameof(command.Panels)} is null");
                }
                foreach(var panelNumber in command.Panels)
                {
                    if(panelNumber <= _metadata.Panels.Count)
                    {
                        var panel = _metadata.Panels[panelNumber - 1];
                        if (!panel.IsFixedWidth)
                        {
                            if(command.Width == null)
                            {
                                throw new NullReferenceException($"{nameof(command)}.{nameof(command.Width)} is unexpectedly null");

                            }
                            panel.Width = command.Width.Value;
                            changedFixedWidthPanels.Add(panel);
                        }
                    }                    
                }
            }
            // Flags are set only after every command is processed, so panels already fixed before
            // this call keep their width, while a panel named by several commands here ends with
            // the last command's width.
            changedFixedWidthPanels.ForEach(fp => fp.IsFixedWidth = true);
        }

    }
}
