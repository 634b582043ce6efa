/*
 * Holds a job in memory with a cache for each elevation and a lookup of parts by part number, and
 * keeps both in step with the job's own lists as elevations, framing systems, entrances, parts,
 * cut-list changes and final adjustments are added, replaced or removed. The constructor builds
 * both dictionaries from the job; methods that touch elevations or parts write to the job list and
 * the matching dictionary together. Removing or replacing an elevation also drops its job-level
 * misc-part lines and empties the stock list if any stock cut came from it. Entrance parts must
 * already be in the job before the entrance is added, and edits to an entrance mark the elevations
 * that use it as dirty.
 */
using FramingSystemComponent = FendeVio.Models.Assemblies.FramingSystemAssembly;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Metadata;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;

namespace FendeVio.Core.Processing
{
    public class JobDataCache
    {
        /// <summary>
        /// One cache per elevation, keyed by elevation Id; it mirrors Model.Elevations, so each
        /// add, remove and replace updates both.
        /// </summary>
        private Dictionary<string, ElevationDataCache> _elevations;
        /// <summary>
        /// Keyed by PartNumber, so at most one part per number; ToDictionary in the constructor
        /// throws if the job holds two parts with the same number.
        /// </summary>
        private Dictionary<string, Part> _partsByPartNumber;

        public List<ExpandedMiscPartListItem> ExpandedMiscPartList { get; set; } = new List<ExpandedMiscPartListItem>();

        public JobDataCache(Job job)
        {
            this.Model = job;
            // ToDictionary throws on duplicate elevation Ids, so a job must reach this cache with
            // unique elevation Ids.
            _elevations = job.Elevations.Select(e => new ElevationDataCache(e)).ToDictionary(e => e.ElevationId);
            _partsByPartNumber = job.Parts.ToDictionary(p => p.PartNumber);
        }

        public Job Model { get; }
        public string JobId { get { return Model.Id; } }
        public IReadOnlyDictionary<string, ElevationDataCache> Elevations { get { return _elevations; } }
        public IReadOnlyDictionary<string, Part> PartsByPartNumber { get { return _partsByPartNumber; } }
        public List<StockListItem> StockList { get; set; }
        public List<MiscPartListItem> MiscPartList { get; set; }
        public IReadOnlyList<Entrance> Entrances { get { return Model.Entrances; } }


        /// <summary>
        /// Adds an elevation together with its framing system and the parts that frame references.
        /// AddFramingSystem runs before the elevation is added, so an empty or duplicate frame Id
        /// stops the call before the elevation reaches the job.
        /// </summary>
        public void AddElevation(Elevation elevation, FramingSystem framingSystem, IEnumerable<Part> parts)
        {
            if (elevation == null)
                throw new ArgumentNullException(nameof(elevation));
            if (framingSystem == null)
                throw new ArgumentNullException(nameof(framingSystem));
            if (parts == null)
                throw new ArgumentNullException(nameof(parts));

            // Links the elevation to the frame it arrives with, overwriting any FrameId it already
            // had.
            elevation.FrameId = framingSystem.Id;
            AddFramingSystem(framingSystem, parts);
            Model.Elevations.Add(elevation);
            _elevations.Add(elevation.Id, new ElevationDataCache(elevation));
        }

        /// <summary>
        /// Appends the assembly to the framing system of the given elevation. The assembly lands on
        /// the shared frame, so every elevation with the same FrameId sees it.
        /// </summary>
        public void AddAssembly(Elevation elevation, FramingSystemComponent assembly)
        {
            if(elevation == null)
                throw new ArgumentNullException(nameof(elevation));

            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));

            // Matched by Id rather than by reference, so a different instance of the same
            // elevation works.
            var currentElevation = Model.Elevations.Where(x => x.Id == elevation.Id).FirstOrDefault();
            if (currentElevation == null)
                throw new ArgumentNullException(nameof(currentElevation));

            var currentFrame =  Model.FramingSystems.Where(x => x.Id == currentElevation.FrameId).FirstOrDefault();

            currentFrame.Assemblies.Add(assembly);
        }

        public void AddElevation(Elevation elevation)
        {
            if (elevation == null)
                throw new ArgumentNullException(nameof(elevation));

            if (elevation.Id == string.Empty)
                throw new ArgumentException("Cannot add an Elevation to a JobDataCache with an Empty Id");

            // Punch openings may be added without a frame; any other elevation must reference the
            // Id of a framing system already in the job.
            if (!Model.FramingSystems.Any(fs => fs.Id == elevation.FrameId) && !elevation.IsPunchOpening)
                throw new InvalidOperationException("The frame referenced by the elevation does not appear to exist in the job. If you meant to add the frame as well, use the overload  JobDataCache#AddElevation(Elevation, FramingSystem, IEnumerable<Part>).");

            Model.Elevations.Add(elevation);
            _elevations.Add(elevation.Id, new ElevationDataCache(elevation));
        }

        public void AddFramingSystem(FramingSystem framingSystem, IEnumerable<Part> partsReferencedByFrame)
        {
            if (framingSystem.Id == string.Empty)
                throw new ArgumentException("Cannot add a FramingSystem to a JobDataCache with an Empty Id");

            // Frame Ids are unique within the job; this check runs before any parts are added.
            if (Model.FramingSystems.Any(f => f.Id == framingSystem.Id))
                throw new InvalidOperationException("Cannot add the framing system to the JobDataCache because it already exists in the job.");

            // Every part the frame references is put in the job first; parts already present, by
            // Part equality, are skipped.
            foreach (var part in partsReferencedByFrame)
            {
                EnsurePartIsInJob(part);
            }

            Model.FramingSystems.Add(framingSystem);
        }

        public void AddEntrance(Entrance entrance)
        {
            if (entrance.Id == String.Empty)
                throw new ArgumentException("Cannot add a Entrance to a JobDataCache with an empty Id");
            if (Model.Entrances.Any(e => e.Id == entrance.Id))
                throw new InvalidOperationException("Entrance cannot be added to the job because it already exists in the job.");

            // The door frame is always checked and leaf 1 only when present. Unlike
            // AddFramingSystem, this adds no parts: each referenced part number must already be in
            // the lookup.
            VerifyAllPartsExistInJob(entrance.DoorFrame);
            if (entrance.DoorLeaf1 != null)
                VerifyAllPartsExistInJob(entrance.DoorLeaf1);

            Model.Entrances.Add(entrance);
        }

        /// <summary>
        /// Throws on the first referenced part number missing from the lookup, naming the runtime
        /// type of the system in the message.
        /// </summary>
        private void VerifyAllPartsExistInJob(ISystemOfParts system)
        {
            foreach (var part in system.GetReferencedPartNumbers())
            {
                if (PartsByPartNumber.ContainsKey(part) == false)
                    throw new InvalidOperationException("All referenced parts must be added before adding the " + system.GetType().Name + " to the job.");
            }
        }

        /// <summary>
        /// The cache entry is removed before the job list is searched; Dictionary.Remove returns
        /// false for an unknown Id, and the missing job entry then throws.
        /// </summary>
        public void RemoveElevation(string elevationId)
        {
            if (elevationId == null)
                throw new ArgumentNullException(nameof(elevationId));
            // remove all elevation data
            _elevations.Remove(elevationId);
            var index = Model.Elevations.FindIndex(e => e.Id == elevationId);
            if (index == -1)
                throw new Exception("Attempted to delete elevation with Id '" + elevationId + "' but it was not found in the job");
            Model.Elevations.RemoveAt(index);

            // remove all generated elevation data
            ExpandedMiscPartList.RemoveAll(x => x.ElevationId == elevationId);

            // remove elevation data from any lists or collections that are generated at the job level when
            // this method is called - this prevents inconsistencies when the job is saved.
            MiscPartList?.RemoveAll(x => x.ElevationId == elevationId);
            // The stock list is emptied as a whole, not filtered. For example, with two stock
            // items where only one holds a cut from the removed elevation, both are dropped; if
            // none does, the list stays as it is.
            if (StockList != null && StockList.Any(x => x.Cuts.Any(c => c.ElevationId == elevationId)))
            {
                StockList.Clear();
            }
        }

        /// <summary>
        /// Puts <paramref name="elevation"/> in the place of the job's elevation with the same Id,
        /// with a new cache entry; what was generated for the old one is dropped as in
        /// <see cref="RemoveElevation"/>, so the elevation is processed again.
        /// </summary>
        public void ReplaceElevation(Elevation elevation)
        {
            if (elevation == null)
                throw new ArgumentNullException(nameof(elevation));

            // The replacement keeps the old elevation's index, so the order of the job's
            // elevations is preserved.
            var index = Model.Elevations.FindIndex(e => e.Id == elevation.Id);
            if (index == -1)
                throw new InvalidOperationException("Attempted to replace elevation with Id '" + elevation.Id + "' but it was not found in the job");

            if (!Model.FramingSystems.Any(fs => fs.Id == elevation.FrameId) && !elevation.IsPunchOpening)
                throw new InvalidOperationException("The frame referenced by the elevation does not appear to exist in the job.");

            Model.Elevations[index] = elevation;
            // The indexer overwrites the old entry with a fresh cache, dropping its metadata,
            // generated lists, labor results and joints.
            _elevations[elevation.Id] = new ElevationDataCache(elevation);

            // The same cleanup of generated job-level data as in RemoveElevation.
            ExpandedMiscPartList.RemoveAll(x => x.ElevationId == elevation.Id);
            MiscPartList?.RemoveAll(x => x.ElevationId == elevation.Id);
            if (StockList != null && StockList.Any(x => x.Cuts.Any(c => c.ElevationId == elevation.Id)))
            {
                StockList.Clear();
            }
        }

        /// <summary>
        /// Upserts a cut-list change by Key: the first change with the same Key is removed and a
        /// deep copy is appended. Later edits to the caller's item therefore don't reach the job,
        /// and an updated change moves to the end of the list.
        /// </summary>
        public void AddOrUpdateCutListItemChanges(CutListModification item)
        {
            var changeToRemove = Model.CutListModifications.FirstOrDefault(cli => cli.Key == item.Key);
            if (changeToRemove != null)
                Model.CutListModifications.Remove(changeToRemove);

            Model.CutListModifications.Add(item.DeepCopy());
        }

        /// <summary>
        /// A null Id means a new adjustment and a set Id means an update; zero quantity is
        /// rejected, but a negative quantity is accepted.
        /// </summary>
        public void AddOrUpdateFinalPartAdjustment(MiscPartListItem mp, Part part)
        {
            if (mp.PartId == null)
                throw new InvalidOperationException("Cannot add a MiscPartListItem without a PartId");
            if (mp.Quantity == 0)
                throw new InvalidOperationException("Cannot add a MiscPartListItem with a Quantity of 0");


            // New adjustment: an Id is generated, the part is added to the job if its number is
            // unknown, and mp itself rather than a copy is stored, so the caller's object now
            // carries the new Id.
            if (mp.Id == null)
            {
                mp.Id = ObjectId.GenerateNewId().ToString();
                // The part argument is used only when the misc item's PartNumber is not yet in the
                // lookup.
                if (!_partsByPartNumber.ContainsKey(mp.PartNumber))
                {
                    EnsurePartIsInJob(part);
                }
                mp.Id = ObjectId.GenerateNewId().ToString();
                Model.FinalPartAdjustments.Add(mp);
            }
            else
            {
                // Update: only the Quantity is copied onto the stored adjustment; other fields of
                // mp are ignored.
                var item = Model.FinalPartAdjustments.FirstOrDefault(fpa => fpa.Id == mp.Id);
                if (item == null)
                    throw new InvalidOperationException("A MiscPartListItem with the given Id was not found in FinalPartAdjustments. If you were trying to add a new adjustment, the Id should be null.");
                item.Quantity = mp.Quantity;
            }
        }

        /// <summary>
        /// If the part isn't already in the job, adds it and adds it to the job's lookup
        /// of parts. Returns true if a part was added.
        /// </summary>
        public bool EnsurePartIsInJob(Part part)
        {
            // Contains uses Part equality while the lookup uses PartNumber. An equal-numbered but
            // unequal part makes the dictionary Add throw before Model.Parts is changed.
            if (!Model.Parts.Contains(part))
            {
                _partsByPartNumber.Add(part.PartNumber, part);
                Model.Parts.Add(part);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes every adjustment with this Id and returns true if at least one was removed.
        /// </summary>
        public bool RemoveFinalPartAdjustment(string id)
        {
            return this.Model.FinalPartAdjustments.RemoveAll(a => a.Id == id) > 0;
        }

        public void UpdatePart(Part part)
        {
            if (part == null)
                throw new ArgumentNullException(nameof(part));
            Part oldPart;
            // The part must already exist under the same number and Id. Both the lookup and
            // Model.Parts are updated to the new instance.
            PartsByPartNumber.TryGetValue(part.PartNumber, out oldPart);
            if (oldPart == null)
                throw new InvalidOperationException("Cannot update the part '" + part.PartNumber + "' because it is not already defined in the job.");
            if (oldPart.Id != part.Id)
                throw new ArgumentException("Cannot update the part '" + part.PartNumber + "' because the updated part and the job part do not have the same Id.");
            _partsByPartNumber[part.PartNumber] = part;
            // IndexOf uses Part equality; if the old instance is not found in Model.Parts, only
            // the lookup is changed.
            var partIndex = Model.Parts.IndexOf(oldPart);
            if (partIndex >= 0)
                Model.Parts[partIndex] = part;
        }

        /// <summary>
        /// Replaces the entrance's door frame, resizes leaf 1's opening to the new frame's width
        /// and height, then marks the dependent elevations dirty.
        /// </summary>
        public void UpdateEntranceDoorFrame(string entranceId, DoorFrame editedDoorFrame)
        {
            var entrance = Entrances.FirstOrDefault(e => e.Id == entranceId);
            if (entrance == null)
                throw new InvalidOperationException("The entrance id did not match any entrance definition in the job.");

            // The new frame's parts are not checked against the job here, as they are in
            // AddEntrance.
            entrance.DoorFrame = editedDoorFrame;

            var doorLeaf1 = entrance.DoorLeaf1;
            if(doorLeaf1 != null)
            {
                doorLeaf1.OpeningWidth = editedDoorFrame.Width;
                doorLeaf1.OpeningHeight = editedDoorFrame.Height;
            }

            // tag any dependent elevations are dirty
            foreach (var elevation in Model.Elevations)
            {
                // An elevation is marked dirty when any of its commands is an EntranceCommand for
                // this entrance; other elevations keep their IsDirty value, which is never cleared
                // here.
                if (elevation.Commands.Any(c =>
                {
                    var entranceCommand = c as EntranceCommand;
                    return entranceCommand != null && entranceCommand.EntranceId == entranceId;
                }))
                {
                    elevation.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Replaces leaf 1 as given, including with null; its opening size is not set from the door
        /// frame here, as it is in UpdateEntranceDoorFrame.
        /// </summary>
        public void UpdateEntranceDoorLeaf(string entranceId, DoorLeaf editedDoorLeaf)
        {
            var entrance = Entrances.FirstOrDefault(e => e.Id == entranceId);
            if (entrance == null)
                throw new InvalidOperationException("The entrance id did not match any entrance definition in the job.");

            entrance.DoorLeaf1 = editedDoorLeaf;

            // tag any dependent elevations are dirty
            foreach (var elevation in Model.Elevations)
            {
                // The same dependency test as in UpdateEntranceDoorFrame: only elevations with an
                // EntranceCommand for this entrance are marked dirty.
                if (elevation.Commands.Any(c =>
                {
                    var entranceCommand = c as EntranceCommand;
                    return entranceCommand != null && entranceCommand.EntranceId == entranceId;
                }))
                {
                    elevation.IsDirty = true;
                }
            }
        }
    }
}
