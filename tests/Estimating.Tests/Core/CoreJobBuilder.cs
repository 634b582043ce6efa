/*
 * Builds the fixed job that every engine and export test starts from, and wires a processing
 * engine the way the application does but with logging discarded. BuildJob puts together the
 * framing system, the elevation and its commands, the finish, and one 288" part per part number.
 * When a door is requested, it comes from Entrance, whose frame members come from
 * DoorFrameAssembly. Assembly and LeafAssembly give each member a single part of quantity 1,
 * created through the shared assembly factories. Engine returns its event aggregator and error
 * list next to the engine so tests can inspect what processing reported.
 */
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using Prism.Events;

namespace Estimating.Tests.Core;

/// <summary>
/// Builds the job the engine tests work on: a storefront framing system (jambs, mullions, head,
/// sill and intermediate horizontal, each cut from a part), one elevation 120" x 100" of three
/// panels with a horizontal at 30" and a door in the first panel.
/// </summary>
internal static class CoreJobBuilder
{
    /// <summary>
    /// These part numbers are shared by the builder and the tests' assertions, and each also names
    /// a part added to the job, so renaming one changes the exported rows.
    /// </summary>
    public const string Mullion = "M100";
    public const string Head = "H200";
    public const string Sill = "S300";
    public const string Horizontal = "I400";
    public const string Jamb = "J500";

    public static Job BuildJob(bool withDoor = true, bool withHorizontal = true)
    {
        // Every member uses the system's 1.75 profile and the glass bites are 0.5 on both axes;
        // the id fs1 is what the elevation's FrameId points at.
        var system = new FramingSystem { Id = "fs1", Description = "Storefront 451", Profile = 1.75, DefaultHorizontalGlassBite = 0.5, DefaultVerticalGlassBite = 0.5 };
        system.Assemblies.Add(Assembly(AssemblyType.LeftJamb, Jamb, 1.75));
        system.Assemblies.Add(Assembly(AssemblyType.Vertical, Mullion, 1.75));
        system.Assemblies.Add(Assembly(AssemblyType.RightJamb, Jamb, 1.75));
        system.Assemblies.Add(Assembly(AssemblyType.Head, Head, 1.75));
        system.Assemblies.Add(Assembly(AssemblyType.Sill, Sill, 1.75));
        system.Assemblies.Add(Assembly(AssemblyType.ExtentionMember, Horizontal, 1.75));

        var elevation = new Elevation
        {
            Id = "e1", Name = "E1", Code = "A", Quantity = 1, NumberOfPanels = 3,
            OriginalWidth = 120, OriginalHeight = 100, FrameId = system.Id,
            ElevationType = ElevationTypesEnum.Storefront,
            CaulkJoints = new QuartetValue<double?>(0, 0, 0, 0)
        };
        // The horizontal spans panels 2 and 3 only, not panel 1 where the door goes; without it
        // the job has no intermediate horizontal cuts.
        if (withHorizontal)
        {
            elevation.Commands.Add(new HorizontalCommand { Panels = new[] { 2, 3 }, Y = 30 });
        }

        var job = new Job { Id = "j1", Name = "Lobby", SawBladeThickness = 0.125 };
        // The entrance and the command that places it are added together, because the command
        // finds the entrance by the id en1 that Entrance sets.
        if (withDoor)
        {
            job.Entrances.Add(Entrance());
            elevation.Commands.Add(new EntranceCommand { EntranceId = "en1", Code = "D1", StartPanel = 1, EndPanel = 1 });
        }
        job.Finish = new Finish("f1", "v1", "Clear Anodized");
        job.FramingSystems.Add(system);
        job.Elevations.Add(elevation);
        // Every part, the door parts included, is an optimized 288" bar whether or not the door is
        // built, so both jobs have the same part list.
        foreach (var number in new[] { Mullion, Head, Sill, Horizontal, Jamb, DoorJamb, DoorHead })
        {
            job.Parts.Add(new Part(number, "v1") { DisplayPartNumber = number, Description = number + " extrusion", Handling = PartHandling.Optimize, Length = 288 });
        }
        return job;
    }

    public const string DoorJamb = "DJ600";
    public const string DoorHead = "DH700";
    public const string Stile = "ST800";

    public static Entrance Entrance()
    {
        // This is a 36 x 84 left-hand frame without a transom, paired with a left-hand leaf of the
        // same opening; the validator test relies on this pair being orderable as built.
        var frame = new DoorFrame("3'0 x 7'0 single") { Id = "df1", Width = 36, Height = 84, DefaultProfile = 1.75, Hand = Hand.Left, FrameType = DoorFrameType.FrameWithoutTransomHeader };
        frame.Assemblies.Add(DoorFrameAssembly(AssemblyType.LeftDoorJamb, DoorJamb));
        frame.Assemblies.Add(DoorFrameAssembly(AssemblyType.RightDoorJamb, DoorJamb));
        frame.Assemblies.Add(DoorFrameAssembly(AssemblyType.DoorHeader, DoorHead));
        var leaf = new DoorLeaf { Id = "dl1", Description = "Medium stile", Hand = Hand.Left, DefaultProfile = 3.5, OpeningWidth = 36, OpeningHeight = 84 };
        return new Entrance { Id = "en1", Description = "Front door", DoorFrame = frame, DoorFrameId = frame.Id, DoorLeaf1 = leaf, DoorLeaf1Id = leaf.Id };
    }

    private static DoorFrameAssembly DoorFrameAssembly(AssemblyType type, string partNumber)
    {
        // The cast throws InvalidCastException if the factory's object for this type is not a door
        // frame assembly; the type name serves as both the id and the name.
        var assembly = (DoorFrameAssembly)AssemblyFactory.Create(type);
        assembly.Id = type.ToString();
        assembly.Name = type.ToString();
        assembly.Profile = 1.75;
        var part = AssemblyPartFactory.Create(type);
        part.PartNumber = partNumber;
        part.Quantity = 1;
        part.Member = MemberType.B;
        assembly.AssemblyParts = new List<AssemblyPart> { part };
        return assembly;
    }

    /// <summary>A member of a door leaf as the leaf editor stores it: one part, the leaf's 3.5" profile.</summary>
    public static DoorLeafAssembly LeafAssembly(AssemblyType type, string partNumber)
    {
        var assembly = (DoorLeafAssembly)AssemblyFactory.Create(type);
        assembly.Name = type.ToString();
        assembly.Profile = 3.5;
        var part = AssemblyPartFactory.Create(type);
        part.PartNumber = partNumber;
        part.Quantity = 1;
        assembly.AssemblyParts = new List<AssemblyPart> { part };
        return assembly;
    }

    /// <summary>A member of the framing system as its editor stores it: one part, cut as member B.</summary>
    public static FramingSystemAssembly Assembly(AssemblyType type, string partNumber, double profile)
    {
        // The type name becomes the id and the name, and these stay distinct here because each
        // assembly type is added to the system only once.
        var assembly = (FramingSystemAssembly)AssemblyFactory.Create(type);
        assembly.Id = type.ToString();
        assembly.Name = type.ToString();
        assembly.Profile = profile;
        var part = AssemblyPartFactory.Create(type);
        part.PartNumber = partNumber;
        part.Quantity = 1;
        part.Member = MemberType.B;
        assembly.AssemblyParts = new List<AssemblyPart> { part };
        return assembly;
    }

    public static (JobProcessingEngine engine, ErrorListService errors, EventAggregator events) Engine()
    {
        // The engine and the optimizer share one aggregator and one error list, so errors raised
        // by either land in the returned list; the second ErrorListService argument is null.
        var events = new EventAggregator();
        var errors = new ErrorListService(events, null);
        var engine = new JobProcessingEngine(events, errors, new CutListGenerator(errors), new OptimizerService(errors, events), new NullErrorLogger());
        return (engine, errors, events);
    }

    private sealed class NullErrorLogger : IErrorLogger
    {
        /// <summary>
        /// Every member completes at once and records nothing, so a logged exception never reaches
        /// the test.
        /// </summary>
        public Task Catch(Exception e, bool showMessage = true) => Task.CompletedTask;
        public Task Log(Exception e, Dictionary<string, object> data = null) => Task.CompletedTask;
        public void LogSync(Exception e, Dictionary<string, object> data = null) { }
        public void Catch2(Exception e, bool showMessage = true, Dictionary<string, object> data = null) { }
        public Task LogEventForAnalysis(string message, Dictionary<string, object> data = null) => Task.CompletedTask;
    }
}
