/*
 * Turns each NewRakeCommand on the elevation into a closed rake region stored in the metadata, and
 * marks the panels and verticals the rake cuts across. CreateRakeRegions walks the commands left
 * to right by StartX. It logs error E013 for each invalid command and skips it, and passes each
 * accepted command to CreateRakeRegion, which flags members and builds the outline. Regions are
 * numbered in the order they are accepted. The metadata's panel and vertical positions and
 * ActualRoughOpeningWidth must already be set, since the checks and the flagging both read them.
 * GetRakeDirection is a standalone helper that reads only the points it is given.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;

namespace FendeVio.Core.Metadata.Generators
{
    public class NewRakeGenerator
    {
        private Elevation _elevation;
        private FramingSystem _framingSystem;
        private ElevationMetadata _metadata;

        public NewRakeGenerator(Elevation elevation, FramingSystem framingSystem, ElevationMetadata metadata)
        {
            _elevation = elevation;
            _framingSystem = framingSystem;
            _metadata = metadata;
        }

        public void CreateRakeRegions()
        {
            Region rakeRegion;
            // Counts only accepted commands, so MetaRake indices run 0, 1, 2 without gaps even
            // when some commands are rejected.
            int regionIndex = 0;
            var newRakeCommands = _elevation.Commands.OfType<NewRakeCommand>().OrderBy(c => c.StartX);

            if (newRakeCommands == null) return;
           
            foreach (var command in newRakeCommands)
            {
                var roughOpeningWidth = _metadata.ActualRoughOpeningWidth;
                // A rake must touch at least one side of the opening, either starting at 0 or
                // ending at the actual rough opening width; e.g. with a width of 120, StartX 10
                // with EndX 100 is rejected, while StartX 10 with EndX 120 passes.
                if(command.StartX > 0 && command.EndX < roughOpeningWidth)
                {
                    _metadata.AddElevationError(_elevation.Id, "E013", ErrorSeverity.Error, $"To be valid it's {"StartX"} point ({command.StartX}) must be set to 0 or its {"EndX"} point ({command.EndX}) must be set to the end of the elevation ({roughOpeningWidth})");                   
                    continue;
                }
                // The height checks apply only to top rakes; a bottom rake that passes the side
                // check is always built.
                if (command.IsTopRake)
                {
                    // A top rake end that is not on the left or right edge must sit at the full
                    // original height, so the slope meets the top of the elevation there.
                    if(command.StartX > 0 && command.StartY < _elevation.OriginalHeight)
                    {
                        _metadata.AddElevationError(_elevation.Id, "E013", ErrorSeverity.Error, $"To be valid the {"StartY"} point ({command.StartY}) cannot be in the middle of the elevation but must start at the top of the elevation ({_elevation.OriginalHeight})");                        
                        continue;
                    }
                    if(command.EndX < roughOpeningWidth && command.EndY < _elevation.OriginalHeight)
                    {
                        _metadata.AddElevationError(_elevation.Id, "E013", ErrorSeverity.Error, $"To be valid the {"EndY"} point ({command.EndY}) cannot be in the middle of an elevation but must start at the top of the elevation ({_elevation.OriginalHeight})");                        
                        continue;
                    }
                    // Neither end may rise above the original height; the first failing check logs
                    // one error and the command is skipped.
                    if (command.StartY > _elevation.OriginalHeight)
                    {
                        _metadata.AddElevationError(_elevation.Id, "E013", ErrorSeverity.Error, $"To be valid the {"StartY"} point ({command.StartY}) cannot be higher then the top of the elevation ({_elevation.OriginalHeight})");
                        continue;
                    }
                    if (command.EndY > _elevation.OriginalHeight)
                    {
                        _metadata.AddElevationError(_elevation.Id, "E013", ErrorSeverity.Error, $"To be valid the {"EndY"} point ({command.EndY}) cannot be higher then the top of the elevation ({_elevation.OriginalHeight})");
                        continue;
                    }
                }
                // Only commands that passed every check reach this point; the region is stored
                // together with the command's Id and IsTopRake.
                rakeRegion = CreateRakeRegion(command, regionIndex);
                _metadata.Rakes.Add(new MetaRake(regionIndex)
                {
                    Region = rakeRegion,
                    IsTopRake = command.IsTopRake,
                    Id = command.Id
                });
                regionIndex++;               
            }
        }

        /// <summary>
        /// Flags the members under the rake and returns its closed outline, built from the
        /// command's points and the original height.
        /// </summary>
        private Region CreateRakeRegion(NewRakeCommand command, int rakeIdentifyingIndex)
        {
            // Only a panel or vertical that strictly straddles an end X is found here; one whose
            // edge lies exactly on that X is counted among the members between instead.
            var endPanel = _metadata.Panels.FirstOrDefault(p => p.X < command.EndX && (p.X + p.Width) > command.EndX);
            var startPanel = _metadata.Panels.FirstOrDefault(p => p.X < command.StartX && (p.X + p.Width) > command.StartX);
            var endVert = _metadata.Verticals.FirstOrDefault(p => p.X < command.EndX && (p.X + p.Profile) > command.EndX);
            var panelsBetween = _metadata.Panels.Where(p => p.X >= command.StartX && (p.X + p.Width) <= command.EndX);
            var verticalsBetween = _metadata.Verticals.Where(p => p.X >= command.StartX && (p.X + p.Profile) <= command.EndX);
           
            if (endVert != null)
            {
                endVert.IsRakeEnd = true;
                endVert.IsRaked = true;
            }
            // The start panel is flagged only when no panel straddles the end, and it is not
            // marked as a rake end.
            if (endPanel != null)
            {
                endPanel.IsRakeEnd = true;
                endPanel.IsRaked = true;
            }
            else if(startPanel != null)
            {
                startPanel.IsRaked = true;
            }

            foreach (var vert in verticalsBetween) vert.IsRaked = true;
            foreach (var panel in panelsBetween) panel.IsRaked = true;

            // A top rake encloses the area above the sloped line: the start point, up to the top
            // at StartX, across the top to EndX, down to the end point, and back to the start.
            if (command.IsTopRake)
            {
                var points = new List<Point3D>()
                {
                    new Point3D(command.StartX, command.StartY),                    
                };
                // These checks skip corners that match points already in the list; e.g. StartX 0,
                // StartY 80, EndX 120, EndY 100 and height 100 give (0,80), (0,100), (120,100),
                // (0,80), because the end point equals the top corner.
                if (points.Any(p => p.X == command.StartX && p.Y == _elevation.OriginalHeight) is false)
                {                    
                    points.Add(new Point3D(command.StartX, _elevation.OriginalHeight));
                }
                if (points.Any(p => p.X == command.EndX && p.Y == _elevation.OriginalHeight) is false)
                {
                    points.Add(new Point3D(command.EndX, _elevation.OriginalHeight));
                }
                if (points.Any(p => p.X == command.EndX && p.Y == command.EndY) is false)
                {
                    points.Add(new Point3D(command.EndX, command.EndY));
                }
                // The start point is appended again so the LinearPath is closed before it becomes
                // a Region.
                points.Add(new Point3D(command.StartX, command.StartY));
                return new Region(new LinearPath(points));
            }
            // A bottom rake encloses the area below the sloped line, down to y = 0.
            return new Region(new LinearPath(new[] {
                new Point3D(command.StartX, command.StartY),
                new Point3D(command.StartX, 0),
                new Point3D(command.EndX, 0),
                new Point3D(command.EndX, command.EndY),
                new Point3D(command.StartX, command.StartY),
            }));
        }

        /// <summary>
        /// The way a rake's points run across the opening: Right when the last point lies right of
        /// the first, Left when it lies left of it, None when they are level (or fewer than two).
        /// </summary>
        public static Side GetRakeDirection(IList<Point3D> points)
        {
            if (points == null || points.Count < 2)
                return Side.None;
            // Only the first and last X are compared; points between them do not affect the
            // result.
            var first = points[0].X;
            var last = points[points.Count - 1].X;
            if (last > first) return Side.Right;
            if (last < first) return Side.Left;
            return Side.None;
        }
    }
}
