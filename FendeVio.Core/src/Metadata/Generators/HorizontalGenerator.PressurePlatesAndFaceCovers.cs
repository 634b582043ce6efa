using FramingSystemComponent = FendeVio.Models.Assemblies.FramingSystemAssembly;
using DoorFrameComponent = FendeVio.Models.Assemblies.DoorFrameAssembly;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Core.Metadata.Generators
{
  public partial class HorizontalGenerator
  {
    internal double GetRevealProfile(AssemblyBaseWithProfile horizontalAssembly)
    {
      if (_framingSystem == null)
      {
        throw new InvalidOperationException($"Framing System shoudn't be null at ({this})");
      }

      //The header or sill wil have the profile of their own profiled assembly unless they are a continuous head type or
      //there is a reveal property
      double profile = horizontalAssembly.Profile;

      // The ternary binds after the ORs. Head, TransomHeader and Head_DK defer to HasContinuousHead,
      // Sill defers to HasContinuousSill, and every other type keeps its own Profile unchanged.
      if (horizontalAssembly.Type == AssemblyType.Head || horizontalAssembly.Type == AssemblyType.TransomHeader ||
          horizontalAssembly.Type == AssemblyType.Head_DK
              ? _framingSystem.HasContinuousHead
              : horizontalAssembly.Type == AssemblyType.Sill ? _framingSystem.HasContinuousSill
                  : false)
      {
        // Head, TransomHeader and Head_DK use the ContinuousHead receptor. The sill, the only other
        // type that reaches here, looks up the ContinuousSill receptor.
        AssemblyType receptorType = horizontalAssembly.Type == AssemblyType.Head || horizontalAssembly.Type == AssemblyType.TransomHeader ||
          horizontalAssembly.Type == AssemblyType.Head_DK
            ? AssemblyType.ContinuousHead
            : AssemblyType.ContinuousSill;

        if (_framingSystem == null)
        {
          throw new MetadataException("Expected _framingSystem to be set.");
        }
        FramingSystemComponent mullionReceptor = new SharedGenerator().GetReceptorAssemblyOrDefault(_framingSystem, _elevation,
            receptorType, _metadata);

        if (horizontalAssembly.Reveal == null)
        {
          // With no reveal, the horizontal keeps its own profile only when it is deeper than the
          // receptor. Otherwise it contributes a reveal of 0.
          profile = horizontalAssembly.Profile > mullionReceptor.Profile ? horizontalAssembly.Profile : 0;
        }
        else
        {
          profile = (double)horizontalAssembly.Reveal;
          // This is the depth left below the reveal. For example, Profile 6 and Reveal 2 give 4,
          // which is then compared against the receptor profile.
          double? receptorHeight = horizontalAssembly.Profile - horizontalAssembly.Reveal;
          //throw an error if it puts the assembly below its receptor
          if (receptorHeight > mullionReceptor.Profile && receptorHeight != null &&
              !_metadata.ElevationAlreadyContainsThisError(_elevation.Id, "E015"))
          {
            // Each error code is added at most once per elevation, however many horizontals trip
            // it.
            _metadata.AddElevationError(_elevation.Id, "E015", ErrorSeverity.Error,
                horizontalAssembly.Name,
                horizontalAssembly.Profile,
                horizontalAssembly.Reveal,
                mullionReceptor.Profile);
          }

          //throw an error if the right reveal extends past the face of the wall framing
          if (horizontalAssembly.Profile < horizontalAssembly.Reveal &&
              !_metadata.ElevationAlreadyContainsThisError(_elevation.Id, "E014"))
          {
            // A reveal larger than the profile gives a negative receptorHeight. It is a warning,
            // not an error, so the reveal is still returned.
            _metadata.AddElevationError(_elevation.Id, "E014", ErrorSeverity.Warning,
                horizontalAssembly.Name,
                horizontalAssembly.Profile,
                horizontalAssembly.Reveal);
          }
        }
      }
      return profile;
    }
    void SetMetaHorizontalYMinMaxValues(MetaHorizontal metaHorizontal)
    {
      double? minYValueOfFragments = null;
      double? maxYValueOfFragments = null;

      //modify the MetaHorizontal.Y and MetaHorizontal.MaxY properties which are the 
      //lowest and highest point of all of the back top(for heads) or back bottom(for sills) fragments
      if (metaHorizontal.BackMemberFragments.Count == 0)
      {
        // With no back fragments, Y and MaxY keep whatever values they already had.
        return;
      }

      foreach (MetaHorizontalFragment fragment in metaHorizontal.BackMemberFragments)
      {
        // Fragments with an empty side are skipped. If every fragment is skipped, both values stay
        // null and the assignments below throw.
        if (fragment.LeftPoints.Count() < 1 || fragment.RightPoints.Count() < 1)
        {
          continue;
        }

        var minYOnFragment = Math.Min(fragment.LeftPoints.Min(p => p.Y), fragment.RightPoints.Min(p => p.Y));
        if (minYOnFragment < minYValueOfFragments || minYValueOfFragments == null)
        {
          minYValueOfFragments = minYOnFragment;
        }

        // The minimum scans every point, but the maximum reads only Last(). This relies on each
        // point list being ordered bottom to top.
        var maxYOnFragment = Math.Max(fragment.LeftPoints.Last().Y, fragment.RightPoints.Last().Y);
        if (maxYOnFragment > maxYValueOfFragments || maxYValueOfFragments == null)
        {
          maxYValueOfFragments = maxYOnFragment;
        }
      }
      metaHorizontal.Y =
          minYValueOfFragments ?? throw new ArgumentNullException("CreateHeadFragments couldn't " +
                                                                  "set the metaHorizontals.Y property because the minYValueOfFragments was null");
      metaHorizontal.MaxY =
          maxYValueOfFragments ?? throw new ArgumentNullException("CreateHeadFragments couldn't " +
                                                                  "set the metaHorizontals.TopY property because the maxYValueOfFragments was null");
    }
    /// <summary>
    /// Every TransomHead horizontal in the command takes the Assembly and ParentCommandId of
    /// the first Head horizontal, when there is one.
    /// </summary>
    void IfContainsTransomHeadSetAssemblyForEach(List<MetaHorizontal> headHorizontalsInCommand)
    {
      //The Transom Header type is unique, and must share the same parameters as the mullions(the other left most or right most vertical).
      //So we need to go in here and set the assembly and parent command id to the same as the regular type.
      if (headHorizontalsInCommand.Any(h => h.Assembly.Type == AssemblyType.TransomHead))
      {
        MetaHorizontal headTypeHeadHorizontal =
                headHorizontalsInCommand.FirstOrDefault(h => h.Assembly.Type == AssemblyType.Head);

        if (headTypeHeadHorizontal != null)
        foreach (MetaHorizontal head in headHorizontalsInCommand.Where(head => head.Assembly.Type == AssemblyType.TransomHead))
        {
          head.Assembly = headTypeHeadHorizontal.Assembly;
          head.ParentCommandId = headTypeHeadHorizontal.ParentCommandId;
        }
      }
    }
    /// <summary>
    /// Builds a closed outline from the four corners, walking bottom edge, top edge, then back to
    /// the start. When an edge's ends cross (right X not greater than left X), the sides meet at a
    /// single apex, and the intersection replaces that edge.
    /// </summary>
    private List<Point3D> CreateListOfFragmentPoints(Point3D bottomLeft, Point3D bottomRight, Point3D topLeft, Point3D topRight,
        out TrianglePointDirection tpd)
    {
      List<Point3D> points = new List<Point3D>();
      Point3D bottomPoint = (Point3D)bottomLeft.Clone();
      tpd = TrianglePointDirection.NotATriangle;

      if (bottomRight.X > bottomLeft.X)
      {
        //No Bottom Point
        points.Add(bottomLeft);
        points.Add(bottomRight);

      }
      else//Bottom Point
      {
        // If both edges cross, tpd is overwritten to Top below, so Top wins.
        tpd = TrianglePointDirection.Bottom;
        //create the horizontal line
        LinearPath lp1 = new LinearPath(bottomLeft, topLeft);
        LinearPath lp2 = new LinearPath(bottomRight, topRight);

        Point3D[] intPoints = lp1.IntersectWith(lp2);
        // If the side lines do not intersect, no apex is added, and the outline has one point
        // fewer.
        if (intPoints.Length != 0)
        {
          points.Add(intPoints[0]);
          bottomPoint = intPoints[0];
        }
      }
      if (topRight.X > topLeft.X)
      {//No Top Point
        points.Add(topRight);
        points.Add(topLeft);

      }
      else//Top Point
      {
        tpd = TrianglePointDirection.Top;
        //create the horizontal line
        LinearPath lp1 = new LinearPath(bottomLeft, topLeft);
        LinearPath lp2 = new LinearPath(bottomRight, topRight);

        Point3D[] intPoints = lp1.IntersectWith(lp2);
        if (intPoints.Length != 0)
        {
          points.Add(intPoints[0]);
        }
      }
      // Closes the outline. In the Bottom case this repeats the apex instead of bottomLeft.
      points.Add(bottomPoint);

      return points;
    }
    private Region ShapeFragmentIfIntersectsVerticals(Region fragmentRegion, MetaHorizontal metaHorizontal)
    {
      //Don't subtract anything from the beginning or end panels if this horizontal has merges(MUTTS) or an overlap
      if (!metaHorizontal.HasMerge)
      {
        // Trimming only happens when the fragment reaches past the start panel. The vertical on
        // that side is numbered one less than the start panel.
        if (fragmentRegion.GetMinX() < metaHorizontal.StartPanel.X)
        {
          MetaVertical leftVertical = _metadata.Verticals.FirstOrDefault(v => v.VerticalNumber == metaHorizontal.StartPanel.Number - 1);
          if (leftVertical != null && Region.Intersection(fragmentRegion, leftVertical.Region).Length > 0)
          {
            Region[] subtraction = Region.Difference(fragmentRegion, leftVertical.Region);
            if (subtraction.Any())
            {
              // Only the first piece of the difference is kept. If the subtraction splits the
              // region, the other pieces are dropped.
              fragmentRegion = subtraction[0];
            }
          }
        }

        if (fragmentRegion.GetMaxX() > metaHorizontal.EndPanel.X + metaHorizontal.EndPanel.Width)
        {
          // The vertical on the right edge of the end panel shares that panel's number.
          MetaVertical rightVertical = _metadata.Verticals.FirstOrDefault(v => v.VerticalNumber == metaHorizontal.EndPanel.Number);
          if (rightVertical != null && Region.Intersection(fragmentRegion, rightVertical.Region).Length > 0)
          {
            Region[] subtraction = Region.Difference(fragmentRegion, rightVertical.Region);
            if (subtraction.Any())
              fragmentRegion = subtraction[0];
          }
        }
      }

      return fragmentRegion;
    }
    internal void CreateFaceCoverRows()
    {
      if (_framingSystem?.HasFaceCovers != true)
        return;

      List<MetaHorizontalRow> rows = _metadata.HorizontalRows;
      CreateFaceCoverRun(rows);
    }
    private void CreateFaceCoverRun(List<MetaHorizontalRow> rows)
    {
      foreach (var row in rows)
      {
        FaceCoverRun run = null;
        // Horizontals are walked left to right so that adjacent fragments can be chained.
        List<MetaHorizontal> horizontals = row.Horizontals.OrderBy(h => h.X).ToList();
        HashSet<string> seenIds = new HashSet<string>();
        List<MetaHorizontalFragment> fragmentsInRun = new List<MetaHorizontalFragment>();
        for (int i = 0; i < horizontals.Count; i++)
        {
          MetaHorizontal currentHorizontal = horizontals[i];

          if (run == null)
            run = new FaceCoverRun(currentHorizontal.Assembly);

          bool isSsg = (currentHorizontal.GetRightVertical(_metadata).Assembly as VerticalAssembly)?.IsSsg ?? false;
          MetaHorizontal nextHorizontal = i + 1 < horizontals.Count ? horizontals[i + 1] : null;

          // Horizontals sharing a HorizontalGroupId contribute their fragments only once. A repeat
          // still counts as "current" for index purposes, but it adds nothing.
          if (!seenIds.Contains(currentHorizontal.HorizontalGroupId))
          {
            seenIds.Add(currentHorizontal.HorizontalGroupId);

            foreach (MetaHorizontalFragment f in currentHorizontal.BackMemberFragments)
            {
              if (fragmentsInRun.Count == 0)
                fragmentsInRun.Add(f);
              else
              {
                bool sameDirection = MathEx.AreApproximatelySame(fragmentsInRun.Last().Direction.Angle, f.Direction.Angle);
                // Fragments join only if they have the same angle and the left edge of the new
                // fragment starts at the Y where the previous one ends.
                bool connected = MathEx.AreApproximatelySame(
                    fragmentsInRun.Last().RightPoints.First().Y, f.LeftPoints.First().Y);

                if (sameDirection && connected)
                  fragmentsInRun.Add(f);
                else
                {
                  if (fragmentsInRun.Count > 0)
                  {
                    MetaHorizontalFragment connectedFragment = CreateFromRun(fragmentsInRun, true);
                    if (connectedFragment != null)
                      run.Fragments.Add(connectedFragment);
                  }
                  fragmentsInRun.Clear();
                  fragmentsInRun.Add(f);
                }
              }
            }

            // A run stays open only across an SSG right vertical into the directly adjacent panel.
            // For example, end panel 3 followed by a start panel of 4 continues the run. Any other
            // case closes and stores the run.
            bool shouldSplitRun = nextHorizontal?.StartPanel.Number == currentHorizontal.EndPanel.Number + 1;
            if (!isSsg || nextHorizontal == null || !shouldSplitRun)
            {
              if (fragmentsInRun.Count > 0)
              {
                MetaHorizontalFragment connectedFragment = CreateFromRun(fragmentsInRun, true);

                if (connectedFragment != null)
                  run.Fragments.Add(connectedFragment);
              }

              row.FaceCoverRuns.Add(run);
              run = null;
              fragmentsInRun.Clear();
            }
          }
        }
      }
    }

    internal void CreatePressurePlateRows()
    {
      if (_metadata.FramingSystem?.HasPressurePlates != true)
        return;

      List<MetaHorizontalRow> rows = _metadata.HorizontalRows;
      CreatePressurePlateFragments(rows);
    }
    internal void CreatePressurePlateFragments(List<MetaHorizontalRow> rows)
    {
      foreach (var row in rows)
      {
        PressurePlateRun run = null;

        // Runs are built per assembly type, so different types never share a plate run. The run
        // and the fragment list are declared outside the group loop, though.
        var horizontalsByType = row.Horizontals.OrderBy(h => h.X).GroupBy(h => h.Assembly.Type).ToList();
        HashSet<string> seenIds = new HashSet<string>();
        List<MetaHorizontalFragment> fragmentsInRun = new List<MetaHorizontalFragment>();

        foreach (var horizontalGroup in horizontalsByType)
        {
          List<MetaHorizontal> horizontalsByAssemblyType = horizontalGroup.ToList();
          for (int i = 0; i < horizontalsByAssemblyType.Count; i++)
          {
            MetaHorizontal currentHorizontal = horizontalsByAssemblyType[i];
            HorizontalAssembly currentHorizontalAssembly = (HorizontalAssembly)currentHorizontal.Assembly;

            if (run == null)
              run = new PressurePlateRun(currentHorizontalAssembly);

            bool isSsg = (currentHorizontal.GetRightVertical(_metadata).Assembly as VerticalAssembly)?.IsSsg ?? false;
            MetaHorizontal nextHorizontal = i + 1 < horizontalsByAssemblyType.Count ? horizontalsByAssemblyType[i + 1] : null;

            if (!seenIds.Contains(currentHorizontal.HorizontalGroupId))
            {
              seenIds.Add(currentHorizontal.HorizontalGroupId);

              foreach (MetaHorizontalFragment f in currentHorizontal.BackMemberFragments)
              {
                if (fragmentsInRun.Count == 0)
                  fragmentsInRun.Add(f);
                else
                {
                  bool sameDirection = MathEx.AreApproximatelySame(fragmentsInRun.Last().Direction.Angle, f.Direction.Angle);
                  bool connected = MathEx.AreApproximatelySame(
                      fragmentsInRun.Last().RightPoints.First().Y, f.LeftPoints.First().Y);

                  if (sameDirection && connected)
                    fragmentsInRun.Add(f);
                  else
                  {
                    if (fragmentsInRun.Count > 0)
                    {
                      MetaHorizontalFragment connectedFragment = CreateFromRun(fragmentsInRun);
                      if (connectedFragment != null)
                        run.Fragments.Add(connectedFragment);
                    }
                    fragmentsInRun.Clear();
                    fragmentsInRun.Add(f);
                  }
                }
              }
              bool shouldSplitRun = nextHorizontal?.StartPanel.Number == currentHorizontal.EndPanel.Number + 1;

              // When the assembly asks to splice at every SSG, an SSG vertical ends the run even
              // where the face cover logic would continue it.
              bool shouldSplitAtSsg = currentHorizontalAssembly.SplicePressurePlateAtEverySsg;

              if (!isSsg || nextHorizontal == null || !shouldSplitRun || (isSsg && shouldSplitAtSsg))
              {
                if (fragmentsInRun.Count > 0)
                {
                  MetaHorizontalFragment connectedFragment = CreateFromRun(fragmentsInRun);

                  if (connectedFragment != null)
                    run.Fragments.Add(connectedFragment);
                }

                row.PressurePlateRuns.Add(run);
                run = null;
                fragmentsInRun.Clear();
              }
            }
          }
        }
      }
    }
    private MetaHorizontalFragment CreateFromRun(List<MetaHorizontalFragment> fragmentsInRun, bool isFaceCoverFragment = false)
    {
      var firstFragmentInRun = fragmentsInRun.First();
      var lastFragmentInRun = fragmentsInRun.Last();

      List<Point3D> lPoints = firstFragmentInRun.LeftPoints.ToList();
      List<Point3D> rPoints = lastFragmentInRun.RightPoints.ToList();

      // Joins the outer edges of a chain: the left edge of the first fragment and the right edge
      // of the last. Mismatched point counts cannot form a fragment, so null is returned and
      // callers drop it.
      if (lPoints.Count != rPoints.Count)
        return null;
      return CreateFragment(lPoints, rPoints, firstFragmentInRun.ParentHorizontal, lastFragmentInRun.ParentHorizontal,
                             firstFragmentInRun.Direction.Angle, isFaceCoverFragment);
    }

    internal MetaHorizontalFragment CreateFragment(List<Point3D> lPoints, List<Point3D> rPoints, MetaHorizontal leftHorizontal,
                                                            MetaHorizontal rightHorizontal, double fragmentDirectionAngle, bool isFaceCoverFragment = false)
    {
      // The points are cloned so that shifting them does not move the source fragments' points.
      List<Point3D> leftFragmentPointsInYPlane = lPoints.Select(p => (Point3D)p.Clone()).ToList();
      List<Point3D> rightFragmentPointsInYPlane = rPoints.Select(p => (Point3D)p.Clone()).ToList();
      //Set leftSideOffset to move the fragment's left points over right and left
      double leftSideOffsetForReceptor;
      double rightSideOffset;

      //-----Set Left Left(This is for the COMPLETE horizontal. Essentially corners one and four from the three point sketch move: p1-----

      double lAngle = new Vector3D(leftFragmentPointsInYPlane.First(), leftFragmentPointsInYPlane.Last()).Angle;
      //Calculate the offset required by the angle between corners one and four of the complete reveal rectangle(p1)
      //https://www.mathsisfun.com/geometry/pythagoras.html	tried using law of cosines on their example and got the same answer
      double lOffset = (Math.PI / 2) - Math.Abs(lAngle);
      var left = (leftHorizontal.GetLeftVertical(_metadata)?.Assembly) as VerticalAssembly;
      // When the left vertical is missing, or is neither a vertical nor a door frame, its profile
      // counts as 0.
      double leftVerticalProfile = left?.Profile ??
                                  (leftHorizontal.GetLeftVertical(_metadata)?.Assembly as DoorFrameComponent)?.Profile ?? 0.0;
      bool leftVertSsg = left?.IsSsg ?? false;

      HorizontalAssembly leftHorizontalAssembly = leftHorizontal.Assembly as HorizontalAssembly;
      AssemblyType? leftHorizontalType = leftHorizontalAssembly?.Type;
      SpliceConfigurationModel leftConfig = leftHorizontalAssembly?.SpliceConfigurationModel;
      double framingSystemFaceCoverGapEnds = leftHorizontalAssembly?.FaceCoverGapAtEnds ?? 0.0;
      double framingSystemPressurePlateGapEnds = leftHorizontalAssembly?.PressurePlateGapAtEnds ?? 0.0;

      //If this is a door frame component, get the same info from the door frame configuration model
      if (leftHorizontalAssembly == null)
      {
        var leftDoorHeader = leftHorizontal.Assembly as DoorFrameComponent;
        leftConfig = leftDoorHeader?.SpliceConfigurationModel;
        leftHorizontalType = leftDoorHeader?.Type;
      }

      // The splice gap is split between the two meeting ends. For example, a FaceCoverGap of 0.25
      // gives 0.125 per end.
      double faceCoverOrPPGap = isFaceCoverFragment ? (leftConfig?.FaceCoverGap ?? 0.0) / 2 : (leftConfig?.PressurePlateGap ?? 0.0) / 2;
      double coverPlateOrPPGapAtEnds = isFaceCoverFragment ? framingSystemFaceCoverGapEnds : framingSystemPressurePlateGapEnds;

      // The angled-end formula is used only for Head and TransomHeader types with a leaning edge.
      // All other cases divide by the cosine of the run direction. With a direction angle of 0,
      // the cosine is 1, so the offset equals the gap.
      if (lOffset.AreApproximatelySame(0) || (leftHorizontalType != AssemblyType.Head && leftHorizontalType != AssemblyType.TransomHeader))
      {
        if (leftVertSsg)
        {
          //When the vertical is an SSG we have to shift the cover plate or PP directly to the profile of the ssg, not half of its profile
          //As coverPlateOrPPGapAtEnds is already half the profile of the receptor use it and then shift the gap from the profile
          leftSideOffsetForReceptor = -(((leftVerticalProfile / 2) / Math.Cos(fragmentDirectionAngle)) - faceCoverOrPPGap);
        }
        else
        {
          // A positive offset moves the left points along the run direction, toward the inside.
          leftSideOffsetForReceptor = coverPlateOrPPGapAtEnds / Math.Cos(fragmentDirectionAngle);
        }
      }
      else
      {
        //Head's angle is a bit different so use law of cosine to move by angle - between receptor and looking at xy
        leftSideOffsetForReceptor = faceCoverOrPPGap / Math.Cos(lOffset);
      }

      //move the points
      foreach (Point3D item in leftFragmentPointsInYPlane)
      {
        //rotate each item over and use pythagorean theroem to move it by the hypotenuse of legOfHypotenuse(x) and Y in [XY]
        GeneratorHelpers.TransformPointOnAngleAxis(fragmentDirectionAngle, leftSideOffsetForReceptor, item);
      }

      //-----Right Right(This is for the COMPLETE horizontal. Already did corners one and four from the three point sketch move - p1)-----
      double rAngle = new Vector3D(rightFragmentPointsInYPlane.First(), rightFragmentPointsInYPlane.Last()).Angle;
      //Calculate the offset required by the angle between corners two and three of the complete reveal rectangle
      double rOffset = (Math.PI / 2) - Math.Abs(rAngle);

      // Unlike the left side, this has no null-conditional, so GetRightVertical must return a
      // vertical here.
      var right = (rightHorizontal.GetRightVertical(_metadata).Assembly) as VerticalAssembly;
      double rightVerticalProfile = right?.Profile ??
                                   (rightHorizontal.GetRightVertical(_metadata).Assembly as DoorFrameComponent)?.Profile ?? 0.0;
      bool rightVertSsg = right?.IsSsg ?? false;

      // The right side branches on the left horizontal's type as well, so one type governs both
      // ends of a joined run.
      if (rOffset.AreApproximatelySame(0) || (leftHorizontalType != AssemblyType.Head && leftHorizontalType != AssemblyType.TransomHeader))
      {
        if (rightVertSsg)
        {
          //When the vertical is an SSG we have to shift the cover plate or PP directly to the profile of the ssg, not half of its profile
          //As coverPlateOrPPGapAtEnds is already half the profile of the receptor use it and then shift the gap from the profile
          rightSideOffset = ((rightVerticalProfile / 2) / Math.Cos(fragmentDirectionAngle)) - faceCoverOrPPGap;
        }
        else
        {
          // The sign is negative so the right points move back, against the run direction, toward
          // the inside.
          rightSideOffset = -(coverPlateOrPPGapAtEnds / Math.Cos(fragmentDirectionAngle));
        }
      }
      else
      {
        rightSideOffset = -(faceCoverOrPPGap / Math.Cos(rOffset));
      }

      //move the points
      foreach (Point3D item in rightFragmentPointsInYPlane)
      {
        //rotate each item over and use pythagorean theroem to move it by the hypotenuse of legOfHypotenuse(x) and Y in [XY]
        GeneratorHelpers.TransformPointOnAngleAxis(fragmentDirectionAngle, rightSideOffset, item);
      }

      return new MetaHorizontalFragment(leftFragmentPointsInYPlane, rightFragmentPointsInYPlane);
    }
  }
}
