/*
 * Decides whether an assembly type falls under a joint-selection token, and lists the selections
 * offered for choosing. Each entry in Options pairs a display name with the token string that
 * MatchesJointSelection switches on. For the horizontal, vertical and jamb options, the
 * AssemblyTypes lists hold the same types the switch accepts for that token. Editing one side
 * without the other lets the list and the matching drift apart. Options is built once by its
 * static initializer, and neither member depends on the other being called first.
 */
using System.Collections.Generic;
using FendeVio.Models.Assemblies;

namespace FendeVio.Core.Assemblies
{
    /// <summary>Maps joint-selection tokens to assembly-type sets.</summary>
    public static class AssemblyJoints
    {
        /// <summary>True when an assembly of the given type satisfies the joint-selection token
        /// (e.g. "All Horizontal", "All Receptors", "Any").</summary>
        public static bool MatchesJointSelection(AssemblyType assemblyType, string? jointSelection)
        {
            // Tokens are compared exactly and case-sensitively; null or unknown tokens match
            // nothing.
            switch (jointSelection)
            {
                // "Any" returns true without looking at the type, so an AssemblyType value added
                // later is matched here with no change to this method.
                case "Any":
                    return true;

                // Horizontal here means head, sill and intermediate horizontal only; door heads,
                // transom heads and receptors are not included.
                case "All Horizontal":
                    // Keep this set in step with the AssemblyTypes list on the "Any Horizontal"
                    // option, which holds these same three values.
                    return assemblyType == AssemblyType.Head
                        || assemblyType == AssemblyType.Sill
                        || assemblyType == AssemblyType.ExtentionMember;

                // ExtentionMember is also in the "All Horizontal" set, so one intermediate
                // horizontal satisfies both tokens.
                case "All Intermediate Horizontals":
                    return assemblyType == AssemblyType.ExtentionMember;

                // Head does not match ContinuousHead; a continuous head is matched only by the
                // receptor tokens further down.
                case "All Heads":
                    return assemblyType == AssemblyType.Head;

                case "All Sills":
                    return assemblyType == AssemblyType.Sill;

                // Door head, transom head and door jamb tokens have no entry in Options, so only a
                // caller passing the token string directly reaches these cases.
                case "All Door Heads":
                    return assemblyType == AssemblyType.DoorHeader;

                case "All Transom Heads":
                    return assemblyType == AssemblyType.TransomHeader;

                // Vertical covers both jambs and intermediate verticals.
                case "All Vertical":
                    // Membership does not depend on order, so listing Vertical first in the "Any
                    // Vertical" option makes no difference; the two sets must still contain the
                    // same three types.
                    return assemblyType == AssemblyType.LeftJamb
                        || assemblyType == AssemblyType.RightJamb
                        || assemblyType == AssemblyType.Vertical;

                case "All Intermediate Verticals":
                    return assemblyType == AssemblyType.Vertical;

                // "All Jambs" is a subset of "All Vertical". LeftDoorJamb and RightDoorJamb fall
                // outside both, e.g. a LeftDoorJamb gives false for "All Vertical".
                case "All Jambs":
                    return assemblyType == AssemblyType.LeftJamb
                        || assemblyType == AssemblyType.RightJamb;

                case "All Left Jambs":
                    return assemblyType == AssemblyType.LeftJamb;

                case "All Right Jambs":
                    return assemblyType == AssemblyType.RightJamb;

                // Door jambs have their own group that overlaps no other token except "Any".
                case "All Door Jambs":
                    return assemblyType == AssemblyType.LeftDoorJamb || assemblyType == AssemblyType.RightDoorJamb;

                case "All Left Door Jambs":
                    return assemblyType == AssemblyType.LeftDoorJamb;

                case "All Right Door Jambs":
                    return assemblyType == AssemblyType.RightDoorJamb;

                // Receptor tokens match receptor assembly types directly, even though their
                // options describe verticals meeting receptors.
                case "All Receptors":
                    // The receptor options set no AssemblyTypes list, so this switch is the only
                    // place that ties these tokens to ContinuousHead and ContinuousSill.
                    return assemblyType == AssemblyType.ContinuousHead || assemblyType == AssemblyType.ContinuousSill;

                case "Head Receptors":
                    return assemblyType == AssemblyType.ContinuousHead;

                case "Sill Receptors":
                    return assemblyType == AssemblyType.ContinuousSill;

                // Edge tokens carry positional context an assembly type alone does not.
                case "Left Edge":
                // These tokens always return false here because matching them needs the opening
                // position, which this method does not receive.
                case "All Opening Edges":
                case "Top Edge":
                case "Bottom Edge":
                case "Right Edge":
                    return false;

                // A display name such as "Any Head" is not a token and lands here with false.
                // Callers must pass the second value given to each AssemblyJointOption, e.g. "All
                // Heads".
                default:
                    return false;
            }
        }

        /// <summary>The joint selections offered for choosing, in display order.</summary>
        public static IReadOnlyList<AssemblyJointOption> Options { get; } = new List<AssemblyJointOption>
        {
            new AssemblyJointOption("Any", "Any")
            {
                // Options carry the matching token as GenericKey; the displayed name differs from
                // the token, e.g. "Any Horizontal" maps to "All Horizontal".
                Description = "Matches any assembly type"
            },
            new AssemblyJointOption("Any Horizontal", "All Horizontal")
            {
                AssemblyTypes = new List<AssemblyType> { AssemblyType.Head, AssemblyType.Sill, AssemblyType.ExtentionMember },
                Description = "Includes: Horizontal, Head, and Sill assemblies"
            },
            new AssemblyJointOption("Any Intermediate Horizontal", "All Intermediate Horizontals")
            {
                AssemblyTypes = new List<AssemblyType> { AssemblyType.ExtentionMember },
                Description = "Includes: Horizontal assemblies only"
            },
            new AssemblyJointOption("Any Head", "All Heads")
            {
                AssemblyTypes = new List<AssemblyType> { AssemblyType.Head },
                Description = "Includes: Head assemblies only"
            },
            new AssemblyJointOption("Any Sill", "All Sills")
            {
                AssemblyTypes = new List<AssemblyType> { AssemblyType.Sill },
                Description = "Includes: Sill assemblies only"
            },
            new AssemblyJointOption("Any Vertical", "All Vertical")
            {
                AssemblyTypes = new List<AssemblyType> { AssemblyType.Vertical, AssemblyType.LeftJamb, AssemblyType.RightJamb },
                Description = "Includes: Intermediate Vertical, Left Jamb, and Right Jamb assemblies"
            },
            new AssemblyJointOption("Any Intermediate Verticals", "All Intermediate Verticals")
            {
                AssemblyTypes = new List<AssemblyType> { AssemblyType.Vertical },
                Description = "Includes: Vertical assemblies only"
            },
            new AssemblyJointOption("Any Jamb", "All Jambs")
            {
                AssemblyTypes = new List<AssemblyType> { AssemblyType.LeftJamb, AssemblyType.RightJamb },
                Description = "Includes: Left Jamb and Right Jamb assemblies"
            },
            new AssemblyJointOption("Any Left Jamb", "All Left Jambs")
            {
                AssemblyTypes = new List<AssemblyType> { AssemblyType.LeftJamb },
                Description = "Includes: Left Jamb assemblies only"
            },
            new AssemblyJointOption("Any Right Jamb", "All Right Jambs")
            {
                AssemblyTypes = new List<AssemblyType> { AssemblyType.RightJamb },
                Description = "Includes: Right Jamb assemblies only"
            },
            new AssemblyJointOption("Any Opening Edge", "All Opening Edges")
            {
                Description = "Matches verticals at any opening edge (top, bottom, left, right)"
            },
            new AssemblyJointOption("Opening Top Edge", "Top Edge")
            {
                Description = "Matches verticals at the top edge of the opening"
            },
            new AssemblyJointOption("Opening Bottom Edge", "Bottom Edge")
            {
                Description = "Matches verticals at the bottom edge of the opening"
            },
            new AssemblyJointOption("Opening Left Edge", "Left Edge")
            {
                Description = "Matches verticals at the left edge of the opening"
            },
            new AssemblyJointOption("Opening Right Edge", "Right Edge")
            {
                Description = "Matches verticals at the right edge of the opening"
            },
            new AssemblyJointOption("Any Receptor", "All Receptors")
            {
                Description = "Matches verticals meeting continuous head or sill receptors"
            },
            new AssemblyJointOption("Any Head Receptor", "Head Receptors")
            {
                Description = "Matches verticals meeting continuous head receptors"
            },
            new AssemblyJointOption("Any Sill Receptor", "Sill Receptors")
            {
                Description = "Matches verticals meeting continuous sill receptors"
            }
        };
    }
}
