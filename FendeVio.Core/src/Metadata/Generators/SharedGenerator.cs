/*
 * Picks the assembly to use at each spot of an elevation, and holds the 2D geometry and outline
 * helpers that the metadata generators call. For framing systems, door frames and door leaves, the
 * lookup order is: an UpdateAssemblyCommand on the elevation, then an existing assembly of the
 * requested type (mostly the one with Order 0), then a new part from AssemblyFactory. The
 * OrDefault lookups also fill a missing profile from a related assembly or the owner's default,
 * and record E024, E025 or E029 entries in the ElevationMetadata passed in.
 * CreateDimensionPointsWithRakes builds the corner points of a rectangle and reshapes them against
 * each rake line through ProcessTopRakeCommand or ProcessBottomRakeCommand, which are built on
 * IsPointInRectangle, FindIntersection and IntersectWithVertical. The class keeps no state between
 * calls; the only shared state is the caller's objects, which several methods change in place.
 */
using FramingSystemComponent = FendeVio.Models.Assemblies.FramingSystemAssembly;
using DoorFrameComponent = FendeVio.Models.Assemblies.DoorFrameAssembly;
using DoorLeafComponent = FendeVio.Models.Assemblies.DoorLeafAssembly;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Comparers;
using FendeVio.Models.Commands;
using devDept.Geometry;

namespace FendeVio.Core.Metadata.Generators
{
    /// <summary>
    /// Has no fields, so each result depends only on the arguments. Lookups hand back the very
    /// objects held in the Assemblies collections, and profile fallbacks write into those objects.
    /// </summary>
    public class SharedGenerator
    {
        /// <summary>
        /// Resolves a Vertical, LeftJamb or RightJamb for one meta column. Candidates are tried in
        /// order: a command alternate from GetAlternate, then the first assembly of that type with
        /// Order 0, then a factory part. Because the warning calls below form an if/else-if, at
        /// most one of E025 or E024 is raised per call.
        /// </summary>
        public FramingSystemComponent GeVerticalAssemblyByTypeOrDefault(FramingSystem framingSystem, Elevation elevation, AssemblyType assemblyType, ElevationMetadata metadata,  int verticalNumber)
        {
            if (assemblyType != AssemblyType.Vertical && assemblyType != AssemblyType.LeftJamb && assemblyType != AssemblyType.RightJamb)
            {
                throw new ArgumentException("GetHorizontalAssemblyOrDefault assemblyType parameter must be of type vertical, left jamb, or right jamb.");
            }

            // Assigned before use by the out parameter of GetAlternate on the next statement, so
            // this null matters only for reading.
            FramingSystemComponent assembly = null;

            //first check if this assembly type is changed by an update assembly command
            if (!(GetAlternate(assemblyType, verticalNumber, framingSystem, elevation, metadata, out assembly)))
            {
                // Order 0 marks the default among several framing-system assemblies of the same
                // type.
                assembly = framingSystem.Assemblies.FirstOrDefault(a => a.Type == assemblyType && a.Order == 0);
            }

            // The two flags are set apart from the profile fallback so the warnings can be raised
            // once, after the profile is settled, and carry the profile that was really used.
            bool jobWarningNoComponentFound = false;
            bool jobWarningComponentProfileZero = false;
            // Stays "n/a" when no profile fallback happened. It is only passed into the warning
            // text.
            string defaultProfileSource = "n/a";

            if (assembly == null)
            {
                // The cast throws if the factory's object for this type is not a
                // FramingSystemAssembly.
                assembly = (FramingSystemComponent)AssemblyFactory.Create(assemblyType);
                jobWarningNoComponentFound = true;
            }

            // A zero or negative profile is treated as unset.
            if (assembly.Profile <= 0)
            {
                if (!jobWarningNoComponentFound)
                {
                    // A factory part already gets the missing-component warning, so the
                    // zero-profile warning is kept for assemblies found on the framing system.
                    jobWarningComponentProfileZero = true;
                }

                // Writes into the object held by framingSystem.Assemblies, so later lookups of the
                // same assembly see a positive profile and raise no further E024 for it.
                assembly.Profile = framingSystem.Profile;
                defaultProfileSource = "framing system default";
            }

            if (jobWarningNoComponentFound)
            {
                // The profile passed on is the fallback value just applied, so the warning reports
                // what was used.
                JobWarningNoComponentFound(assemblyType, metadata, elevation, defaultProfileSource, assembly.Profile);
            }
            else if (jobWarningComponentProfileZero)
            {
                JobWarningComponentProfileZero(assemblyType, assembly.Name, metadata, elevation, defaultProfileSource, assembly.Profile);
            }

            return assembly;
        }
        /// <summary>
        /// Resolves a Head, Sill or ExtentionMember for one panel. Lookup order: a command
        /// alternate, then commandAssemblyId when given, then the first Order 0 assembly of the
        /// type, then a factory part. A missing profile for Head or Sill is taken from the matching
        /// continuous receptor when the framing system has one. GetAlternate returns false for
        /// ExtentionMember, so extension members skip the command step.
        /// </summary>
        public FramingSystemComponent GetHorizontalAssemblyOrDefault(FramingSystem framingSystem, Elevation elevation, AssemblyType assemblyType, ElevationMetadata metadata, int panelNumber, string commandAssemblyId = null)
        {
            if (assemblyType != AssemblyType.Head && assemblyType != AssemblyType.Sill && assemblyType != AssemblyType.ExtentionMember)
            {
                throw new ArgumentException("GetHorizontalAssemblyOrDefault assemblyType parameter must be of type head, sill or horizontal.");
            }

            FramingSystemComponent assembly = null;

            //first check if this assembly type is changed by an update assembly command
            if (!(GetAlternate(assemblyType, panelNumber, framingSystem, elevation, metadata, out assembly)))
            {
                //now try getting the corresponding Assembly by id, if the framing system has more than one of the same assembly type
                if (commandAssemblyId != null)
                {
                    // Matches on Id alone, so an assembly of any Type with that id is returned.
                    assembly = framingSystem.Assemblies.FirstOrDefault(a => a.Id == commandAssemblyId);
                    if (assembly == null)
                    {
                        // The id was given but not found, so fall back to the Order 0 default of
                        // the requested type.
                        assembly = framingSystem.Assemblies.FirstOrDefault(a => a.Type == assemblyType && a.Order == 0);
                    }
                }
                else
                {
                    assembly = framingSystem.Assemblies.FirstOrDefault(a => a.Type == assemblyType && a.Order == 0);
                }
            }

            bool jobWarningNoComponentFound = false;
            bool jobWarningComponentProfileZero = false;
            string defaultProfileSource = "n/a";

            if (assembly == null)
            {
                // Same cast rule as the vertical lookup: the factory object must be a
                // FramingSystemAssembly.
                assembly = (FramingSystemComponent)AssemblyFactory.Create(assemblyType);
                jobWarningNoComponentFound = true;
            }

            //so the framingsystem component doesn't exist, or it's profile is zero, so use the receptor profile for head or sill...
            if (assembly.Profile <= 0)
            {
                if (!jobWarningNoComponentFound)
                {
                    // Only an assembly found on the framing system gets the zero-profile warning;
                    // a factory part is covered by the missing-component flag.
                    jobWarningComponentProfileZero = true;
                }

                if (assemblyType == AssemblyType.Head || assemblyType == AssemblyType.Sill)
                {
                    // Head pairs with ContinuousHead and Sill with ContinuousSill. This receptor
                    // supplies the fallback profile.
                    AssemblyType receptor = assemblyType == AssemblyType.Head ? AssemblyType.ContinuousHead : AssemblyType.ContinuousSill;
                    // canReveal follows the framing system's HasContinuousHead or
                    // HasContinuousSill flag for the matching side.
                    bool canReveal = assemblyType == AssemblyType.Head ? framingSystem.HasContinuousHead : assemblyType == AssemblyType.Sill ? framingSystem.HasContinuousSill : false;
                    var receptorAssembly = framingSystem.Assemblies.FirstOrDefault(a => a.Type == receptor && a.Order == 0);

                    // The receptor's profile is used only when the system has that continuous
                    // member, the receptor exists, and its profile is positive. Otherwise the
                    // framing system profile applies.
                    if (canReveal && receptorAssembly != null && receptorAssembly.Profile > 0)
                    {
                        assembly.Profile = receptorAssembly.Profile;
                        defaultProfileSource = $"assembly {receptorAssembly.Name}";
                    }
                    else
                    {
                        assembly.Profile = framingSystem.Profile;
                        defaultProfileSource = "framing system default";
                    }

                    // The reveal is zeroed on both branches whenever the Head or Sill profile had
                    // to be filled in.
                    assembly.Reveal = 0.00;

                    // A factory-made Head or Sill raises no warning at all when a receptor exists,
                    // whatever that receptor's profile or the canReveal flag. Example: no Head
                    // assembly, a ContinuousHead with profile 0, HasContinuousHead false: the
                    // profile becomes framingSystem.Profile, the reveal is 0, and neither E025 nor
                    // E024 is recorded.
                    if (jobWarningNoComponentFound && receptorAssembly != null)
                    {
                        jobWarningNoComponentFound = false;
                        jobWarningComponentProfileZero = false;
                    }
                }
                else
                {
                    // Only ExtentionMember reaches here. It has no receptor partner, so the
                    // framing system profile is the only fallback.
                    assembly.Profile = framingSystem.Profile;
                    defaultProfileSource = "framing system default";
                }
            }

            if (jobWarningNoComponentFound)
            {
                JobWarningNoComponentFound(assemblyType, metadata, elevation, defaultProfileSource, assembly.Profile);
            }
            else if (jobWarningComponentProfileZero)
            {
                JobWarningComponentProfileZero(assemblyType, assembly.Name, metadata, elevation, defaultProfileSource, assembly.Profile);
            }

            return assembly;
        }
        /// <summary>
        /// Resolves a ContinuousHead or ContinuousSill. There is no command step; it takes the
        /// first Order 0 assembly of the type, else a factory part. A missing profile is borrowed
        /// from the matching Head or Sill, and the result is then checked against its VerticalTrim
        /// for E029.
        /// </summary>
        public FramingSystemComponent GetReceptorAssemblyOrDefault(FramingSystem framingSystem, Elevation elevation, AssemblyType assemblyType, ElevationMetadata metadata)
        {
            if (assemblyType != AssemblyType.ContinuousHead && assemblyType != AssemblyType.ContinuousSill)
            {
                throw new ArgumentException("GetHeadReceptorAssemblyOrDefaults assemblyType parameter must be of type head receptor or sill receptor.");
            }

            FramingSystemComponent assembly = null;

            // The null assignment just above is replaced here at once.
            assembly = framingSystem.Assemblies.FirstOrDefault(a => a.Type == assemblyType && a.Order == 0);

            bool jobWarningNoComponentFound = false;
            bool jobWarningComponentProfileZero = false;
            string defaultProfileSource = "n/a";

            if (assembly == null)
            {
                // The cast throws unless the factory object is a FramingSystemAssembly. The E029
                // check further down also needs it to be a ReceptorAssembly.
                assembly = (FramingSystemComponent)AssemblyFactory.Create(assemblyType);
                jobWarningNoComponentFound = true;
            }

            //so the framingsystem component doesn't exist, or it's profile is zero, so use the head,sill profile
            if (assembly.Profile <= 0)
            {
                if (!jobWarningNoComponentFound)
                {
                    jobWarningComponentProfileZero = true;
                }

                // The type was validated above as a receptor, so anything that is not ContinuousHead
                // is ContinuousSill.
                AssemblyType insertAssemblyType = assemblyType == AssemblyType.ContinuousHead ? AssemblyType.Head : AssemblyType.Sill;
                // The Order 0 Head or Sill lends its profile. This is the reverse of
                // GetHorizontalAssemblyOrDefault, where the receptor lends to the Head or Sill.
                FramingSystemComponent insertAssembly = framingSystem.Assemblies.FirstOrDefault(a => a.Type == insertAssemblyType && a.Order == 0);

                // A Head or Sill with no positive profile of its own is skipped, and the framing
                // system default is used instead.
                if (insertAssembly != null && insertAssembly.Profile > 0)
                {
                    assembly.Profile = insertAssembly.Profile;
                    defaultProfileSource = $"assembly {insertAssembly.Name}";
                }
                else
                {
                    assembly.Profile = framingSystem.Profile;
                    defaultProfileSource = "framing system default";
                }
            }

            // Warnings are raised before the trim check, so E029 compares VerticalTrim against the
            // profile after any fallback.
            if (jobWarningNoComponentFound)
            {
                JobWarningNoComponentFound(assemblyType, metadata, elevation, defaultProfileSource, assembly.Profile);
            }
            else if (jobWarningComponentProfileZero)
            {
                JobWarningComponentProfileZero(assemblyType, assembly.Name, metadata, elevation, defaultProfileSource, assembly.Profile);
            }

            //validation - HeadReceptorVerticalTrimLongerThanHeadReceptorProfile, SillReceptorVerticalTrimLongerThanSillReceptorProfile

            if ((assembly as ReceptorAssembly).VerticalTrim > assembly.Profile)
            {
                // Runs only when the receptor's VerticalTrim exceeds its resolved profile. The
                // assembly must be a ReceptorAssembly, since the as-casts give null otherwise and
                // reading VerticalTrim throws. The duplicate check passes only the code, unlike
                // E024 and E025, which also pass the assembly type.
                if (!(metadata.ElevationAlreadyContainsThisError(elevation.Id, "E029")))
                {
                    // The assembly type name, the trim and the profile are stored as the entry's
                    // values for the message.
                    metadata.AddElevationError(elevation.Id, "E029", ErrorSeverity.Error, assemblyType.ToString(), (assembly as ReceptorAssembly).VerticalTrim, assembly.Profile);
                }
            }

            return assembly;
        }
        /// <summary>
        /// Records warning E025 for a missing component. The assembly type string is both the
        /// duplicate key and the displayed name, so each type is reported at most once per
        /// elevation.
        /// </summary>
        public void JobWarningNoComponentFound(AssemblyType assemblyType, ElevationMetadata metadata, Elevation elevation, string defaultProfileSource, double defaultProfile)
        {
            if (!metadata.ElevationAlreadyContainsThisError(elevation.Id, "E025", assemblyType.ToString()))
            {
                // defaultProfileSource and defaultProfile tell which fallback supplied the profile
                // and its value.
                metadata.AddElevationErrorWithExtraDistinction(elevation.Id, "E025", ErrorSeverity.Warning, assemblyType.ToString(), assemblyType.ToString(), defaultProfileSource, defaultProfile);
            }
        }
        /// <summary>
        /// Records warning E024 for a component whose profile was zero or less. It is keyed on the
        /// assembly type, so a second zero-profile assembly of the same type on the same elevation
        /// adds nothing, even with a different name.
        /// </summary>
        public void JobWarningComponentProfileZero(AssemblyType assemblyType, string assemblyName, ElevationMetadata metadata, Elevation elevation, string defaultProfileSource, double defaultProfile)
        {
            if (!metadata.ElevationAlreadyContainsThisError(elevation.Id, "E024", assemblyType.ToString()))
            {
                // The entry shows the assembly's own name, while the duplicate key stays the type
                // string.
                metadata.AddElevationErrorWithExtraDistinction(elevation.Id, "E024", ErrorSeverity.Warning, assemblyType.ToString(), assemblyName, defaultProfileSource, defaultProfile);
            }
        }
        /// <summary>
        /// Looks for an UpdateAssemblyCommand on the elevation that replaces the assembly of this
        /// type at this meta column. It returns true and sets assembly only when that command's
        /// AssemblyId exists on the framing system. Otherwise assembly is null and the caller goes
        /// on to its defaults.
        /// </summary>
        public bool GetAlternate(AssemblyType type, int metaColumnNumber, FramingSystem framingSystem, Elevation elevation, ElevationMetadata metadata, out FramingSystemComponent assembly, int? horizontalIndex = null)
        {
            // Extension members never take a command override; the out value must still be set
            // before returning.
            if (type == AssemblyType.ExtentionMember)
            {
                assembly = null;
                return false;
            }

            //first check if this assembly type is changed by an update assembly command
            var command = elevation.Commands.OfType<UpdateAssemblyCommand>().FirstOrDefault(c => c.Type == type && c.MetaColumnNumber == metaColumnNumber);
            // Only the first command matching type and column is used. If its assembly id is not
            // on the framing system, later matching commands are not tried.
            if (command != null)
            {
                var commandAssembly = framingSystem.Assemblies.FirstOrDefault(a => a.Id == command.AssemblyId);
                if (commandAssembly != null)
                {
                    // Repeats the lookup just done, so it yields the same object as
                    // commandAssembly.
                    assembly = framingSystem.Assemblies.FirstOrDefault(a => a.Id == command.AssemblyId);
                    return true;
                }
            }

            // The out parameter must be assigned on every path; null together with false tells the
            // caller to use its own lookup.
            assembly = null;
            return false;
        }

        /// <summary>
        /// The leaf's default profile is applied only to a factory-made part. A part found on the
        /// leaf keeps its own profile, even when that profile is zero.
        /// </summary>
        /// <summary>
        /// The assembly a mid-rail is cut from: the leaf's assembly the mid-rail names, else the
        /// leaf's default mid-rail.
        /// </summary>
        public DoorLeafComponent GetMidRailAssembly(DoorLeaf doorLeaf, MidRail midRail)
        {
            // The a.Id != null test keeps a null AssemblyId from matching an assembly without an
            // id. A null midRail gives a null AssemblyId through ?., so it also falls through to
            // the default.
            var assembly = doorLeaf.Assemblies.FirstOrDefault(a => a.Id != null && a.Id == midRail?.AssemblyId);
            // The default is the first mid-rail of any Order on the leaf, or a factory mid-rail
            // with the leaf's DefaultProfile.
            return assembly ?? GetDefaultDoorLeafAssemblyByType(doorLeaf, AssemblyType.MidRail);
        }

        /// <summary>
        /// Takes the first leaf assembly of the type, with no Order filter, and records no metadata
        /// warning.
        /// </summary>
        public DoorLeafComponent GetDefaultDoorLeafAssemblyByType(DoorLeaf doorLeaf, AssemblyType assemblyType)
        {
            var assembly = doorLeaf.Assemblies.FirstOrDefault(a => a.Type == assemblyType);

            if (assembly == null)
            {
                // The cast throws unless the factory object is a DoorLeafAssembly.
                assembly = (DoorLeafComponent)AssemblyFactory.Create(assemblyType);
                assembly.Profile = doorLeaf.DefaultProfile;
            }

            return assembly;
        }
        /// <summary>
        /// The door-frame counterpart of the leaf lookup: first of the type with any Order, else a
        /// factory part with the frame's DefaultProfile and no warning.
        /// </summary>
        public DoorFrameComponent GetDefaultDoorFrameAssemblyByType(DoorFrame doorFrame, AssemblyType assemblyType)
        {
            var assembly = doorFrame.Assemblies.FirstOrDefault(a => a.Type == assemblyType);

            if (assembly == null)
            {
                assembly = (DoorFrameComponent)AssemblyFactory.Create(assemblyType);
                assembly.Profile = doorFrame.DefaultProfile;
            }

            return assembly;
        }
        /// <summary>
        /// Resolves a door jamb. The command is matched on type only, not on a column, so the first
        /// UpdateAssemblyCommand of that type on the elevation applies wherever this is called.
        /// </summary>
        public DoorFrameComponent GetDoorJambAssembly(DoorFrame doorFrame, AssemblyType assemblyType, Elevation elevation)
        {
            var command = elevation.Commands.OfType<UpdateAssemblyCommand>().FirstOrDefault(c => c.Type == assemblyType);
            if (command != null)
            {
                // A command whose AssemblyId is not on this door frame is ignored and the type
                // default is used.
                var commandAssembly = doorFrame.Assemblies.FirstOrDefault(a => a.Id == command.AssemblyId);
                if (commandAssembly != null)
                {
                    return doorFrame.Assemblies.FirstOrDefault(a => a.Id == command.AssemblyId);
                }
            }

            // No Order filter here, unlike the framing-system lookups; the first frame assembly of
            // the type wins.
            if (doorFrame.Assemblies.FirstOrDefault(a => a.Type == assemblyType) != null)
            {
                return doorFrame.Assemblies.FirstOrDefault(a => a.Type == assemblyType);
            }

            // A factory jamb gets the frame's DefaultProfile. A found jamb keeps its own profile
            // even when it is zero.
            var assembly = (DoorFrameComponent)AssemblyFactory.Create(assemblyType);
            assembly.Profile = doorFrame.DefaultProfile;
            return assembly;
        }
        /// <summary>
        /// Like GetDoorJambAssembly, but the command must also match the panel number, and the door
        /// frame is reached through an entrance whose DoorFrame may be null.
        /// </summary>
        public DoorFrameComponent GetDoorFrameAssembly(Entrance entrance, AssemblyType assemblyType, Elevation elevation, int panelNumber)
        {
            var command = elevation.Commands.OfType<UpdateAssemblyCommand>().FirstOrDefault(c => c.Type == assemblyType && c.MetaColumnNumber == panelNumber);
            if (command != null)
            {
                // With a null DoorFrame this yields null, so the dereference below runs only when
                // the frame exists.
                var commandAssembly = entrance.DoorFrame?.Assemblies.FirstOrDefault(a => a.Id == command.AssemblyId);
                if (commandAssembly != null)
                {
                    return entrance.DoorFrame.Assemblies.FirstOrDefault(a => a.Id == command.AssemblyId);
                }
            }

            // A null DoorFrame makes the whole expression null, which is not != null, so control
            // moves on to the factory part.
            if (entrance.DoorFrame?.Assemblies.FirstOrDefault(a => a.Type == assemblyType) != null)
            {
                return entrance.DoorFrame.Assemblies.FirstOrDefault(a => a.Type == assemblyType);
            }

            var assembly = (DoorFrameComponent)AssemblyFactory.Create(assemblyType);
            // Without a door frame the factory part's profile is 0. Example: entrance.DoorFrame
            // null gives Profile 0 whatever the type.
            assembly.Profile = entrance.DoorFrame?.DefaultProfile ?? 0;
            return assembly;
        }
        /// <summary>
        /// Resolves the vertical created by a command, such as a split. It looks for an
        /// UpdateAssemblyCommand of this type whose ParentCommandId is commandId, then the Order 0
        /// default, then a factory part. A found assembly keeps its own profile even if zero.
        /// fromSplit plays no part in the result.
        /// </summary>
        public FramingSystemComponent GetVerticalAssembly(FramingSystem framingSystem, AssemblyType assemblyType, Elevation elevation, bool fromSplit, string commandId)
        {
            var command = elevation.Commands.OfType<UpdateAssemblyCommand>().FirstOrDefault(c => c.Type == assemblyType && c.ParentCommandId == commandId);

            FramingSystemComponent assembly;

            // The command counts only if its AssemblyId exists on the framing system; otherwise
            // the Order 0 default is tried.
            if (command != null && framingSystem.Assemblies.FirstOrDefault(a => a.Id == command.AssemblyId) != null)
            {
                assembly = framingSystem.Assemblies.FirstOrDefault(a => a.Id == command.AssemblyId);
            }
            else if (framingSystem.Assemblies.FirstOrDefault(a => a.Type == assemblyType && a.Order == 0) != null)
            {
                assembly = framingSystem.Assemblies.FirstOrDefault(a => a.Type == assemblyType && a.Order == 0);
            }
            else
            {
                assembly = (FramingSystemComponent)AssemblyFactory.Create(assemblyType);
                // Only the factory branch sets a profile here; no warning is recorded.
                assembly.Profile = framingSystem.Profile;
            }

            return assembly;
        }
        /// <summary>
        /// Resolves the assembly for a horizontal command in four tiers. First an
        /// UpdateAssemblyCommand whose parent is this command, then the command's own AssemblyId,
        /// then the Order 0 default of the type, then a factory part. Any zero or negative profile
        /// is then replaced with the framing system profile.
        /// </summary>
        public FramingSystemComponent GetHorizontalAssembly(FramingSystem framingSystem, AssemblyType assemblyType, Elevation elevation, HorizontalCommandBase command)
        {
            var assemblies = framingSystem.Assemblies;

            // Filters on ParentCommandId only, so the alternate's Type is not compared with
            // assemblyType.
            var altCommand = elevation.Commands.OfType<UpdateAssemblyCommand>().FirstOrDefault(c => c.ParentCommandId == command.Id);

            FramingSystemComponent assembly;

            // Each tier checks existence on the framing system before using its id, so a stale id
            // drops to the next tier.
            if (altCommand != null && assemblies.FirstOrDefault(a => a.Id == altCommand.AssemblyId) != null)
            {
                assembly = assemblies.FirstOrDefault(a => a.Id == altCommand.AssemblyId);
            }
            else if (assemblies.FirstOrDefault(c => c.Id == command.AssemblyId) != null)
            {
                assembly = assemblies.FirstOrDefault(a => a.Id == command.AssemblyId);
            }
            else if (assemblies.FirstOrDefault(a => a.Type == assemblyType && a.Order == 0) != null)
            {
                assembly = assemblies.FirstOrDefault(a => a.Type == assemblyType && a.Order == 0);
            }
            else
            {
                assembly = (FramingSystemComponent)AssemblyFactory.Create(assemblyType);
                assembly.Profile = framingSystem.Profile;
            }

            // Applies to every tier, including shared assemblies from the framing system, which
            // are changed in place.
            if (assembly.Profile <= 0)
            {
                assembly.Profile = framingSystem.Profile;
            }

            return assembly;
        }
        /// <summary>
        /// Resolves a door-frame horizontal created by a command. The order argument is compared
        /// with the command's MetaColumnNumber, while the default lookup still uses the assembly
        /// Order 0. A found assembly keeps its own profile.
        /// </summary>
        public DoorFrameComponent GetDoorHorizontalAssembly(DoorFrame doorFrame, AssemblyType assemblyType, Elevation elevation, string commandId, int order)
        {
            // All three conditions must hold; a command for the same parent at another position is
            // skipped.
            var command = elevation.Commands.OfType<UpdateAssemblyCommand>().FirstOrDefault(c => c.Type == assemblyType && c.ParentCommandId == commandId && c.MetaColumnNumber == order);

            DoorFrameComponent assembly;

            if (command != null && doorFrame.Assemblies.FirstOrDefault(a => a.Id == command.AssemblyId) != null)
            {
                assembly = doorFrame.Assemblies.FirstOrDefault(a => a.Id == command.AssemblyId);
            }
            else if (doorFrame.Assemblies.FirstOrDefault(a => a.Type == assemblyType && a.Order == 0) != null)
            {
                assembly = doorFrame.Assemblies.FirstOrDefault(a => a.Type == assemblyType && a.Order == 0);
            }
            else
            {
                // The cast throws unless the factory object is a DoorFrameAssembly.
                assembly = (DoorFrameComponent)AssemblyFactory.Create(assemblyType);
                assembly.Profile = doorFrame.DefaultProfile;
            }

            return assembly;
        }
        /// <summary>
        /// Gives the y of the infinite line through (x1,y1) and (x2,y2) at x = x0. Here b is the
        /// negative of the usual intercept, so m*x0 - b equals y1 + m*(x0 - x1). Example:
        /// (0,0),(10,5), x0 = 4 gives m = 0.5, b = 0, result 2. With x1 == x2 the slope is an
        /// infinite or NaN double, so the result is not a number.
        /// </summary>
        public double IntersectWithVertical(double x1, double y1, double x2, double y2, double x0)
        {
            // Calculate the slope of the line
            var m = (y1 - y2) / (x1 - x2);

            // Calculate the y-intercept of the line
            var b = m * x1 - y1;

            // Calculate the y-coordinate of the intersection point
            return m * x0 - b;
        }
        /// <summary>
        /// Tests whether (m1,m2) lies in the axis-aligned rectangle whose corner is (x1,y1) and
        /// which spans length in x and height in y. The point is projected onto the bottom edge A→B
        /// and the right edge B→C; it is inside when both projections fall within the edges'
        /// squared lengths, borders included. Example: corner (0,0), 10 by 5, point (3,2): a = 30,
        /// b = 100, c = 10, d = 25, so true.
        /// </summary>
        public bool IsPointInRectangle(double x1, double y1, double length, double height, double m1, double m2)
        {
            // B, the corner at the other end of the bottom edge.
            double x2 = x1 + length;
            double y2 = y1;
            // C, the corner above B.
            double x3 = x1 + length;
            double y3 = y1 + height;

            // a is AP·AB, the point's reach along the bottom edge scaled by its length. b is
            // AB·AB, the squared length. 0 ≤ a ≤ b bounds the x range, and this holds for a
            // negative length too.
            double a = DotProduct(x1, y1, m1, m2, x1, y1, x2, y2);
            double b = DotProduct(x1, y1, x2, y2, x1, y1, x2, y2);
            // c and d do the same along the right edge for the y range. With height 0 both are 0,
            // so the y test passes for any m2; with length 0 the x test likewise passes for any
            // m1.
            double c = DotProduct(x2, y2, m1, m2, x2, y2, x3, y3);
            double d = DotProduct(x2, y2, x3, y3, x2, y2, x3, y3);

            return 0 <= a && a <= b && 0 <= c && c <= d;
        }
        /// <summary>
        /// The dot product of the vector from (x1,y1) to (x2,y2) with the vector from (x3,y3) to
        /// (x4,y4).
        /// </summary>
        public double DotProduct(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4)
        {
            return (x2 - x1) * (x4 - x3) + (y2 - y1) * (y4 - y3);
        }
        /// <summary>
        /// Segment-against-segment test on raw coordinates. The intersection of the two infinite
        /// lines is written out even when false is returned because the crossing lies beyond a
        /// segment.
        /// </summary>
        public bool FindIntersection(double x1, double y1, double x2, double y2, double p1, double q1, double p2, double q2, out Point3D intersection)
        {
            var p1Point = new Point3D(x1, y1);
            var p2Point = new Point3D(x2, y2);
            var p3Point = new Point3D(p1, q1);
            var p4Point = new Point3D(p2, q2);

            return FindIntersection(p1Point, p2Point, p3Point, p4Point, out intersection);
        }
        /// <summary>
        /// Solves p1 + r·(p2 − p1) = p3 + s·(p4 − p3). r and s are the fractions along each
        /// segment, and both must be in [0,1] for a hit. Example: (0,0)-(10,0) against
        /// (5,-5)-(5,5): determinant -100, r = 0.5, s = 0.5, point (5,0), true.
        /// </summary>
        private bool FindIntersection(Point3D p1, Point3D p2, Point3D p3, Point3D p4, out Point3D intersection)
        {
            double dx1 = p2.X - p1.X;
            double dy1 = p2.Y - p1.Y;
            double dx2 = p4.X - p3.X;
            double dy2 = p4.Y - p3.Y;

            // Compute the determinants
            double determinant = dy1 * dx2 - dx1 * dy2;

            // Compute the values of r and s
            double r = ((p1.X - p3.X) * dy2 + (p3.Y - p1.Y) * dx2) / determinant;
            // Parallel, non-collinear lines give a zero determinant and a nonzero numerator, hence
            // an infinite r. Collinear segments give 0/0 = NaN, which passes this check. The point
            // then gets NaN coordinates, and the range test below returns false because NaN
            // compares false.
            if (double.IsInfinity(r))
            {
                // Lines are parallel.
                intersection = new Point3D(double.NaN, double.NaN, 0); // Or an arbitrary representation of "no intersection"
                return false;
            }
            // The negated determinant comes from solving for s from the other segment's side; with
            // the example above it gives 50 / 100 = 0.5.
            double s = ((p3.X - p1.X) * dy1 + (p1.Y - p3.Y) * dx1) / -determinant;

            // Compute the intersection point
            var x = p1.X + dx1 * r;
            var y = p1.Y + dy1 * r;

            // The point lies on the first segment's line, at fraction r from p1.
            intersection = new Point3D(x, y, 0);

            // Check if the intersection point is within the line segments
            return r >= 0 && r <= 1 && s >= 0 && s <= 1;
        }
        /// <summary>
        /// Compares the slope of point 1→2 with that of 3→2, within 1e-5. Slopes use plain
        /// division, so x1 == x2 or x3 == x2 gives an infinite or NaN slope, and the comparison
        /// then yields false.
        /// </summary>
        public bool AreThreePointsColinear(double x1, double y1, double x2, double y2, double x3, double y3)
        {
            var m = (y1 - y2) / (x1 - x2);
            return Math.Abs(((y3 - y2) / ((x3 - x2)) - m)) < 0.00001;
        }
        public Point3D FindPointBasedOnThreePointsAndDistance(double x1, double y1, double x2, double y2, double x3, double y3, double distance)
        {
            //if inital point or (x1) and 2nd point (x2) are vertically aligned
            if (Math.Abs(x1 - x2) < 0.00001)
            {
                // When the first line is vertical, only a sideways shift from point 3 is returned.
                // It moves right when the line runs downward (y1 > y2) and left otherwise.
                if (y1 > y2)
                {
                    return new Point3D { X = x3 + distance, Y = y3 };
                }
                else
                {
                    return new Point3D { X = x3 - distance, Y = y3 };
                }
            }

            //if initial point (y1) and 2nd point (y2) are horizontally aligned
            if (y1 == y2 && y2 == y3)
            {
                // Exact equality, so all three points must share the same y; the result is point 2
                // raised by distance.
                return new Point3D { X = x2, Y = y2 + distance };
            }

            var m1 = (y1 - y2) / (x1 - x2);
            var d1 = y1 - m1 * x1;

            var m2 = (y3 - y2) / (x3 - x2);
            var d2 = y2 - m2 * x2;

            // Shifting y = mx + d up by distance·√(m²+1) moves the line a perpendicular distance
            // of distance.
            var verticalShift1 = distance * Math.Sqrt(m1 * m1 + 1);
            // The shifts are equal when |m1| equals |m2| or distance is 0. That covers parallel
            // lines, so the division by m1 − m2 below never meets equal slopes.
            var verticalShift2 = distance * Math.Sqrt(m2 * m2 + 1);

            // Special case: when y = mx + d is on the same as the perpendicular line at that intersection, m2 and m1 will no longer be perpendicular to each other
            if (Math.Abs(verticalShift1 - verticalShift2) < 0.00001)
            {
                // Mirror slopes meet above point 2. Example: (0,0),(10,10),(20,0), distance 1: m1
                // = 1, m2 = -1, both shifts 1.41421, result (10, 11.41421).
                return new Point3D { X = x2, Y = y2 + verticalShift1 };
            }

            var d2Plus = d1 + verticalShift1; //E + b
            // The shifted lines y = m1·x + d2Plus and y = m2·x + d2 + verticalShift2 meet at this x.
            double x4 = (d2 + verticalShift2 - d2Plus) / (m1 - m2);
            // y taken on the first shifted line.
            double y4 = m1 * x4 + d2Plus;

            return new Point3D { X = x4, Y = y4 };
        }
        /// <summary>
        /// Moves the line through (x1,y1) and (x2,y2) up by a perpendicular distance and gives its
        /// y at x0. Example: (0,0),(10,5), distance 1, x0 = 4: m = 0.5, b = √1.25 ≈ 1.118, result ≈
        /// 3.118.
        /// </summary>
        public double FindRakeIntersectionWithVertical(double x1, double y1, double x2, double y2, double distance, double x0)
        {
            // Calculate the slope of the line
            var m = (y1 - y2) / (x1 - x2);

            // Calculate the y-intercept of the line
            var b = y1 - m * x1 + distance * Math.Sqrt(m * m + 1);

            // Passes two points of the shifted line, (0,b) and (1,m+b), so the call returns m·x0 +
            // b.
            return IntersectWithVertical(0, b, 1, m + b, x0);
        }
        /// <summary>
        /// Intersects the infinite line through point1 and point2 with a circle. It returns how
        /// many intersections exist but hands back only one point. Points are point1 + t·(point2 −
        /// point1), where t solves A·t² + B·t + C = 0.
        /// </summary>
        public int FindLineCircleIntersections(double cx, double cy, double radius,
                        Point3D point1, Point3D point2, out Point3D intersection1)
        {
            double dx = point2.X - point1.X;
            double dy = point2.Y - point1.Y;

            // A is the squared length of the direction; it is near zero when the two points
            // coincide.
            double A = dx * dx + dy * dy;
            double B = 2 * (dx * (point1.X - cx) + dy * (point1.Y - cy));
            // C is the squared distance from point1 to the centre minus radius², so C < 0 means
            // point1 is inside the circle.
            double C = (point1.X - cx) * (point1.X - cx) + (point1.Y - cy) * (point1.Y - cy) - radius * radius;

            double det = B * B - 4 * A * C;
            // A degenerate direction counts as no solution, just like a negative discriminant; the
            // out point is then NaN.
            if (A <= 0.0000001 || det < 0)
            {
                // No real solutions.
                intersection1 = new Point3D(double.NaN, double.NaN);
                return 0;
            }
            else if (det == 0)
            {
                // One solution.
                var t = -B / (2 * A);
                var intersectionX1 = point1.X + t * dx;
                var intersectionY1 = point1.Y + t * dy;
                intersection1 = new Point3D(intersectionX1, intersectionY1);
                return 1;
            }
            else
            {
                // Two solutions.
                float t;
                // The choice follows the direction of the line. If point2 is above point1, the
                // larger root (+√det, since A > 0) gives the point further along; otherwise the
                // smaller root. Example: centre (0,0), r = 5, points (0,-10) and (0,10): t = 0.75,
                // so (0,5).
                if (point1.Y < point2.Y)
                {
                    // t is stored as a float, so the root is rounded to single precision before
                    // the point is built.
                    t = (float)((-B + Math.Sqrt(det)) / (2 * A));
                    var intersectionX1 = point1.X + t * dx;
                    var intersectionY1 = point1.Y + t * dy;
                    intersection1 = new Point3D(intersectionX1, intersectionY1);
                }
                else
                {
                    t = (float)((-B - Math.Sqrt(det)) / (2 * A));
                    var intersectionX1 = point1.X + t * dx;
                    var intersectionY1 = point1.Y + t * dy;
                    intersection1 = new Point3D(intersectionX1, intersectionY1);
                }
                return 2;
            }
        }
        /// <summary>
        /// Converts corner plus size to two corners. Example: x = 2, y = 3, length 10, height 4
        /// gives corners (2,3) and (12,7).
        /// </summary>
        public void CreateDimensionPointsFromWidthLength(List<Point3D> bottomPoints, List<Point3D> topPoints, double x, double y, double length, double height)
        {
            CreateDimensionPoints(bottomPoints, topPoints, x, y, x + length, y + height);
        }
        /// <summary>
        /// Appends four corners of the rectangle; it does not clear the lists first. The bottom
        /// list gets (x1,y1),(x2,y1) and the top list gets (x1,y2),(x2,y2).
        /// </summary>
        public void CreateDimensionPoints(List<Point3D> bottomPoints, List<Point3D> topPoints, double x1, double y1, double x2, double y2)
        {
            bottomPoints.Add(new Point3D { X = x1, Y = y1 });
            bottomPoints.Add(new Point3D { X = x2, Y = y1 });
            topPoints.Add(new Point3D { X = x1, Y = y2 });
            topPoints.Add(new Point3D { X = x2, Y = y2 });
        }
        /// <summary>
        /// Appends the rectangle corners, then reshapes them against every rake whose span overlaps
        /// the points' x range. After that it removes duplicates and orders the bottom points by
        /// rising X and the top points by falling X, so bottom then top walks once around the
        /// outline. It returns whether a rake changed the shape.
        /// </summary>
        public bool CreateDimensionPointsWithRakes(List<Point3D> bottomPoints, List<Point3D> topPoints, double x1, double y1, double x2, double y2, IEnumerable<MetaRake> rakes, bool isVertical = false)
        {
            bottomPoints.Add(new Point3D { X = x1, Y = y1 });
            bottomPoints.Add(new Point3D { X = x2, Y = y1 });
            topPoints.Add(new Point3D { X = x1, Y = y2 });
            topPoints.Add(new Point3D { X = x2, Y = y2 });

            // A top rake's result replaces this flag, while a bottom rake is passed the current
            // value and may keep an earlier true. So after the loop it reflects the last top rake
            // and the bottom rakes that follow it.
            bool affectedByRake = false;

            // Where is evaluated lazily during the foreach. Each rake is therefore tested against
            // the point lists as earlier rakes have already changed them.
            var relevantRakes = rakes.Where(r =>
            {
                // Guards Min and Max, which throw on an empty sequence. Earlier rakes may have
                // removed every point.
                if (bottomPoints.Any() && topPoints.Any())
                {
                    var minBottom = bottomPoints.Min(bp => bp.X);
                    var minTop = topPoints.Min(tp => tp.X);

                    var maxBottom = bottomPoints.Max(bp => bp.X);
                    var maxTop = topPoints.Max(tp => tp.X);

                    // The test below is an interval overlap: the rake counts when the points'
                    // smallest X is at most EndX and their largest X is at least StartX. Example:
                    // points spanning 0 to 100: a rake from 80 to 150 counts, one from 150 to 200
                    // does not.
                    var raleMinX = r.EndX;
                    var raleMaxX = r.StartX;

                    if (Math.Min(minBottom, minTop) <= raleMinX && Math.Max(maxBottom, maxTop) >= raleMaxX)
                    {
                        return true;
                    }
                }

                return false;
            });

            foreach (var rake in relevantRakes)
            {
                // Any RakeType other than Top is handled by the bottom routine.
                if (rake.RakeType == RakeType.Top)
                {
                    affectedByRake = ProcessTopRakeCommand(bottomPoints, topPoints, x1, y1, x2, y2, rake, isVertical);
                }
                else
                {
                    affectedByRake = ProcessBottomRakeCommand(bottomPoints, topPoints, x1, y1, x2, y2, isVertical, affectedByRake, rake);
                }
            }

            // Removes points that Point3DComparer judges equal, since clipping can add an
            // intersection that coincides with a corner.
            var b = bottomPoints.Distinct(new Point3DComparer()).ToList();
            var t = topPoints.Distinct(new Point3DComparer()).ToList();

            bottomPoints.Clear();
            bottomPoints.AddRange(b.OrderBy(bp => bp.X));

            topPoints.Clear();
            // Top points run right to left so the outline closes back toward the first bottom
            // point.
            topPoints.AddRange(t.OrderByDescending(tp => tp.X));

            return affectedByRake;
        }
        /// <summary>
        /// Cuts the rectangle (x1,y1)-(x2,y2) by a bottom rake. It adds, moves or removes corners
        /// in the two lists depending on where the rake's ends lie and which edges it crosses. Its
        /// coordinate set is chosen by isVertical, the opposite of ProcessTopRakeCommand's choice.
        /// Corners are matched by exact equality with the rectangle's coordinates.
        /// </summary>
        private bool ProcessBottomRakeCommand(List<Point3D> bottomPoints, List<Point3D> topPoints, double x1, double y1, double x2, double y2, bool isVertical, bool affectedByRake, MetaRake rake)
        {
            double startX, startY, endX, endY;

            if (isVertical)
            {
                startX = rake.StartX;
                startY = rake.StartYValue;
                endX = rake.EndX;
                endY = rake.EndYValue;
            }
            else
            {
                startX = rake.TopStartX;
                startY = rake.TopStartY;
                endX = rake.TopEndX;
                endY = rake.TopEndY;
            }

            //both rake points within the rectangle
            if (IsPointInRectangle(x1, y1, x2 - x1, y2 - y1, startX, startY) &&
                IsPointInRectangle(x1, y1, x2 - x1, y2 - y1, endX, endY))
            {
                // the rake starts and ends within the current segment of the dimension. Collapse 
                // what was there into the one spot and proceed.
                affectedByRake = true;
                // Both ends are inside. The nearest bottom point at or left of the start, and the
                // nearest at or right of the end, are moved to the rake's heights, and the rake
                // ends are added. Point3D is a reference type, so setting Y changes the point
                // stored in the list.
                if (bottomPoints.Any(tp1 => tp1.X <= startX))
                {
                    bottomPoints.Where(tp1 => tp1.X <= startX).OrderByDescending(tp2 => tp2.X).First().Y = startY;
                }

                if (bottomPoints.Any(tp1 => tp1.X >= endX))
                {
                    bottomPoints.Where(tp1 => tp1.X >= endX).OrderBy(tp2 => tp2.X).First().Y = endY;
                }

                bottomPoints.Add(new Point3D { X = startX, Y = startY });
                bottomPoints.Add(new Point3D { X = endX, Y = endY });
            }
            //left point within rake command way, right point outside
            else if (IsPointInRectangle(x1, y1, x2 - x1, y2 - y1, startX, startY))
            {
                affectedByRake = true;
                var intersectPoint = new Point3D();

                // The edges are walked as bottom (x1,y1)→(x2,y1), right (x2,y1)→(x2,y2), top
                // (x2,y2)→(x1,y2) and left (x1,y2)→(x1,y1). Only the start is inside, so the rake
                // leaves through one of them, tried in that order.
                if (FindIntersection(startX, startY, endX, endY, x1, y1, x2, y1, out intersectPoint))
                {
                    if (bottomPoints.Any(bp2 => bp2.X <= startX))
                    {
                        bottomPoints.Where(bp => bp.X <= startX).OrderByDescending(bp2 => bp2.X).First().Y = startY;
                    }

                    bottomPoints.Add(new Point3D { X = startX, Y = startY });
                    bottomPoints.Add(new Point3D { X = intersectPoint.X, Y = intersectPoint.Y });
                }
                else if (FindIntersection(startX, startY, endX, endY, x2, y1, x2, y2, out intersectPoint))
                {
                    if (bottomPoints.Any(tp1 => tp1.X <= startX))
                    {
                        bottomPoints.Where(tp => tp.X <= startX).OrderByDescending(tp2 => tp2.X).First().Y = startY;
                    }

                    // The rake leaves through the right edge, so the bottom-right corner is cut
                    // off. If no point matches, FirstOrDefault gives null and Remove simply finds
                    // nothing.
                    bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x2 && t.Y == y1));
                    bottomPoints.Add(new Point3D { X = startX, Y = startY });
                    bottomPoints.Add(new Point3D { X = intersectPoint.X, Y = intersectPoint.Y });
                }
                else if (FindIntersection(startX, startY, endX, endY, x2, y2, x1, y2, out intersectPoint))
                {
                    // The rake leaves through the top edge, which cuts off both right-hand
                    // corners.
                    topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x2 && t.Y == y2));

                    if (bottomPoints.Any(tp1 => tp1.X <= startX))
                    {
                        bottomPoints.Where(tp => tp.X <= startX).OrderByDescending(tp2 => tp2.X).First().Y = startY;
                    }

                    bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x2 && t.Y == y1));
                    bottomPoints.Add(new Point3D { X = startX, Y = startY });
                    bottomPoints.Add(new Point3D { X = intersectPoint.X, Y = intersectPoint.Y });
                }
            }
            //right point within rake command way, left point outside
            else if (IsPointInRectangle(x1, y1, x2 - x1, y2 - y1, endX, endY))
            {
                affectedByRake = true;
                var intersectPoint = new Point3D();
                // Only the end is inside, so the rake enters through the bottom, top or left edge.
                if (FindIntersection(startX, startY, endX, endY, x1, y1, x2, y1, out intersectPoint))
                {
                    if (topPoints.Any(tp1 => tp1.X >= endX))
                    {
                        // Here the top list is searched and changed, and the rake's end is added
                        // to the top points, while the bottom crossing goes to the bottom list.
                        topPoints.Where(tp => tp.X >= endX).OrderBy(tp2 => tp2.X).First().Y = endY;
                    }

                    bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x2 && t.Y == y1));
                    topPoints.Add(new Point3D { X = endX, Y = endY });
                    bottomPoints.Add(new Point3D { X = intersectPoint.X, Y = intersectPoint.Y });
                }
                else if (FindIntersection(startX, startY, endX, endY, x2, y2, x1, y2, out intersectPoint))
                {
                    // Entering through the top edge cuts off both left-hand corners, and the
                    // crossing point joins the top list.
                    topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x1 && t.Y == y2));
                    bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x1 && t.Y == y1));

                    if (bottomPoints.Any(bp1 => bp1.X >= endX))
                    {
                        bottomPoints.Where(bp => bp.X >= endX).OrderBy(bp2 => bp2.X).First().Y = endY;
                    }

                    bottomPoints.Add(new Point3D { X = endX, Y = endY });
                    topPoints.Add(new Point3D { X = intersectPoint.X, Y = intersectPoint.Y });
                }
                else if (FindIntersection(startX, startY, endX, endY, x1, y2, x1, y1, out intersectPoint))
                {
                    // Entering through the left edge removes only the bottom-left corner, and both
                    // new points go to the bottom list.
                    bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x1 && t.Y == y1));

                    if (bottomPoints.Any(tp1 => tp1.X >= endX))
                    {
                        bottomPoints.Where(tp => tp.X >= endX).OrderBy(tp2 => tp2.X).First().Y = endY;
                    }

                    bottomPoints.Add(new Point3D { X = endX, Y = endY });
                    bottomPoints.Add(new Point3D { X = intersectPoint.X, Y = intersectPoint.Y });
                }
            }
            else
            {
                // Neither end is inside, so the rake either crosses two edges or misses the
                // rectangle. The left, top and bottom edges are tried in turn as the first
                // crossing.
                var intersect1 = new Point3D();
                var intersect2 = new Point3D();

                if (FindIntersection(startX, startY, endX, endY, x1, y2, x1, y1, out intersect1))
                {
                    affectedByRake = true;

                    if (FindIntersection(startX, startY, endX, endY, x2, y2, x1, y2, out intersect2))
                    {
                        // Left and top crossings: the rake leaves only the top-left corner, so the
                        // other three corners go and both crossings join the top list.
                        bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x1 && t.Y == y1));
                        bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x2 && t.Y == y1));
                        topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x2 && t.Y == y2));
                        topPoints.Add(new Point3D { X = intersect1.X, Y = intersect1.Y });
                        topPoints.Add(new Point3D { X = intersect2.X, Y = intersect2.Y });
                    }
                    else if (FindIntersection(startX, startY, endX, endY, x2, y1, x2, y2, out intersect2))
                    {
                        // Left and right crossings: the rake spans the whole width, so both bottom
                        // corners are replaced by the crossings.
                        bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x1 && t.Y == y1));
                        bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x2 && t.Y == y1));
                        bottomPoints.Add(new Point3D { X = intersect1.X, Y = intersect1.Y });
                        bottomPoints.Add(new Point3D { X = intersect2.X, Y = intersect2.Y });
                    }
                    else if (FindIntersection(startX, startY, endX, endY, x1, y1, x2, y1, out intersect2))
                    {
                        // Left and bottom crossings cut off the bottom-left corner only.
                        bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x1 && t.Y == y1));
                        topPoints.Add(new Point3D { X = intersect1.X, Y = intersect1.Y });
                        bottomPoints.Add(new Point3D { X = intersect2.X, Y = intersect2.Y });
                    }
                }
                else if (FindIntersection(startX, startY, endX, endY, x2, y2, x1, y2, out intersect1))
                {
                    affectedByRake = true;

                    if (FindIntersection(startX, startY, endX, endY, x2, y1, x2, y2, out intersect2))
                    {
                        // Top and right crossings leave only the top-right corner.
                        topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x1 && t.Y == y2));
                        bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x1 && t.Y == y1));
                        bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x2 && t.Y == y1));
                        topPoints.Add(new Point3D { X = intersect1.X, Y = intersect1.Y });
                        bottomPoints.Add(new Point3D { X = intersect2.X, Y = intersect2.Y });
                    }
                    else if (FindIntersection(startX, startY, endX, endY, x1, y1, x2, y1, out intersect2))
                    {
                        // Top and bottom crossings split the rectangle. The side whose corners are
                        // removed follows the rake's slant: left corners go when the top crossing
                        // lies left of the bottom one.
                        if (intersect1.X < intersect2.X)
                        {
                            topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x1 && t.Y == y2));
                            bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x1 && t.Y == y1));
                        }
                        else
                        {
                            topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x2 && t.Y == y2));
                            bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x2 && t.Y == y1));
                        }
                        topPoints.Add(new Point3D { X = intersect1.X, Y = intersect1.Y });
                        bottomPoints.Add(new Point3D { X = intersect2.X, Y = intersect2.Y });
                    }
                }
                else if (FindIntersection(startX, startY, endX, endY, x1, y1, x2, y1, out intersect1))
                {
                    // The bottom edge is hit first, so a hit is needed on the right edge; other
                    // second crossings leave the lists and the flag unchanged.
                    if (FindIntersection(startX, startY, endX, endY, x2, y1, x2, y2, out intersect2))
                    {
                        affectedByRake = true;
                        bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x2 && t.Y == y1));
                        bottomPoints.Add(new Point3D { X = intersect1.X, Y = intersect1.Y });
                        topPoints.Add(new Point3D { X = intersect2.X, Y = intersect2.Y });
                    }
                }
                else if (endX >= x1 && startX <= x2)
                {
                    // The rake's height at each side decides whether the whole rectangle lies
                    // beneath it.
                    var topLeftY = IntersectWithVertical(startX, startY, endX, endY, x1);
                    var topRightY = IntersectWithVertical(startX, startY, endX, endY, x2);

                    // no intersection, so the point is probably outside this top rect
                    if (topLeftY > y2 || topRightY > y2)
                    {
                        // The rake passes above the top at one side, so the whole rectangle is
                        // removed for this rake.
                        affectedByRake = true;
                        topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x1 && t.Y == y2));
                        topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x2 && t.Y == y2));
                        bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x1 && t.Y == y1));
                        bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x2 && t.Y == y1));
                    }
                }
            }

            // False only when no case applied, or when this rake was passed a false value and left
            // it.
            return affectedByRake;
        }
        /// <summary>
        /// Mirrors ProcessBottomRakeCommand for a rake along the top. It starts from a false flag
        /// rather than taking the caller's. At the end it removes duplicates from both lists but
        /// keeps their order; the caller sorts them afterwards.
        /// </summary>
        private bool ProcessTopRakeCommand(List<Point3D> bottomPoints, List<Point3D> topPoints, double x1, double y1, double x2, double y2, MetaRake rake, bool isVertical)
        {
            double startX, startY, endX, endY;

            if (isVertical)
            {
                startX = rake.TopStartX;
                startY = rake.TopStartY;
                endX = rake.TopEndX;
                endY = rake.TopEndY;
            }
            else
            {
                startX = rake.StartX;
                startY = rake.StartYValue;
                endX = rake.EndX;
                endY = rake.EndYValue;
            }

            bool affectedByRake = false;

            //both rake points within the rectangle
            if (IsPointInRectangle(x1, y1, x2 - x1, y2 - y1, startX, startY) &&
                IsPointInRectangle(x1, y1, x2 - x1, y2 - y1, endX, endY))
            {
                // the rake starts and ends within the current segment of the dimension. Collapse 
                // what was there into the one spot and proceed.
                affectedByRake = true;

                // Both ends are inside, so the nearest top points beyond each end take the rake's
                // heights, and the ends are added.
                if (topPoints.Any(tp1 => tp1.X <= startX))
                {
                    topPoints.Where(tp => tp.X <= startX).OrderByDescending(tp2 => tp2.X).First().Y = startY;
                }

                if (topPoints.Any(tp1 => tp1.X >= endX))
                {
                    topPoints.Where(tp => tp.X >= endX).OrderBy(tp2 => tp2.X).First().Y = endY;
                }

                topPoints.Add(new Point3D { X = startX, Y = startY });
                topPoints.Add(new Point3D { X = endX, Y = endY });
            }
            //left point within rake command way, right point outside
            else if (IsPointInRectangle(x1, y1, x2 - x1, y2 - y1, startX, startY))
            {
                affectedByRake = true;
                var intersectPoint = new Point3D();

                // The start is inside and the rake leaves through the bottom edge, which cuts off
                // the right-hand corners. The crossing joins the bottom list.
                if (FindIntersection(startX, startY, endX, endY, x1, y1, x2, y1, out intersectPoint))
                {
                    if (topPoints.Any(tp1 => tp1.X <= startX))
                    {
                        topPoints.Where(tp => tp.X <= startX).OrderByDescending(tp2 => tp2.X).First().Y = startY;
                    }

                    topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x2 && t.Y == y2));
                    bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x2 && t.Y == y1));
                    topPoints.Add(new Point3D { X = startX, Y = startY });
                    bottomPoints.Add(new Point3D { X = intersectPoint.X, Y = intersectPoint.Y });
                }
                else if (FindIntersection(startX, startY, endX, endY, x2, y1, x2, y2, out intersectPoint))
                {
                    if (topPoints.Any(tp1 => tp1.X <= startX))
                    {
                        topPoints.Where(tp => tp.X <= startX).OrderByDescending(tp2 => tp2.X).First().Y = startY;
                    }

                    // The rake leaves through the right edge: the top-right corner is replaced by
                    // the start point and the crossing.
                    topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x2 && t.Y == y2));
                    topPoints.Add(new Point3D { X = startX, Y = startY });
                    topPoints.Add(new Point3D { X = intersectPoint.X, Y = intersectPoint.Y });
                }
                else if (FindIntersection(startX, startY, endX, endY, x2, y2, x1, y2, out intersectPoint))
                {
                    if (topPoints.Any(tp1 => tp1.X <= startX))
                    {
                        topPoints.Where(tp => tp.X <= startX).OrderByDescending(tp2 => tp2.X).First().Y = startY;
                    }

                    // The rake leaves through the top edge. No corner is removed; the start and
                    // the crossing are added to the top list.
                    topPoints.Add(new Point3D { X = startX, Y = startY });
                    topPoints.Add(new Point3D { X = intersectPoint.X, Y = intersectPoint.Y });
                }
            }
            //right point within rake command way, left point outside
            else if (IsPointInRectangle(x1, y1, x2 - x1, y2 - y1, endX, endY))
            {
                affectedByRake = true;
                var intersectPoint = new Point3D();
                if (FindIntersection(startX, startY, endX, endY, x1, y1, x2, y1, out intersectPoint))
                {
                    // The end is inside and the rake enters through the bottom edge, cutting off
                    // both left-hand corners.
                    topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x1 && t.Y == y2));
                    bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x1 && t.Y == y1));

                    if (topPoints.Any(tp1 => tp1.X >= endX))
                    {
                        // This picks the point with the largest X among those at or right of endX,
                        // while the other branches pick the smallest.
                        topPoints.Where(tp => tp.X >= endX).OrderByDescending(tp2 => tp2.X).First().Y = endY;
                    }

                    topPoints.Add(new Point3D { X = endX, Y = endY });
                    bottomPoints.Add(new Point3D { X = intersectPoint.X, Y = intersectPoint.Y });
                }
                else if (FindIntersection(startX, startY, endX, endY, x1, y2, x1, y1, out intersectPoint))
                {
                    // The rake enters through the left edge, so the top-left corner is replaced.
                    topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x1 && t.Y == y2));

                    if (topPoints.Any(tp1 => tp1.X >= endX))
                    {
                        topPoints.Where(tp => tp.X >= endX).OrderBy(tp2 => tp2.X).First().Y = endY;
                    }

                    topPoints.Add(new Point3D { X = endX, Y = endY });
                    topPoints.Add(new Point3D { X = intersectPoint.X, Y = intersectPoint.Y });
                }
                else if (FindIntersection(startX, startY, endX, endY, x2, y2, x1, y2, out intersectPoint))
                {
                    if (topPoints.Any(tp1 => tp1.X >= endX))
                    {
                        topPoints.Where(tp => tp.X >= endX).OrderBy(tp2 => tp2.X).First().Y = endY;
                    }

                    // The rake enters through the top edge. The end and the crossing join the top
                    // list with no corner removed.
                    topPoints.Add(new Point3D { X = endX, Y = endY });
                    topPoints.Add(new Point3D { X = intersectPoint.X, Y = intersectPoint.Y });
                }
            }
            else
            {
                var intersect1 = new Point3D();
                var intersect2 = new Point3D();

                // Neither end is inside, so two crossings are looked for, starting with the left
                // edge.
                if (FindIntersection(startX, startY, endX, endY, x1, y2, x1, y1, out intersect1))
                {
                    affectedByRake = true;

                    if (FindIntersection(startX, startY, endX, endY, x2, y2, x1, y2, out intersect2))
                    {
                        // Left and top crossings cut off only the top-left corner.
                        topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x1 && t.Y == y2));
                        topPoints.Add(new Point3D { X = intersect1.X, Y = intersect1.Y });
                        topPoints.Add(new Point3D { X = intersect2.X, Y = intersect2.Y });
                    }
                    else if (FindIntersection(startX, startY, endX, endY, x2, y1, x2, y2, out intersect2))
                    {
                        // Left and right crossings span the width, so both top corners are
                        // replaced.
                        topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x1 && t.Y == y2));
                        topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x2 && t.Y == y2));
                        topPoints.Add(new Point3D { X = intersect1.X, Y = intersect1.Y });
                        topPoints.Add(new Point3D { X = intersect2.X, Y = intersect2.Y });
                    }
                    else if (FindIntersection(startX, startY, endX, endY, x1, y1, x2, y1, out intersect2))
                    {
                        // Left and bottom crossings remove everything but the bottom-left corner.
                        bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x2 && t.Y == y1));
                        topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x1 && t.Y == y2));
                        topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x2 && t.Y == y2));
                        topPoints.Add(new Point3D { X = intersect1.X, Y = intersect1.Y });
                        bottomPoints.Add(new Point3D { X = intersect2.X, Y = intersect2.Y });
                    }
                }
                else if (FindIntersection(startX, startY, endX, endY, x2, y2, x1, y2, out intersect1))
                {
                    affectedByRake = true;

                    if (FindIntersection(startX, startY, endX, endY, x2, y1, x2, y2, out intersect2))
                    {
                        // Top and right crossings cut off only the top-right corner.
                        topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x2 && t.Y == y2));
                        topPoints.Add(new Point3D { X = intersect1.X, Y = intersect1.Y });
                        topPoints.Add(new Point3D { X = intersect2.X, Y = intersect2.Y });
                    }
                    else if (FindIntersection(startX, startY, endX, endY, x1, y1, x2, y1, out intersect2))
                    {
                        // Top and bottom crossings split the rectangle. The right-hand corners go
                        // when the top crossing lies left of the bottom one, the reverse of the
                        // bottom-rake rule.
                        if (intersect1.X < intersect2.X)
                        {
                            topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x2 && t.Y == y2));
                            bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x2 && t.Y == y1));
                        }
                        else
                        {
                            topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x1 && t.Y == y2));
                            bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x1 && t.Y == y1));
                        }

                        topPoints.Add(new Point3D { X = intersect1.X, Y = intersect1.Y });
                        bottomPoints.Add(new Point3D { X = intersect2.X, Y = intersect2.Y });
                    }
                }
                else if (FindIntersection(startX, startY, endX, endY, x1, y1, x2, y1, out intersect1))
                {
                    affectedByRake = true;

                    if (FindIntersection(startX, startY, endX, endY, x2, y1, x2, y2, out intersect2))
                    {
                        // Bottom and right crossings leave only the bottom-right corner.
                        topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x1 && t.Y == y2));
                        topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x2 && t.Y == y2));
                        bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x1 && t.Y == y1));
                        bottomPoints.Add(new Point3D { X = intersect1.X, Y = intersect1.Y });
                        topPoints.Add(new Point3D { X = intersect2.X, Y = intersect2.Y });
                    }
                }
                else if (endX >= x1 && startX <= x2)
                {
                    // There are no crossings but the x ranges overlap, so the rake's height at
                    // both sides is checked against the bottom.
                    var topLeftY = IntersectWithVertical(startX, startY, endX, endY, x1);
                    var topRightY = IntersectWithVertical(startX, startY, endX, endY, x2);

                    // no intersection, so the point is probably outside this top rect
                    if (topLeftY < y1 || topRightY < y1)
                    {
                        // The rake passes below the bottom at one side, so all four corners are
                        // removed for this rake.
                        affectedByRake = true;
                        topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x1 && t.Y == y2));
                        topPoints.Remove(topPoints.FirstOrDefault(t => t.X == x2 && t.Y == y2));
                        bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x1 && t.Y == y1));
                        bottomPoints.Remove(bottomPoints.FirstOrDefault(t => t.X == x2 && t.Y == y1));
                    }
                }
            }

            // Distinct keeps the first of each set of equal points, so the order of the lists is
            // kept.
            var distinctBottom = bottomPoints.Distinct(new Point3DComparer()).ToList();
            var distinctTop = topPoints.Distinct(new Point3DComparer()).ToList();

            bottomPoints.Clear();
            bottomPoints.AddRange(distinctBottom);

            topPoints.Clear();
            topPoints.AddRange(distinctTop);

            return affectedByRake;


        }
        /// <summary>
        /// Walks the points in rising X as a polyline, adding up segment lengths until xLength is
        /// reached. It then returns the point that lies xLength along the path. Example:
        /// (0,0),(3,4),(10,4) with xLength 7: the first segment is 5, the second reaches 12, so the
        /// point is 2 further from (3,4), at (5,4).
        /// </summary>
        public bool FindDotWithLengthOnPoints(IEnumerable<Point3D> points, double xLength, out Point3D target)
        {
            double lengthSum = 0.00;
            // Empty input gives null here, and the loop below does not run, so false is returned.
            Point3D previousPoint = points.OrderBy(p => p.X).FirstOrDefault();
            Point3D point = new Point3D();
            bool foundIt = false;
            for (var i = 1; i < points.Count(); i++)
            {
                // The points are sorted again on every pass, so index i is always the i-th by X.
                point = points.OrderBy(p => p.X).ElementAt(i);

                var xSquare = Math.Pow(point.X - previousPoint.X, 2);
                var ySquare = Math.Pow(point.Y - previousPoint.Y, 2);
                var length = Math.Sqrt(xSquare + ySquare);

                // A strict comparison, so a length that lands exactly on a vertex stops at the
                // segment that ends there.
                if (lengthSum + length < xLength)
                {
                    lengthSum += length;
                }
                else
                {
                    foundIt = true;
                    break;
                }
                previousPoint = point;
            }

            if (foundIt)
            {
                // A flat segment is stepped along X directly; sorting by X makes it run rightward.
                if (point.Y == previousPoint.Y)
                {
                    double lineSegmentX = previousPoint.X + (xLength - lengthSum);
                    double lineSegmentY = previousPoint.Y;
                    target = new Point3D { X = lineSegmentX, Y = lineSegmentY };
                }
                else
                {
                    // A sloped segment is followed along its angle for the remaining length. With
                    // xLength ≤ 0 the first segment is taken, and the result lies at or before the
                    // first point.
                    double angle = Math.Atan2(point.Y - previousPoint.Y, point.X - previousPoint.X);
                    var lineSegmentX = previousPoint.X + Math.Cos(angle) * (xLength - lengthSum);
                    var lineSegmentY = previousPoint.Y + Math.Sin(angle) * (xLength - lengthSum);
                    target = new Point3D { X = lineSegmentX, Y = lineSegmentY };
                }
                return true;
            }

            // Reached when xLength exceeds the total length or fewer than two points are given.
            target = null;
            return false;
        }
        /// <summary>
        /// Total length of the polyline through the points in rising X. Example: (0,0),(3,4),(6,0)
        /// gives 5 + 5 = 10.
        /// </summary>
        public double FindLengthForPoints(IEnumerable<Point3D> points)
        {
            double lengthSum = 0.00;
            // Zero or one point has no length. This also keeps the ElementAt loop from running on
            // an empty sequence.
            if (points.Count() < 2)
            {
                return 0;
            }

            // Only X and Y are read, so Z differences do not add to the length.
            Point2D previousPoint = points.OrderBy(p => p.X).FirstOrDefault();

            for (var i = 1; i < points.Count(); i++)
            {
                Point2D point = points.OrderBy(p => p.X).ElementAt(i);
                var xSquare = Math.Pow(point.X - previousPoint.X, 2);
                var ySquare = Math.Pow(point.Y - previousPoint.Y, 2);
                var length = Math.Sqrt(xSquare + ySquare);

                lengthSum += length;
                previousPoint = point;
            }

            return lengthSum;
        }
        /// <summary>
        /// Measures the cut length along the bottom line. The leftmost and rightmost top points are
        /// projected at right angles onto the line through the outer bottom points, and the bottom
        /// span is extended outward to any projection beyond it. Example: bottom (0,0)-(100,0), top
        /// (-10,50)-(90,50): the left projection (-10,0) lies outside, so the span runs from -10 to
        /// 100 and the length is 110.
        /// </summary>
        public double CalculateLengthForCuts(IEnumerable<Point3D> bottomPoints, IEnumerable<Point3D> topPoints)
        {
            // OrderBy is lazy, so each First and Last below sorts again. An empty sequence makes
            // First throw.
            bottomPoints = bottomPoints.OrderBy(bp => bp.X);
            topPoints = topPoints.OrderBy(tp => tp.X);

            var p3dBottomLex = bottomPoints.First().X;
            var p3dBottomLey = bottomPoints.First().Y;
            var p3dBottomRex = bottomPoints.Last().X;
            var p3dBottomRey = bottomPoints.Last().Y;
            // The bottom line is written as b_y·x + a_x·y + c = 0, with b_y = Ly − Ry and a_x = Rx
            // − Lx.
            var b_y = p3dBottomLey - p3dBottomRey;
            var a_x = p3dBottomRex - p3dBottomLex;
            var c = (p3dBottomLex - p3dBottomRex) * p3dBottomLey + (p3dBottomRey - p3dBottomLey) * p3dBottomLex;

            var p3dTopLex = topPoints.First().X;
            var p3dTopLey = topPoints.First().Y;
            var p3dTopRex = topPoints.Last().X;
            var p3dTopRey = topPoints.Last().Y;

            // Foot-of-perpendicular formula for that line. When both bottom ends coincide the
            // denominator is 0 and the results are NaN.
            double intersectTopLex = (a_x * (a_x * p3dTopLex - b_y * p3dTopLey) - b_y * c) / (b_y * b_y + a_x * a_x);
            double intersectTopLey = (b_y * (-a_x * p3dTopLex + b_y * p3dTopLey) - a_x * c) / (b_y * b_y + a_x * a_x);

            double intersectTopRex = (a_x * (a_x * p3dTopRex - b_y * p3dTopRey) - b_y * c) / (b_y * b_y + a_x * a_x);
            double intersectTopRey = (b_y * (-a_x * p3dTopRex + b_y * p3dTopRey) - a_x * c) / (b_y * b_y + a_x * a_x);

            List<Point3D> newPoints = new List<Point3D>();

            // The left end is whichever lies further left: the projected top-left point or the
            // bottom-left point.
            if (intersectTopLex < p3dBottomLex)
            {
                newPoints.Add(new Point3D { X = intersectTopLex, Y = intersectTopLey });
            }
            else
            {
                newPoints.Add(new Point3D { X = p3dBottomLex, Y = p3dBottomLey });
            }

            // Likewise the right end is whichever lies further right.
            if (intersectTopRex > p3dBottomRex)
            {
                newPoints.Add(new Point3D { X = intersectTopRex, Y = intersectTopRey });
            }
            else
            {
                newPoints.Add(new Point3D { X = p3dBottomRex, Y = p3dBottomRey });
            }

            // The two chosen points are measured as a single straight segment.
            return FindLengthForPoints(newPoints);
        }
    }
}
