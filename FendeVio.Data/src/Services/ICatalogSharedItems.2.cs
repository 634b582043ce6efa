using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Services;

/// <summary>
/// Manages catalog items for SketchAndTakeoffViewModel
/// Deals with the fact that these are shared between jobs and vendors
/// </summary>
public interface ICatalogSharedItems
{
    /// <summary>
    /// Loads the shared catalog for one vendor before the get, add and remove methods are used.
    /// </summary>
    Task LoadCatalog(string vendorId);

    // Parts collection methods
    List<Part> GetParts();
    void RemovePart(Part part);
    void AddPart(Part part);

    // FramingSystem collection methods
    List<FramingSystem> GetFramingSystems();
    /// <summary>
    /// Framing systems are the only items whose removal returns an int and whose add takes a
    /// position.
    /// </summary>
    int RemoveFramingSystem(FramingSystem framingSystem);
    /// <summary>
    /// A position of -1 is the default when no position is given.
    /// </summary>
    void AddFramingSystem(FramingSystem framingSystem, int position = -1);

    // DoorFrame collection methods
    List<DoorFrame> GetDoorFrames();
    void RemoveDoorFrame(DoorFrame doorFrame);
    void AddDoorFrame(DoorFrame doorFrame);

    // DoorLeaf collection methods
    List<DoorLeaf> GetDoorLeaves();
    void RemoveDoorLeaf(DoorLeaf doorLeaf);
    void AddDoorLeaf(DoorLeaf doorLeaf);

    // Entrance collection methods
    List<Entrance> GetEntrances();
    void RemoveEntrance(Entrance entrance);
    void AddEntrance(Entrance entrance);
}
