/*
 * Declares a contract that loads a vendor's catalog asynchronously and then reads and edits five
 * lists: parts, framing systems, door frames, door leaves and entrances. Each list has its own
 * get, remove and add method.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Data.Services
{
    public interface ICatalogSharedItems
    {
        Task LoadCatalog(string vendorId);
        List<Part> GetParts();
        void RemovePart(Part part);
        void AddPart(Part part);
        List<FramingSystem> GetFramingSystems();
        /// <summary>
        /// Framing systems alone return an int on removal and take an optional position, defaulting
        /// to -1, on add.
        /// </summary>
        int RemoveFramingSystem(FramingSystem framingSystem);
        void AddFramingSystem(FramingSystem framingSystem, int position = -1);
        List<DoorFrame> GetDoorFrames();
        void RemoveDoorFrame(DoorFrame doorFrame);
        void AddDoorFrame(DoorFrame doorFrame);
        List<DoorLeaf> GetDoorLeaves();
        void RemoveDoorLeaf(DoorLeaf doorLeaf);
        void AddDoorLeaf(DoorLeaf doorLeaf);
        List<Entrance> GetEntrances();
        void RemoveEntrance(Entrance entrance);
        void AddEntrance(Entrance entrance);
    } // ICatalogSharedItems
} // namespace FendeVio.Data.Services
