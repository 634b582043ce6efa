/*
 * Turns a door entrance's frame and leaf settings into a flat list of rectangles and outlines for
 * an elevation drawing, with an optional plan view. Build picks the frame and leaf allowed by the
 * editor mode. The frame, or the leaf's own size when there is no frame, fixes the opening
 * rectangle. Leaves are then laid inside that opening, and their horizontal bounds feed the plan
 * view. Coordinates start at the bottom-left corner of the left jamb with y pointing up. One
 * SharedGenerator instance supplies the default assembly profiles used throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
namespace FendeVio.Core.Entrances.Geometry
{
    public class EntranceElevationGeometryBuilder
    { private readonly SharedGenerator _sharedGenerator = new SharedGenerator();
        /// <summary>
        /// The transom lite is always drawn this height, whatever the frame height. The label marks
        /// parts drawn from assumed rather than frame-derived sizes.
        /// </summary>
        public const double NominalTransomHeight = 12;public const string NominalLabel="nominal";
        public EntranceElevationGeometry Build(EntranceGeometryInput input)
        { var frame=input.Mode==EntranceEditorMode.Leaf?null:input.DoorFrame; var leaf=input.Mode==EntranceEditorMode.Frame?null:input.DoorLeaf;
            if(frame is null&&leaf is null)return EntranceElevationGeometry.Empty;var parts=new List<EntrancePart>();
            // Without a frame, the opening sits at the origin with the leaf's opening size. The
            // leaf is non-null here because the case where both are null returned above.
            var opening=frame is not null?AddFrame(parts,frame):new Opening(0,0,leaf!.OpeningWidth,leaf.OpeningHeight);
            parts.Add(new EntrancePart(EntrancePartKind.FrameOpening,opening.Left,opening.Bottom,opening.Width,opening.Height,0,frame is null?NominalLabel:null));
            // The leaf bounds returned by AddLeaf give the plan view the horizontal extent of each
            // leaf.
            if(leaf is not null){var leafBounds=AddLeaf(parts,leaf,opening,frame);if(input.IncludePlanView) AddPlanView(parts,frame,leaf,leafBounds,opening,input.IsMetric);}
            return new EntranceElevationGeometry(parts);
        }
        /// <summary>
        /// Recomputes the removable mullion from the same inputs AddPairLeaves uses, so the plan
        /// view and the elevation place it alike. A null plan layout adds no parts. Dashed leaf
        /// panels become fixed panels, and swing arcs are flattened to polylines before boxing.
        /// </summary>
        private static void AddPlanView(List<EntrancePart> parts,DoorFrame? frame,DoorLeaf leaf,IReadOnlyList<DoorPlanLeafBound>leafBounds,Opening opening,bool isMetric)
        { var rm=TryRemovableMullion(frame,leaf,opening);DoorPlanMullion? mullion=rm is null?null:new DoorPlanMullion(rm.Value.Left,rm.Value.Right,rm.Value.Profile,rm.Value.IsHinge);
            var plan=DoorPlanLayout.Build(frame,leaf,leafBounds,null,isMetric,mullion);if(plan is null)return;foreach(var j in plan.JambBlocks)parts.Add(new EntrancePart(EntrancePartKind.PlanJamb,j.Left,j.Bottom,j.Width,j.Height,0));
            foreach(var p in plan.LeafPanels)parts.Add(FromOutline(p.IsDashed?EntrancePartKind.PlanFixedPanel:EntrancePartKind.PlanLeafPanel,p.Outline));foreach(var s in plan.SwingArcs)parts.Add(FromOutline(EntrancePartKind.PlanSwingArc,s.GetPolyline(24)));
        }
        /// <summary>
        /// Boxes an outline by its extremes; for example, points (2,1) and (5,4) give left 2,
        /// bottom 1, width 3 and height 3. An empty outline makes Min throw.
        /// </summary>
        private static EntrancePart FromOutline(EntrancePartKind kind,IReadOnlyList<EntrancePoint> outline){var left=outline.Min(p=>p.X);var bottom=outline.Min(p=>p.Y);return new EntrancePart(kind,left,bottom,outline.Max(p=>p.X)-left,outline.Max(p=>p.Y)-bottom,0,null,outline);}
        /// <summary>
        /// Jambs occupy x from 0 to the left profile, so the opening begins at the left profile.
        /// For example, with a left jamb of 2, width 36, height 84, header 2, transom header 2 and
        /// a transom: the opening spans (2,0) to (38,84), the header top is at 86, the transom top
        /// at 98, and both jambs rise to 100.
        /// </summary>
        private Opening AddFrame(List<EntrancePart> parts,DoorFrame frame)
        { double left=FrameProfile(frame,AssemblyType.LeftDoorJamb),right=FrameProfile(frame,AssemblyType.RightDoorJamb),header=FrameProfile(frame,AssemblyType.DoorHeader);
            var o=new Opening(left,0,left+frame.Width,frame.Height);bool hasTransom=frame.FrameType is DoorFrameType.FrameWithTransomHeader or DoorFrameType.TransomSidelite;
            // The transom always uses the fixed nominal height above the header, whatever the
            // frame height. The jambs run past the transom up to the top of the transom header.
            double topOfJamb=o.Top+header,top=topOfJamb+(hasTransom?NominalTransomHeight:0),transomHeader=hasTransom?FrameProfile(frame,AssemblyType.TransomHeader):0,jambHeight=top+transomHeader;
            parts.Add(new EntrancePart(EntrancePartKind.FrameLeftJamb,0,0,left,jambHeight)); parts.Add(new EntrancePart(EntrancePartKind.FrameRightJamb,o.Right,0,right,jambHeight));parts.Add(new EntrancePart(EntrancePartKind.FrameHeader,o.Left,o.Top,frame.Width,header));
            // The transom space spans the opening's width, between the top of the header and the
            // bottom of the transom header.
            if(hasTransom){AddTransomGlazing(parts,frame,new Opening(o.Left,topOfJamb,o.Right,top));parts.Add(new EntrancePart(EntrancePartKind.TransomHeader,o.Left,top,frame.Width,transomHeader));}return o;
        }
        /// <summary>
        /// Stops are matched by id, and a missing id or a failed match counts as zero profile. If
        /// the stops would fill the transom, it is drawn as a bare lite with no stops. Side stops
        /// run full height, and the top and bottom stops fit between them.
        /// </summary>
        private static void AddTransomGlazing(List<EntrancePart> parts,DoorFrame frame,Opening transom)
        { var left=ResolveTransomStop(frame,frame.TransomStopIdLeft);var header=ResolveTransomStop(frame,frame.TransomStopIdTop);var right=ResolveTransomStop(frame,frame.TransomStopIdRight);var bottom=ResolveTransomStop(frame,frame.TransomStopIdBottom);
            double left0=StopProfile(left),header0=StopProfile(header),right0=StopProfile(right),bottom0=StopProfile(bottom);
            if(transom.Width<=left0+right0||transom.Height<=header0+bottom0){AddTransomLite(parts,transom);return;}
            if(left0>0)parts.Add(new EntrancePart(EntrancePartKind.TransomStop,transom.Left,transom.Bottom,left0,transom.Height,0,left!.Name));
            if(right0>0)parts.Add(new EntrancePart(EntrancePartKind.TransomStop,transom.Right-right0,transom.Bottom,right0,transom.Height,0,right!.Name));
            double innerLeft=transom.Left+left0,innerWidth=transom.Width-left0-right0;
            if(header0>0)parts.Add(new EntrancePart(EntrancePartKind.TransomStop,innerLeft,transom.Top-header0,innerWidth,header0,0,header!.Name));
            if(bottom0>0)parts.Add(new EntrancePart(EntrancePartKind.TransomStop,innerLeft,transom.Bottom,innerWidth,bottom0,0,bottom!.Name));
            // Each lite edge moves in by the stop profile less the glass bite, so the glass runs
            // under the stop. With a 1 stop and a 0.5 bite, the edge sits 0.5 inside the transom.
            // Sides without a stop get no inset.
            AddTransomLite(parts,new Opening(transom.Left+LiteInset(left,frame.GlassBiteLeft),transom.Bottom+LiteInset(bottom,frame.GlassBiteBottom),transom.Right-LiteInset(right,frame.GlassBiteRight),transom.Top-LiteInset(header,frame.GlassBiteTop)));
        }
        /// <summary>
        /// A lite of zero or negative size is skipped.
        /// </summary>
        private static void AddTransomLite(List<EntrancePart> parts,Opening lite){if(lite.Width<=0||lite.Height<=0)return;parts.Add(new EntrancePart(EntrancePartKind.TransomLite,lite.Left,lite.Bottom,lite.Width,lite.Height,0,NominalLabel));}
        private static DoorFrameAssembly? ResolveTransomStop(DoorFrame frame,string? stopId)=>string.IsNullOrEmpty(stopId)?null:frame.Assemblies.FirstOrDefault(a=>a.Type==AssemblyType.TransomStop&&a.Id==stopId);
        /// <summary>
        /// A zero or negative profile counts as zero. A stop whose profile counts as zero gives a
        /// negative inset, which widens the lite by the bite.
        /// </summary>
        private static double StopProfile(DoorFrameAssembly? stop)=>stop is not null&&stop.Profile>0?stop.Profile:0;private static double LiteInset(DoorFrameAssembly? stop,double glassBite)=>stop is null?0:StopProfile(stop)-glassBite;
        /// <summary>
        /// The threshold spans the whole opening width at its bottom. Any hand other than Pair is
        /// drawn as a single leaf.
        /// </summary>
        private IReadOnlyList<DoorPlanLeafBound> AddLeaf(List<EntrancePart> parts,DoorLeaf leaf,Opening opening,DoorFrame? frame)
        { if(leaf.ThresholdHeight>0)parts.Add(new EntrancePart(EntrancePartKind.Threshold,opening.Left,opening.Bottom,opening.Width,leaf.ThresholdHeight));
            return leaf.Hand switch{Hand.Pair=>AddPairLeaves(parts,leaf,opening,frame),_=>AddSingleLeaf(parts,leaf,opening)};
        }
        /// <summary>
        /// Returns null unless the frame is a pair with the removable-mullion flag set and has a
        /// mullion assembly with a positive profile. Even then, the layout's TryCreate decides.
        /// </summary>
        private static RemovableMullionLayout? TryRemovableMullion(DoorFrame? frame,DoorLeaf leaf,Opening opening)
        { if(frame is null||frame.Hand!=Hand.Pair||!frame.HasRemovableMullion)return null; DoorFrameAssembly? assy= frame.Assemblies?.FirstOrDefault(a=>a.Type==AssemblyType.RemovableMullion);if(assy is null||assy.Profile<=0)return null;
            return RemovableMullionLayout.TryCreate(assy.Profile,opening.Left,opening.Right,opening.Bottom,opening.Top,frame.IsRemovableMullionHinge,leaf.IsShowroomDoors,leaf.LeftLeafWidth);
        }
        /// <summary>
        /// Gaps swap with the hinge side. For example, an opening from 2 to 38 hinged on the left,
        /// with a hinge gap of 0.125 and a latch gap of 0.25, gives a leaf from 2.125 to 37.75. The
        /// leaf's bottom sits above the threshold plus the bottom gap.
        /// </summary>
        private IReadOnlyList<DoorPlanLeafBound> AddSingleLeaf(List<EntrancePart> parts,DoorLeaf leaf,Opening opening)
        { bool hinge=leaf.HingeIsOnTheLeft();double hingeSide=hinge?leaf.HingeSideGap:leaf.LatchSideGap,latchSide=hinge?leaf.LatchSideGap:leaf.HingeSideGap;
            var o=new Opening(opening.Left+hingeSide,opening.Bottom+leaf.ThresholdHeight+leaf.BottomGap,opening.Right-latchSide,opening.Top-leaf.TopGap);
            AddLeafFrameAndGlazing(parts,leaf,o,1,hinge?EntrancePartKind.LeafHingeStile:EntrancePartKind.LeafLockStile,LeafAssembly(leaf,hinge?AssemblyType.HingeStile:AssemblyType.LockStile),hinge?EntrancePartKind.LeafLockStile:EntrancePartKind.LeafHingeStile,LeafAssembly(leaf,hinge?AssemblyType.LockStile:AssemblyType.HingeStile));parts.Add(SwingIndicator(o,hinge,1));
            return new[]{new DoorPlanLeafBound(o.Left,o.Right)};
        }
        private IReadOnlyList<DoorPlanLeafBound> AddPairLeaves(List<EntrancePart> parts,DoorLeaf leaf,Opening opening,DoorFrame? frame)
        { double hingeSide=leaf.HingeSideGap,latchSide=leaf.LatchSideGap,bottom=opening.Bottom+leaf.ThresholdHeight+leaf.BottomGap,top=opening.Top-leaf.TopGap;
            DoorLeafAssembly hinge=LeafAssembly(leaf,AssemblyType.HingeStile),lock0=LeafAssembly(leaf,AssemblyType.LockStile),meet=LeafAssembly(leaf,AssemblyType.MeetingStile);
            var (activeLeftLeaf,activeRightLeaf)=ResolveActiveLeaves(leaf.ActiveLeaf);var mullion=TryRemovableMullion(frame,leaf,opening);
            double leftLeafLeft,leftLeafRight,rightLeafLeft,rightLeafRight;bool leftHinge,rightHinge;
            // The mullion spans the full opening height from the opening bottom, not from the leaf
            // bottom. The layout then supplies both leaf extents and hinge sides.
            if(mullion is RemovableMullionLayout rm){parts.Add(new EntrancePart(EntrancePartKind.FrameRemovableMullion,rm.Left,opening.Bottom,rm.Profile,opening.Height,0,frame!.Assemblies.FirstOrDefault(a=>a.Type==AssemblyType.RemovableMullion)?.Name));
                rm.GetLeafHorizontalExtents(opening.Left,opening.Right,hingeSide,latchSide,out leftLeafLeft,out leftLeafRight,out rightLeafLeft,out rightLeafRight);leftHinge=rm.HingeOnLeft(0);rightHinge=rm.HingeOnLeft(1);}
            else{double center=opening.Left+(leaf.IsShowroomDoors?leaf.LeftLeafWidth:opening.Width/2.0);leftLeafLeft=opening.Left+hingeSide;leftLeafRight=center-latchSide/2;rightLeafLeft=center+latchSide/2;rightLeafRight=opening.Right-hingeSide;leftHinge=true;rightHinge=false;}
            var leftRect=new Opening(leftLeafLeft,bottom,leftLeafRight,top);AddPairLeaf(parts,leaf,leftRect,1,leftHinge,activeLeftLeaf,hinge,lock0,meet);
            var rightRect=new Opening(rightLeafLeft,bottom,rightLeafRight,top);AddPairLeaf(parts,leaf,rightRect,2,rightHinge,activeRightLeaf,hinge,lock0,meet);
            return new[]{new DoorPlanLeafBound(leftRect.Left,leftRect.Right),new DoorPlanLeafBound(rightRect.Left,rightRect.Right)};
        }
        /// <summary>
        /// The non-hinge edge gets a lock stile on an active leaf and a meeting stile on an
        /// inactive one. The left leaf is index 1 and the right leaf is index 2.
        /// </summary>
        private void AddPairLeaf(List<EntrancePart> parts,DoorLeaf leaf,Opening leafRect,int leafIndex,bool hingeIsOnTheLeft,bool isActive,DoorLeafAssembly hingeStile,DoorLeafAssembly lockStile,DoorLeafAssembly meetingStile)
        { var lockKind=isActive?EntrancePartKind.LeafLockStile:EntrancePartKind.LeafMeetingStile;var rightStile=isActive?lockStile:meetingStile;
            AddLeafFrameAndGlazing(parts,leaf,leafRect,leafIndex,hingeIsOnTheLeft?EntrancePartKind.LeafHingeStile:lockKind,hingeIsOnTheLeft?hingeStile:rightStile,hingeIsOnTheLeft?lockKind:EntrancePartKind.LeafHingeStile,hingeIsOnTheLeft?rightStile:hingeStile);
            parts.Add(SwingIndicator(leafRect,hingeIsOnTheLeft,leafIndex));
        }
        /// <summary>
        /// Any value not listed, Right included, makes only the right leaf active.
        /// </summary>
        internal static (bool Left,bool Right) ResolveActiveLeaves(ActiveLeaf activeLeaf)=>activeLeaf switch{ActiveLeaf.Left=>(true,false),ActiveLeaf.Both=>(true,true),ActiveLeaf.None=>(false,false),_=>(false,true)};
        /// <summary>
        /// Draws the outline, then the stiles at both edges, then the rails between the stiles,
        /// then the mid rails. Mid rails are gathered before glazing because the glass bands are
        /// cut between them.
        /// </summary>
        private void AddLeafFrameAndGlazing(List<EntrancePart> parts,DoorLeaf leaf,Opening leafRect,int leafIndex,EntrancePartKind leftStileKind,DoorLeafAssembly leftStile,EntrancePartKind rightStileKind,DoorLeafAssembly rightStile)
        { parts.Add(new EntrancePart(EntrancePartKind.LeafOutline,leafRect.Left,leafRect.Bottom,leafRect.Width,leafRect.Height,leafIndex));
            // With stiles off, both profiles are zero, so rails and glass span the whole leaf
            // width.
            double stileA=leaf.UsesStiles?leftStile.Profile:0,stileB=leaf.UsesStiles?rightStile.Profile:0;
            if(stileA>0)parts.Add(new EntrancePart(leftStileKind,leafRect.Left,leafRect.Bottom,stileA,leafRect.Height,leafIndex,leftStile.Name));
            if(stileB>0)parts.Add(new EntrancePart(rightStileKind,leafRect.Right-stileB,leafRect.Bottom,stileB,leafRect.Height,leafIndex,rightStile.Name));
            double innerLeft=leafRect.Left+stileA,innerRight=leafRect.Right-stileB,innerWidth=innerRight-innerLeft;double topRailProfile=0,bottomRailProfile=0;
            if(leaf.UsesRails)
            { var topRail=LeafAssembly(leaf,AssemblyType.TopRail);var bottomRail=LeafAssembly(leaf,AssemblyType.BottomRail);topRailProfile=topRail.Profile;bottomRailProfile=bottomRail.Profile;
                if(topRailProfile>0)parts.Add(new EntrancePart(EntrancePartKind.LeafTopRail,innerLeft,leafRect.Top-topRailProfile,innerWidth,topRailProfile,leafIndex,topRail.Name));
                if(bottomRailProfile>0)parts.Add(new EntrancePart(EntrancePartKind.LeafBottomRail,innerLeft,leafRect.Bottom,innerWidth,bottomRailProfile,leafIndex,bottomRail.Name));}
            var midRails=new List<Opening>();if(leaf.UsesRails)foreach(var mr in MidRailLayout.Resolve(leaf).Drawn)
            { var assy=_sharedGenerator.GetMidRailAssembly(leaf,mr.Source);double bottomY=leafRect.Bottom+mr.Height-assy.Profile/2.0;var body=new Opening(innerLeft,bottomY,innerRight,bottomY+assy.Profile);midRails.Add(body);
                parts.Add(new EntrancePart(EntrancePartKind.LeafMidRail,body.Left,body.Bottom,body.Width,body.Height,leafIndex,assy.Name));}
            if(!leaf.UsesGlass)return;
            foreach(var band in GetGlazingBands(leafRect,innerLeft,innerRight,topRailProfile,bottomRailProfile,midRails))AddGlazing(parts,leaf,band,leafIndex);
        }
        /// <summary>
        /// Sweeps upward from the top of the bottom rail, adding a band below each mid rail in
        /// order of bottom. The cursor moves only when a rail's top is higher, so overlapping rails
        /// leave no band between them. With rails from 4 to 80 and a mid rail from 34 to 38, the
        /// bands are 4 to 34 and 38 to 80.
        /// </summary>
        private static IEnumerable<Opening>GetGlazingBands(Opening leafRect,double innerLeft,double innerRight,double topRailProfile,double bottomRailProfile,List<Opening>midRails)
        { var bands=new List<Opening>();var cursor=leafRect.Bottom+bottomRailProfile;var top=leafRect.Top-topRailProfile;
            foreach(var m in midRails.OrderBy(m=>m.Bottom))
            { if(m.Bottom>cursor)bands.Add(new Opening(innerLeft,cursor,innerRight,m.Bottom));if(m.Top>cursor)cursor=m.Top;}
            if(top>cursor)bands.Add(new Opening(innerLeft,cursor,innerRight,top));return bands.Where(b=>b.Width>0&&b.Height>0);
        }
        /// <summary>
        /// Uses the first glass stop. Without one, the inset is minus the default bite, so the lite
        /// extends past the band by the bite on every side. With a stop, a zero or absent bite
        /// falls back to the default. A profile of 0.75 with a bite of 0.5 gives an inset of 0.25.
        /// </summary>
        private static void AddGlazing(List<EntrancePart> parts,DoorLeaf leaf,Opening band,int leafIndex)
        { var glazingAssy=leaf.Assemblies.FirstOrDefault(a=>a.Type==AssemblyType.GlassStop);double bite,inset;
            if(glazingAssy is null){bite=leaf.DefaultGlassBite;inset=-bite;}else
            { bite=glazingAssy.GlassBite.HasValue&&glazingAssy.GlassBite.Value!=0d?glazingAssy.GlassBite.Value:leaf.DefaultGlassBite;inset=glazingAssy.Profile-bite;double stopHeight=glazingAssy.Profile;
                // Stops are drawn only when the band exceeds twice the stop profile both ways. The
                // side stops run full height, and the top and bottom stops fit between them.
                if(stopHeight>0&&band.Width>stopHeight*2&&band.Height>stopHeight*2){parts.Add(new EntrancePart(EntrancePartKind.LeafGlassStop,band.Left,band.Bottom,stopHeight,band.Height,leafIndex));parts.Add(new EntrancePart(EntrancePartKind.LeafGlassStop,band.Right-stopHeight,band.Bottom,stopHeight,band.Height,leafIndex));parts.Add(new EntrancePart(EntrancePartKind.LeafGlassStop,band.Left+stopHeight,band.Top-stopHeight,band.Width-stopHeight*2,stopHeight,leafIndex));parts.Add(new EntrancePart(EntrancePartKind.LeafGlassStop,band.Left+stopHeight,band.Bottom,band.Width-stopHeight*2,stopHeight,leafIndex));}}
            var lite=new Opening(band.Left+inset,band.Bottom+inset,band.Right-inset,band.Top-inset);
            if(lite.Width>0&&lite.Height>0)parts.Add(new EntrancePart(EntrancePartKind.LeafLite,lite.Left,lite.Bottom,lite.Width,lite.Height,leafIndex));
        }
        /// <summary>
        /// Builds a V shape running from the pull side's bottom corner to the hinge side's midpoint
        /// and up to the pull side's top corner. The part's box equals the leaf rectangle.
        /// </summary>
        private static EntrancePart SwingIndicator(Opening leafRect,bool hingeIsOnTheLeft,int leafIndex)
        { double mid=leafRect.Bottom+leafRect.Height/2.0,hingeX=hingeIsOnTheLeft?leafRect.Left:leafRect.Right,pullX=hingeIsOnTheLeft?leafRect.Right:leafRect.Left;
            var points=new[]{new EntrancePoint(pullX,leafRect.Bottom),new EntrancePoint(hingeX,mid),new EntrancePoint(pullX,leafRect.Top)};
            return new EntrancePart(EntrancePartKind.SwingIndicator,leafRect.Left,leafRect.Bottom,leafRect.Width,leafRect.Height,leafIndex,null,points);
        }
        private double FrameProfile(DoorFrame frame,AssemblyType type)=>_sharedGenerator.GetDefaultDoorFrameAssemblyByType(frame,type).Profile;
        private DoorLeafAssembly LeafAssembly(DoorLeaf leaf,AssemblyType type)=>_sharedGenerator.GetDefaultDoorLeafAssemblyByType(leaf,type);
        /// <summary>
        /// An immutable rectangle given by its edges. Width and Height go negative when the edges
        /// cross, which is why callers check them before adding parts.
        /// </summary>
        private readonly struct Opening{public Opening(double left,double bottom,double right,double top){Left=left;Bottom=bottom;Right=right;Top=top;}public double Left{get;}public double Bottom{get;}public double Right{get;}public double Top{get;}public double Width=>Right-Left;public double Height=>Top-Bottom;}}}
