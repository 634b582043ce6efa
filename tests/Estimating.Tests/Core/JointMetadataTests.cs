using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using Xunit;

namespace Estimating.Tests.Core;

/// <summary>
/// The joints, bridges and stop adapters the engine puts in an elevation's metadata (what the
/// joints and stops/adapters tool tabs show), on CoreJobBuilder's three-panel frame without a door:
/// the sill runs the full width under the jambs and mullions, the head and the 30" horizontal run
/// between the verticals, the mullions run to the top.
/// </summary>
public class JointMetadataTests
{
    private static async Task<ElevationMetadata> Process(Job job)
    {
        var (engine, _, _) = CoreJobBuilder.Engine();
        var elevation = new JobDataCache(job).Elevations["e1"];
        await engine.GenerateElevationMetadata(elevation, job.FramingSystems[0], job);
        return elevation.Metadata;
    }

    private static AssemblyPart Part(string number, int quantity) =>
        new AssemblyPart(AssemblyType.PlugPartAssembly) { PartNumber = number, Quantity = quantity };

    [Fact]
    public async Task The_engine_finds_the_joints_and_bridges_of_the_frame_with_their_configurations()
    {
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        var system = job.FramingSystems[0];
        // Intermediate horizontals against intermediate verticals (mullions), and any member at the
        // opening edge, by the generic selections the framing system editor offers.
        var horizontalToMullion = new JointConfiguration
        {
            JointAssemblySelections = { "All Intermediate Horizontals" }, MeetAssemblySelections = { "All Intermediate Verticals" },
            PerJointParts = { Part("SCREW", 2) }, BridgeParts = { Part("BRIDGE", 1) }
        };
        var atEdge = new JointConfiguration
        {
            JointAssemblySelections = { "Any" }, MeetAssemblySelections = { "All Opening Edges" },
            PlugParts = { Part("PLUG", 1) }
        };
        system.JointAssemblies.Add(horizontalToMullion);
        system.JointAssemblies.Add(atEdge);

        var metadata = await Process(job);

        // Sill ends, the outer head ends and the mullion tops are at the opening edge; the head and
        // horizontal pieces meet the verticals at both ends (but the horizontal's left end at the
        // left jamb: the first panel has none). Vertical ends on the sill and under the head are
        // no joints unless the system includes them.
        Assert.Equal(8, metadata.Joints.Count(j => j.JointType == JointType.MemberToMember));
        Assert.Equal(6, metadata.EdgeJointCount);
        Assert.Equal(0, metadata.ReceptorJointCount);
        // The engine works on a copy of the job, so configurations are told apart by their selections.
        Assert.All(metadata.Joints.Where(j => j.JointType == JointType.Edge), j => Assert.Equal("PLUG", j.JointAssembly.PlugParts.Single().PartNumber));
        Assert.All(metadata.Joints.Where(j => j.JoinAssemblyId == "Head" && j.MeetEndAssemblyId == "Vertical"), j => Assert.Null(j.JointAssembly));
        // The labor count stays the engine's own.
        Assert.Equal(12, metadata.JointCount);

        // The horizontal's pieces in panels 2 and 3 meet the second mullion from both sides: a bridge.
        var rightEnd = Assert.Single(metadata.Joints, j => j.JoinAssemblyId == "ExtentionMember" && j.Side == Side.Right && j.CenterOfJoint.X.AreClose(78.75));
        Assert.Equal(JointType.MemberToMember, rightEnd.JointType);
        Assert.Equal(new[] { "All Intermediate Horizontals" }, rightEnd.JointAssembly.JointAssemblySelections);
        Assert.Equal(30.875, rightEnd.CenterOfJoint.Y, 3);
        Assert.Equal(2, rightEnd.EdgePath.Vertices.Length);
        Assert.True(rightEnd.IsBridged);

        Assert.Equal(3, metadata.BridgeCount);
        var bridge = Assert.Single(metadata.Bridges, b => b.Joints.Contains(rightEnd));
        var leftEnd = bridge.Joints.Last();
        Assert.Equal(Side.Left, leftEnd.Side);
        Assert.Equal(80.5, leftEnd.CenterOfJoint.X, 3);
        Assert.True(leftEnd.IsBridged);
        Assert.Equal(79.625, bridge.CenterOfBridge!.X, 3);
        // Both joints share the configuration, so its bridge part is listed once.
        var bridgePart = Assert.Single(bridge.BridgeParts);
        Assert.Equal("BRIDGE", bridgePart.PartNumber);

        // The horizontal's left end at the first mullion has nothing across it; its right end at
        // the right jamb is no mullion joint.
        Assert.False(metadata.Joints.Single(j => j.JoinAssemblyId == "ExtentionMember" && j.CenterOfJoint.X.AreClose(41.125)).IsBridged);
        Assert.Null(metadata.Joints.Single(j => j.JoinAssemblyId == "ExtentionMember" && j.MeetEndAssemblyId == "RightJamb").JointAssembly);
    }

    [Fact]
    public async Task The_editors_generic_joint_choices_match_the_members_the_framing_system_and_door_frame_store()
    {
        var job = CoreJobBuilder.BuildJob();
        var system = job.FramingSystems[0];
        system.HasContinuousHead = true;
        system.Assemblies.Add(CoreJobBuilder.Assembly(AssemblyType.ContinuousHead, "R900", 1.75));
        // The editor's group choices, told apart by their part.
        foreach (var (join, meet, part) in new[] { ("Any", "All Door Jambs", "DOOR"), ("All Vertical", "Head Receptors", "RECEPTOR"), ("All Horizontal", "All Vertical", "MULLION") })
            system.JointAssemblies.Add(new JointConfiguration { JointAssemblySelections = { join }, MeetAssemblySelections = { meet }, PerJointParts = { Part(part, 1) } });

        var joints = (await Process(job)).Joints;
        string PartOf(string join, string meet) =>
            joints.First(j => j.JoinAssemblyId == join && j.MeetEndAssemblyId == meet).JointAssembly?.PerJointParts.Single().PartNumber;

        // The head, sill and horizontal at the door frame's jamb, and its header between its jambs.
        Assert.All(new[] { "Head", "Sill", "ExtentionMember" }, h => Assert.Equal("DOOR", PartOf(h, "RightDoorJamb")));
        Assert.Equal("DOOR", PartOf("DoorHeader", "LeftDoorJamb"));
        // The mullion under the head receptor (a door jamb is no framing-system vertical).
        Assert.Equal("RECEPTOR", PartOf("Vertical", "ContinuousHead"));
        Assert.Null(PartOf("RightDoorJamb", "ContinuousHead"));
        // The horizontal at the mullion and at the wall jamb.
        Assert.Equal(("MULLION", "MULLION"), (PartOf("ExtentionMember", "Vertical"), PartOf("ExtentionMember", "RightJamb")));
    }

    [Fact]
    public async Task Vertical_joints_at_sill_and_head_come_with_the_framing_system_setting()
    {
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        job.FramingSystems[0].IncludeVerticalJointsAtSillAndHead = true;

        var metadata = await Process(job);

        // Each of the four verticals stands on the sill; the two jambs run up to the head.
        var onSill = metadata.Joints.Where(j => j.MeetEndAssemblyId == "Sill").ToList();
        Assert.Equal(4, onSill.Count);
        Assert.All(onSill, j => Assert.Equal(Side.Bottom, j.Side));
        Assert.Equal(2, metadata.Joints.Count(j => j.MeetEndAssemblyId == "Head" && j.Side == Side.Top));
        Assert.Equal(14, metadata.Joints.Count(j => j.JointType == JointType.MemberToMember));
    }

    [Fact]
    public async Task Stop_adapter_commands_put_their_option_and_stops_on_the_lites_the_narrowest_winning()
    {
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        var system = job.FramingSystems[0];
        foreach (var id in new[] { "stop1", "stop2" })
        {
            var stop = (FramingSystemAssembly)AssemblyFactory.Create(AssemblyType.StopAssembly);
            stop.Id = id;
            stop.Name = id;
            stop.Profile = 0.5;
            system.Assemblies.Add(stop);
        }
        var lite = (await Process(job)).Lites.First(l => !l.IsDoorLeafLite);

        var everywhere = new StopAdapterOption("Stops", "stop1", "stop1", "stop1", "stop1", ContinuousType.Vertical, StopAdapterType.Stop);
        var one = new StopAdapterOption("Left adapter", "stop2", null, null, null, ContinuousType.Horizontal, StopAdapterType.Stop);
        var elevation = job.Elevations[0];
        // The lite's own command comes first, so the order of the commands does not decide.
        elevation.Commands.Add(new StopAdapterCommand(lite.RowIndex, lite.PanelNumbers.First(), null, one));
        elevation.Commands.Add(new StopAdapterCommand(-1, -1, null, everywhere) { IsAddToElevation = true });

        var metadata = await Process(job);

        var adapted = metadata.Lites.Single(l => l.RowIndex == lite.RowIndex && l.PanelNumbers.First() == lite.PanelNumbers.First());
        Assert.Equal(one.Id, adapted.Stops.StopAdapterOption.Id);
        Assert.Equal("stop2", adapted.Stops.LeftStop.Id);
        // Sides the narrower option leaves open keep the elevation-wide option's stops.
        Assert.Equal("stop1", adapted.Stops.TopStop.Id);
        Assert.Equal(ContinuousType.Horizontal, adapted.Stops.ContinuousType);
        Assert.All(metadata.Lites.Where(l => l != adapted), l =>
        {
            Assert.Equal(everywhere.Id, l.Stops.StopAdapterOption.Id);
            Assert.Equal("stop1", l.Stops.RightStop.Id);
        });
    }
}
