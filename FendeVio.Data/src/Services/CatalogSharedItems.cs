/*
 * Keeps one vendor's catalog in memory as five lists, which LoadCatalog fills from the API client.
 * The getters return the stored list objects themselves, so callers share every later add or
 * remove. The add and remove methods edit these lists in place and send nothing back to the API.
 * Until LoadCatalog runs, each list is empty.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Data.Services
{
    public class CatalogSharedItems : ICatalogSharedItems
    {
        private List<Part> _parts { get; set; } = new List<Part>();
        private List<FramingSystem> _framingSystems { get; set; } = new List<FramingSystem>();
        private List<DoorFrame> _doorFrames { get; set; } = new List<DoorFrame>();
        private List<DoorLeaf> _doorLeaves { get; set; } = new List<DoorLeaf>();
        public List<Entrance> _entrances { get; set; } = new List<Entrance>();
        private readonly IApiClient apiClient = null;

        public CatalogSharedItems(IApiClient apiClient)
        {
            this.apiClient = apiClient;
        }

        /// <summary>
        /// The fetches run one after another, each replacing its field. If one throws, the lists
        /// before it are already replaced and the rest keep their old contents.
        /// </summary>
        public async Task LoadCatalog(string vendorId)
        {
            _parts = await apiClient.Parts.GetAllByVendorIdAsync(vendorId);
            _framingSystems = await apiClient.FramingSystems.GetAllByVendorIdAsync(vendorId);
            _doorFrames = await apiClient.DoorFrames.GetAllByVendorIdAsync(vendorId);
            _doorLeaves = await apiClient.DoorLeaves.GetAllByVendorIdAsync(vendorId);
            _entrances = await apiClient.Entrances.GetAllByVendorIdAsync(vendorId);
        }

        public List<DoorFrame> GetDoorFrames()
        {
            return _doorFrames;
        }

        public List<DoorLeaf> GetDoorLeaves()
        {
            return _doorLeaves;
        }

        public List<Entrance> GetEntrances()
        {
            return _entrances;
        }

        public List<FramingSystem> GetFramingSystems()
        {
            return _framingSystems;
        }

        public List<Part> GetParts()
        {
            return _parts;
        }

        public void RemoveEntrance(Entrance entrance)
        {
            if (entrance != null)
            {
                // Matching is by Id, so every entry with that Id is removed, even if it is a
                // different object instance.
                _entrances.RemoveAll(e => e.Id == entrance.Id);
            }
        }

        public void AddEntrance(Entrance entrance)
        {
            _entrances.Add(entrance);
        }

        public int RemoveFramingSystem(FramingSystem framingSystem)
        {
            // The index is taken before removal so the item can later be put back in the same
            // place. With [A, B, C], removing B returns 1. If no Id matches, Find gives null, and
            // IndexOf then gives -1 unless the list holds a null.
            int index = _framingSystems.IndexOf(_framingSystems.Find(fs => fs.Id == framingSystem.Id));

            _framingSystems.RemoveAll(fs => fs.Id == framingSystem.Id);

            return index;
        }

        public void AddFramingSystem(FramingSystem framingSystem, int position = -1)
        {
            // A position of -1 appends. Any other value goes to Insert, so an index returned by
            // RemoveFramingSystem restores the item's old place.
            if (position == -1)
            {
                _framingSystems.Add(framingSystem);
            }
            else
            {
                _framingSystems.Insert(position, framingSystem);
            }
        }

        public void RemovePart(Part part)
        {
            _parts.RemoveAll(p => p.Id == part.Id);
        }

        public void AddPart(Part part)
        {
            _parts.Add(part);
        }

        public void RemoveDoorFrame(DoorFrame doorFrame)
        {
            // Unlike the Id-based removals, this removes only the first item that Equals the given
            // object.
            _doorFrames.Remove(doorFrame);
        }

        public void AddDoorFrame(DoorFrame doorFrame)
        {
            _doorFrames.Add(doorFrame);
        }

        public void RemoveDoorLeaf(DoorLeaf doorLeaf)
        {
            _doorLeaves.Remove(doorLeaf);
        }

        public void AddDoorLeaf(DoorLeaf doorLeaf)
        {
            _doorLeaves.Add(doorLeaf);
        }
    }
}
