/*
 * Builds and draws the subframe around an entrance's daylight opening. AddSubFrame splits the
 * opening's rectangle into a left jamb, a right jamb and a header. It stores each piece with its
 * assembly in SubFrameCut and returns the smaller region left inside them for the glass. Draw then
 * outlines each stored piece on the frame layer with its assembly as entity data, so it shows
 * nothing until AddSubFrame has run.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using system = devDept.Geometry;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Core.Metadata.Generators;
using System;
using System.Linq;
using Point3D = devDept.Geometry.Point3D;
using FendeVio.Models.Commands;

namespace FendeVio.Core.Metadata
{
    public class MetaSubFrame
    {
        public MetaSubFrame()
        {
            SubFrameCut = new List<SubFrameRegion>();
        }

        public List<SubFrameRegion> SubFrameCut { get; set; }

        public virtual void Draw(IList<Entity> entities)
        {
            foreach (var pieces in SubFrameCut)
            {
                var path = new LinearPath(pieces.Region.GetOutline());
                path.LayerName = "WBP_Frame";
                path.EntityData = pieces.Assembly;

                entities.Add(path);
            }
        }

        /// <summary>
        /// Requires all three subframe assemblies on the entrance and throws otherwise. Each call
        /// appends three more pieces without clearing earlier ones.
        /// </summary>
        public Region AddSubFrame(MetaEntrance entrance, FramingSystem framingSystem)
        {
            var opening = entrance.DaylightOpeningRegion;

            var jambL = entrance.SubframeJambLeft;
            var jambR = entrance.SubframeJambRight;
            var header = entrance.SubframeHeader;

            if (jambL == null || jambR == null || header == null)
            {
                throw new InvalidOperationException("Subframe missing subframe jamb assembly");
            }

            var headerHeight = header.Profile;

            // The opening is treated as an axis-aligned rectangle: height comes from the first top
            // and first bottom points, width from the first and last bottom points.
            var (top, bottom) = opening.GetTopBottomPoints();

            var yTop = top.First().Y;
            var yBottom = bottom.First().Y;
            var xLeft = bottom.First().X;
            var xRight = bottom.Last().X;

            var bl = new Point3D(xLeft, yBottom);
            var tl = new Point3D(xLeft, yTop);
            var tr = new Point3D(xRight, yTop);
            var br = new Point3D(xRight, yBottom);

            // Example: an opening with x from 0 to 100 and y from 0 to 80, jamb profiles 2 and 3,
            // and header profile 4. The jambs are x 0–2 and 97–100 at full height, and the header
            // is x 2–97, y 76–80. There is no sill piece, so the returned glass region is x 2–97,
            // y 0–76.
            var hiddenBottomLeft = new Point3D(bl.X + jambL.Profile, bl.Y);
            var hiddenTopLeft = new Point3D(tl.X + jambL.Profile, tl.Y);
            var hiddenTopRight = new Point3D(tr.X - jambR.Profile, tr.Y);
            var hiddenBottomRight = new Point3D(br.X - jambR.Profile, br.Y);
            var headerBottomRight = new Point3D(hiddenTopRight.X, hiddenTopRight.Y - headerHeight);
            var headerBottomLeft = new Point3D(hiddenTopLeft.X, hiddenTopLeft.Y - headerHeight);


            // Each outline is closed by repeating its first point as a separate cloned object.
            var ptsLeft = new LinearPath(new[] { bl, hiddenBottomLeft, hiddenTopLeft, tl, bl.Clone() as Point3D });
            var ptsRight = new LinearPath(new[] { hiddenBottomRight, br, tr, hiddenTopRight, hiddenBottomRight.Clone() as Point3D });
            var ptsTop = new LinearPath(new[] { new Point3D(tl.X + jambL.Profile, tl.Y - headerHeight), new Point3D(tr.X - jambR.Profile, tr.Y - headerHeight), new Point3D(tr.X - jambR.Profile, tr.Y), new Point3D(tl.X + jambL.Profile, tl.Y), new Point3D(tl.X + jambL.Profile, tl.Y - headerHeight) });

            var left = new Region(ptsLeft);
            var right = new Region(ptsRight);
            var topSubFrame = new Region(ptsTop);

            SubFrameCut.Add(new SubFrameRegion(jambL.Assembly, left));
            SubFrameCut.Add(new SubFrameRegion(jambR.Assembly, right));
            SubFrameCut.Add(new SubFrameRegion(header.Assembly, topSubFrame));

            //now return the new interior region which wraps the glass.

            var inner = new LinearPath(new[] { hiddenBottomLeft, hiddenBottomRight, headerBottomRight, headerBottomLeft, hiddenBottomLeft.Clone() as Point3D });


            return new Region(inner);
        }
    }
}
