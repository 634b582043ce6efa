/*
 * Wraps an entrance command and its entrance system, and exposes their frame, leaves, code and
 * panel number through read-only shortcuts. Most of these are excluded from JSON and BSON
 * serialization. Panels starts empty and has no setter, so callers add to it, and X and Width stay
 * 0 until they do. GetDaylightOpeningRegion builds the rectangle that spans the command's start to
 * end panels.
 */
using devDept.Eyeshot.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson.Serialization.Attributes;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;

namespace FendeVio.Core.Metadata
{
    /// <summary>
    /// Direction agnostic.
    /// </summary>
    public class MetaEntrance
    {
        public MetaEntrance(EntranceCommand command, Entrance system)
        {
            Command = command;
            System = system;
        }

        public EntranceCommand Command { get; set; }

        public Entrance System { get; set; }

        [JsonIgnore, BsonIgnore]
        public DoorFrame DoorFrame => System.DoorFrame;

        /// <summary>The panels the entrance takes up, left to right.</summary>
        [JsonIgnore, BsonIgnore]
        public List<MetaPanel> Panels { get; } = new List<MetaPanel>();

        /// <summary>The left edge of the entrance's panels, and their width together.</summary>
        [JsonIgnore, BsonIgnore]
        public double X => Panels.Count == 0 ? 0 : Panels.Min(p => p.X);
        /// <summary>
        /// For example, panels covering 0..900 and 900..1800 give X 0 and Width 1800.
        /// </summary>
        [JsonIgnore, BsonIgnore]
        public double Width => Panels.Count == 0 ? 0 : Panels.Max(p => p.MaxX) - X;

        /// <summary>UpAndOver for an up-and-over door frame; otherwise uncategorized.</summary>
        [JsonIgnore, BsonIgnore]
        public AssemblyType Type => DoorFrame?.FrameType == DoorFrameType.FrameWithoutTransom ? AssemblyType.UpAndOver : AssemblyType.UNCATEGORIZED;

        [JsonIgnore, BsonIgnore]
        public DoorLeaf DoorLeaf1 => System.DoorLeaf1;

        public MetaDoorLeaf MetaDoorLeaf { get; set; }

        /// <summary>
        /// False when there is no DoorLeaf1 as well as when it is not a showroom door.
        /// </summary>
        [JsonIgnore, BsonIgnore]
        public bool IsShowroomEntrance => DoorLeaf1?.IsShowroomDoors ?? false;

        [JsonIgnore, BsonIgnore]
        public DoorLeaf DoorLeaf2 => System.DoorLeaf2;

        [JsonIgnore, BsonIgnore]
        public string Code => Command.Code;


        [JsonIgnore, BsonIgnore]
        public int PanelNumber => Command.StartPanel;

        [JsonIgnore, BsonIgnore]
        public bool InvalidEntrance { get; set; }

        public bool SubframePOWithTransom { get; set; }

        public string Id => System.Id;//not Assembly Id. Its for MetaEntrances

        /// <summary>
        /// False when the system has no door frame.
        /// </summary>
        public bool IsSubframe => DoorFrame?.FrameType == DoorFrameType.Subframe;

        public MetaHorizontal SubframeHeader { get; set; }

        public MetaVertical SubframeJambLeft { get; set; }

        public MetaVertical SubframeJambRight { get; set; }

        public MetaSubFrame MetaSubFrame { get; set; }

        public Region DaylightOpeningRegion { get; set; }

        /// <summary>
        /// Adjusted daylight minus head if entrance has subframe
        /// </summary>
        public Region DaylightOpeningRegionMinusSubFrame { get; internal set; }

        /// <summary>
        /// LINQ First throws if either panel number or the start panel's horizontals are missing. A
        /// subframe entrance uses the start panel's first horizontal. Other entrances prefer its
        /// bottom channel and fall back to the first horizontal. The rectangle runs from the start
        /// panel's X to the end panel's X plus Width, for example 0..1800 for a start panel at 0
        /// and an end panel at 900 that is 900 wide. Vertically it runs from the start panel's Y to
        /// that horizontal's Y.
        /// </summary>
        public static Region GetDaylightOpeningRegion(MetaEntrance entrance, ElevationMetadata metadata)
        {
            var startPanel = metadata.Panels.First(p => p.Number == entrance.Command.StartPanel);
            var endPanel = metadata.Panels.First(p => p.Number == entrance.Command.EndPanel);

            MetaHorizontal bottomHorizontal;
            if (entrance.IsSubframe)
            {
                bottomHorizontal = startPanel.Horizontals.First();
            }
            else
            {
                bottomHorizontal = startPanel.Horizontals.FirstOrDefault(h => h.Assembly.Type == AssemblyType.BottomChannel);

                if (bottomHorizontal == null)
                {
                    bottomHorizontal = startPanel.Horizontals.First();
                }
            }

            var topLeft = new devDept.Geometry.Point3D(startPanel.X, startPanel.Y);
            var botLeft = new devDept.Geometry.Point3D(startPanel.X, bottomHorizontal.Y);
            var topRight = new devDept.Geometry.Point3D(endPanel.X + endPanel.Width, topLeft.Y);
            var botRight = new devDept.Geometry.Point3D(endPanel.X + endPanel.Width, botLeft.Y);

            // The path closes on a clone of its first point.
            var r = new Region(new LinearPath(topLeft, topRight, botRight, botLeft, topLeft.Clone() as devDept.Geometry.Point3D));

            return r;
        }
    }
}
