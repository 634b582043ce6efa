/*
 * Applies bulkhead heights from the elevation's bulkhead commands to metadata panels, then derives
 * each vertical's bulkhead height from the panels beside it. A command gives either a 1-based
 * inclusive panel range or an explicit panel list. Entrance panels and panel numbers past the end
 * are skipped, heights pass through MathEx.RoundTo32nd, and a later command overwrites an earlier
 * one for the same panel.
 */
using System;
using System.Linq;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;

namespace FendeVio.Core.Metadata.Generators
{
    public class BulkheadGenerator
    {
        private ElevationMetadata _metadata;
        private Elevation _elevation;

        public BulkheadGenerator(Elevation elevation, ElevationMetadata metadata)
        {
            _elevation = elevation;
            _metadata = metadata;
        }


        internal void DefineBulkheadMetadata()
        {
            foreach (var command in _elevation.Commands.OfType<BulkheadCommand>())
            {
                if (command.IsNotInDrawing)
                {
                    continue;
                }
                // A nonzero StartPanel selects the range form, converted to 0-based indices:
                // StartPanel 2 and EndPanel 4 visit indices 1 to 3. PanelList is consulted only
                // when StartPanel is 0.
                if (command.StartPanel != 0)
                {
                    for (int i = command.StartPanel - 1; i <= command.EndPanel - 1; i++)
                    {
                        if (i >= _elevation.NumberOfPanels)
                        {
                            continue;
                        }
                        if (_metadata.Panels[i].IsPartOfEntrance)
                            continue;

                        _metadata.Panels[i].BulkheadHeight = MathEx.RoundTo32nd(command.BulkheadHeight);
                    }
                }
                else if (command.PanelList != null)
                {
                    foreach (var panelNumber in command.PanelList)
                    {
                        if (panelNumber - 1 >= _metadata.Panels.Count)
                        {
                            continue;
                        }
                        if (_metadata.Panels[panelNumber - 1].IsPartOfEntrance)
                            continue;

                        _metadata.Panels[panelNumber - 1].BulkheadHeight = MathEx.RoundTo32nd(command.BulkheadHeight);
                    }
                }
            }
            // Expects one more vertical than panels, with vertical i standing between panel i-1
            // and panel i. The end verticals copy their single neighbour, and an inner vertical
            // takes the lower of its two panels, so neighbours at 12 and 8 give it 8.
            for (int i = 0; i <= _metadata.Panels.Count; i++)
            {
                if (i == 0)
                {
                    _metadata.Verticals[i].BulkheadHeight = _metadata.Panels[i].BulkheadHeight;
                } 
                else if (i == _metadata.Verticals.Count - 1)
                {
                    _metadata.Verticals[i].BulkheadHeight = _metadata.Panels[i - 1].BulkheadHeight;
                }
                else
                {
                    _metadata.Verticals[i].BulkheadHeight =
                        Math.Min(_metadata.Panels[i - 1].BulkheadHeight, _metadata.Panels[i].BulkheadHeight);
                }
            }
        }
    }
}
