/*
 * Divides an operable window's daylight-opening region into equal panel rectangles and records the
 * geometry for each panel. The edges are first pulled inward by any template deducts.
 * DefineMetadata runs the sequence. For each panel it builds a rectangle, passes it to
 * AddGenericFrame when the panel has a frame profile, and then to AddSwing. All results go into
 * the inherited DaylightOpenings, FrameOutline, SwingPaths and ArrowMetadata collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Models;
using FendeVio.Models.Commands;

namespace FendeVio.Core.Metadata
{
    public class StandardPanelOperableWindow : MetaOperableWindow
    {
        public StandardPanelOperableWindow(OperableWindowCommand cmd, MetaLite lite, OperableWindowTemplate opWinTemp) : base(cmd, lite, opWinTemp)
        {
        }

        internal void DefineMetadata(ElevationMetadata _metadata, IErrorLogger _errorLogger)
        {
            // Set before either early return, so the window counts as operable even when no panel
            // geometry is produced.
            MetaLite.IsOperableWindow = true;

            var windowTemp = (StandardPanelWindowTemplate)WindowTemplate;
            var panels = windowTemp.WindowPanels;
            var region = MetaLite.DaylightOpeningRegion;
            if (region is null)
            {
                return;
            }
            var (topPoints, bottomPoints) = region.GetTopBottomPoints();
            // At least two bottom points are needed to measure the opening's width; with fewer,
            // nothing is added.
            if (bottomPoints.Count() < 2)
            {
                return;
            }

            // Each deduct is split between opposite sides, moving the end corners inward. For
            // example, WidthDeduct 10 and HeightDeduct 6 move each side in by 5, drop the top
            // corners by 3 and raise the bottom corners by 3.
            if (windowTemp.HeightDeduct > 0 || windowTemp.WidthDeduct > 0)
            {
                double halfHeightDeduct = windowTemp.HeightDeduct / 2;
                double halfWidthDeduct = windowTemp.WidthDeduct / 2;
                topPoints[0] = new Point3D(topPoints[0].X + halfWidthDeduct, topPoints[0].Y - halfHeightDeduct);
                topPoints[topPoints.Count - 1] = new Point3D(topPoints[topPoints.Count - 1].X - halfWidthDeduct, topPoints[topPoints.Count - 1].Y - halfHeightDeduct);
                bottomPoints[0] = new Point3D(bottomPoints[0].X + halfWidthDeduct, bottomPoints[0].Y + halfHeightDeduct);
                bottomPoints[bottomPoints.Count - 1] = new Point3D(bottomPoints[bottomPoints.Count - 1].X - halfWidthDeduct, bottomPoints[bottomPoints.Count - 1].Y + halfHeightDeduct);
            }

            var dloWidth = bottomPoints.First().DistanceTo(bottomPoints.Last());
            // Both segment sizes are computed but only one is used, depending on Divide. For
            // example, a 1200-wide opening with 3 panels gives 400 per panel.
            double segWidth = dloWidth / panels.Count;
            var segHeight = topPoints.First().DistanceTo(bottomPoints.First()) / panels.Count;
            var startPt = bottomPoints.First();
            double startPtBottomY = startPt.Y;
            // The top and bottom Y values come from the first corners only, so every panel is an
            // axis-aligned rectangle between them and a sloping top edge is not followed.
            double startPtTopY = topPoints.First().Y;
            for (int i = 0; i < panels.Count; i++)
            {
                var p = panels[i];

                Region dlo;
                // Horizontal places the panels side by side along X at full height; the other
                // branch stacks them along Y at full width.
                if (windowTemp.Divide == Orientation.Horizontal)
                {
                    // Horizontal
                    var posPt = new Point3D(startPt.X + (segWidth * i), startPtBottomY);
                    var pt2 = new Point3D(posPt.X + segWidth, startPtBottomY);
                    var pt3 = new Point3D(posPt.X + segWidth, startPtTopY);
                    var pt4 = new Point3D(posPt.X, startPtTopY);
                    dlo = new Region(new devDept.Eyeshot.Entities.LinearPath(posPt, pt2, pt3, pt4, (Point3D)posPt.Clone()));
                }
                else
                {
                    // Vertical
                    var posPt = new Point3D(startPt.X, startPtBottomY + (segHeight * i));
                    var pt2 = new Point3D(posPt.X + dloWidth, startPtBottomY + (segHeight * i));
                    var pt3 = new Point3D(posPt.X + dloWidth, startPtBottomY + (segHeight * (i + 1)));
                    var pt4 = new Point3D(posPt.X, startPtBottomY + (segHeight * (i + 1)));
                    dlo = new Region(new devDept.Eyeshot.Entities.LinearPath(posPt, pt2, pt3, pt4, (Point3D)posPt.Clone()));
                }

                // A panel's own profile overrides the template default. A profile of zero means no
                // frame, and the rectangle itself becomes the daylight opening.
                var profile = p.Profile ?? windowTemp.DefaultProfile;
                Region innerDlo;
                if (profile == 0)
                {
                    innerDlo = dlo;
                    this.DaylightOpenings.Add(dlo);
                }
                else
                {
                    innerDlo = this.AddGenericFrame(dlo, profile);
                    this.DaylightOpenings.Add(innerDlo);
                }

                // The swing marker is built from the inner region, so it sits inside any frame.
                this.AddSwing(windowTemp, p, innerDlo);
            }

            // Size is copied from MetaLite, so the deducts do not change the reported Width and
            // Height.
            this.Width = this.MetaLite.Width;
            this.Height = this.MetaLite.Height;
        }

        /// <summary>
        /// Sliding panels get a three-point path. Its two ends are the ends of one edge, and its
        /// middle point is the midpoint of the opposite edge. Other panel types get a direction
        /// arrow at the centre instead.
        /// </summary>
        private void AddSwing(StandardPanelWindowTemplate spwt, WindowPanel panel, Region innerDlo)
        {
            var swing = panel.Swing;
            if (spwt.Type == OperableWindowTemplateType.Sliding)
            {
                var slideList = new List<Point3D>();
                var (slidingTopPoints, slidingBottomPoints) = innerDlo.GetTopBottomPoints();
                if (swing == Side.Left)
                {
                    // The midpoint lies on the edge formed by the first top and bottom points; the
                    // path's ends come from the last points.
                    var middle = new devDept.Eyeshot.Entities.Line(slidingTopPoints.First(), slidingBottomPoints.First()).MidPoint;
                    slideList.AddRange(new[]
                    {
                        slidingTopPoints.Last(),
                        middle,
                        slidingBottomPoints.Last()
                    });
                }
                else if (swing == Side.Right)
                {
                    var middle = new devDept.Eyeshot.Entities.Line(slidingTopPoints.Last(), slidingBottomPoints.Last()).MidPoint;
                    slideList.AddRange(new[]
                    {
                        slidingTopPoints.First(),
                        middle,
                        slidingBottomPoints.First()
                    });
                }
                else if (swing == Side.Top)
                {
                    var middle = new devDept.Eyeshot.Entities.Line(slidingBottomPoints.First(), slidingBottomPoints.Last()).MidPoint;
                    slideList.AddRange(new[]
                    {
                        slidingTopPoints.First(),
                        middle,
                        slidingTopPoints.Last()
                    });
                }
                else if (swing == Side.Bottom)
                {
                    var middle = new devDept.Eyeshot.Entities.Line(slidingTopPoints.First(), slidingTopPoints.Last()).MidPoint;
                    slideList.AddRange(new[]
                    {
                        slidingBottomPoints.First(),
                        middle,
                        slidingBottomPoints.Last()
                    });
                }

                // Added even when the swing matches no branch, in which case slideList is empty.
                this.SwingPaths.Add(new devDept.Eyeshot.Entities.LinearPath(slideList));
            }
            else
            {
                var (topPoints, bottomPoints) = innerDlo.GetTopBottomPoints();
                // The two diagonals cross at the rectangle's centre, which becomes the arrow's
                // anchor.
                var l1 = new devDept.Eyeshot.Entities.Line(topPoints.First(), bottomPoints.Last());
                var l2 = new devDept.Eyeshot.Entities.Line(topPoints.Last(), bottomPoints.First());

                var pts = l1.IntersectWith(l2);
                if (pts.Any())
                {
                    // A panel with no swing gets no arrow. No arrow is added either when the
                    // diagonals do not intersect.
                    if (swing == Side.None)
                    {
                        return;
                    }
                    this.ArrowMetadata.Add(new DirectionArrowMetadata(pts.First(), swing));
                }
            }
        }

        /// <summary>
        /// Records the outer outline and an inner outline inset by profile on every side, then
        /// returns the inner one as the new opening. For example, a 400-wide panel with profile 50
        /// leaves a 300-wide inner region.
        /// </summary>
        private Region AddGenericFrame(Region region, double profile)
        {
            // Add inner frame section.
            var (topPoints, bottomPoints) = ((Region)region.Clone()).GetTopBottomPoints();
            var tp1 = topPoints.First();
            var tp2 = topPoints.Last();
            var bp1 = bottomPoints.First();
            var bp2 = bottomPoints.Last();
            var vp1 = new devDept.Eyeshot.Entities.LinearPath(tp1, tp2, bp2, bp1, tp1);
            this.FrameOutline.Add(vp1);

            var iptp1 = new Point3D(tp1.X + (profile), tp1.Y - (profile));
            var iptp2 = new Point3D(tp2.X - (profile), tp2.Y - (profile));
            var ipbp1 = new Point3D(bp2.X - (profile), bp2.Y + (profile));
            var ipbp2 = new Point3D(bp1.X + (profile), bp1.Y + (profile));


            // The inner path runs down the first side, across the bottom and up the other side,
            // the reverse direction of the outer path.
            var vp2 = new devDept.Eyeshot.Entities.LinearPath(iptp1, ipbp2, ipbp1, iptp2, (Point3D)iptp1.Clone());
            this.FrameOutline.Add(vp2);
            return new Region(vp2);
        }
    }
}
