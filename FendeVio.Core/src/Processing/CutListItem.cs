using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Core.Processing
{
    /// <summary>
    /// One line of an elevation's cut list: a part cut to a length, how many, for which
    /// component and label. Generated from the metadata, or made from a user's change
    /// (<see cref="CutListModification"/>); <see cref="Key"/> matches the two.
    /// </summary>
    public class CutListItem
    {
        public CutListItem(string partNumber, string elevationId, string label)
        {
            PartNumber = partNumber;
            ElevationId = elevationId;
            Label = label;
            State = CutListItemState.Generated;
        }

        /// <summary>A cut list line made from a user's change of one.</summary>
        public CutListItem(CutListModification modification)
            : this(modification.PartNumber, modification.ElevationId, modification.Label)
        {
            Id = modification.Id;
            Quantity = modification.Quantity;
            Length = modification.Length;
            ShowLabel = modification.ShowLabel;
            AssemblyType = modification.AssemblyType;
            State = modification.State;
        }

        public string Id { get; set; }
        public string PartNumber { get; set; }
        public string ElevationId { get; set; }
        public Elevation Elevation { get; set; }
        public string Label { get; set; }
        public string ShowLabel { get; set; }
        public int Quantity { get; set; }
        public double Length { get; set; }

        /// <summary>Decimal places the length was rounded to (4 for 1/16", 5 for 1/32").</summary>
        public int Precision { get; set; } = 4;

        public AssemblyType AssemblyType { get; set; }
        public CutListItemState State { get; set; }
        public Part Part { get; set; }

        /// <summary>The finish the member is made in.</summary>
        public Finish Finish { get; set; }

        /// <summary>The member's bounding box in elevation space, for fabrication.</summary>
        public Point3D BoxMin { get; set; }
        public Point3D BoxMax { get; set; }
        public List<FabricationData> Fabrications { get; set; }

        /// <summary>
        /// The piece's place on its stock bar, from 1, in the order the pieces sit on the bar (set
        /// when the optimizer places it; 0 for a cut not placed on a bar).
        /// </summary>
        public int CutNumber { get; set; }

        /// <summary>A part of an entrance (door frame, leaves, fillers), set by the cut-list generator.</summary>
        public bool IsEntranceRelated { get; set; }

        /// <summary>
        /// A member cut to follow a raked (sloped) panel edge, and the length added to it for the
        /// slope. FendeVio.Core's generator cuts members square, so these stay false and null.
        /// </summary>
        public bool IsRaked { get; set; }
        public double? RakeDropAdded { get; set; }

        /// <summary>The miter angle of each end as shown on labels (e.g. "45"); null for a square end.</summary>
        public string End1MiterAngleText { get; set; }
        public string End2MiterAngleText { get; set; }

        public bool IsExcluded => State == CutListItemState.Deleted;
        public bool IsAddedByUser => State == CutListItemState.Added;
        public bool IsModified => State == CutListItemState.Modified;

        /// <summary>
        /// Identity used to match a user's change to its line, the same form as
        /// <see cref="CutListModification.Key"/>.
        /// </summary>
        public string Key => $"{ElevationId}:{PartNumber}:{Label}";

        /// <summary>A copy with its own box corners and fabrications; the part and elevation are shared.</summary>
        public CutListItem DeepCopy()
        {
            var copy = (CutListItem)MemberwiseClone();
            copy.BoxMin = (Point3D)BoxMin?.Clone();
            copy.BoxMax = (Point3D)BoxMax?.Clone();
            copy.Fabrications = Fabrications?.Select(f => f.DeepCopy()).ToList();
            return copy;
        }
    }

    /// <summary>
    /// One machining operation on a member (a hole, slot or notch): its type, tool, where it sits
    /// and which way it cuts, in the member's own space.
    /// </summary>
    public class FabricationData
    {
        public string FabType { get; set; }
        public string ToolName { get; set; }
        public double ToolDiameter { get; set; }
        public double Depth { get; set; }
        public Point3D Center { get; set; }
        public Vector3D Direction { get; set; }
        public Vector3D BoxSize { get; set; }

        public FabricationData DeepCopy()
        {
            var copy = (FabricationData)MemberwiseClone();
            copy.Center = (Point3D)Center?.Clone();
            copy.Direction = (Vector3D)Direction?.Clone();
            copy.BoxSize = (Vector3D)BoxSize?.Clone();
            return copy;
        }
    }

    /// <summary>
    /// One stock length of a part and the cuts the optimizer placed on it. Drop is what is left
    /// after the cuts and the saw blade's kerf for each.
    /// </summary>
    public class StockListItem
    {
        public StockListItem(Part part)
        {
            Part = part;
            PartNumber = part.PartNumber;
            Description = part.Description;
            Length = part.Length;
            Drop = part.Length;
            Weight = part.Weight;
            Multiplier = part.Multiplier;
        }

        /// <summary>A summary bar for a part number (the stock list's yield rows): no cuts, the clean-ups kept out of the drop.</summary>
        public StockListItem(string partNumber, double length, double headCleanup, double tailCleanup)
        {
            PartNumber = partNumber;
            Length = length;
            TailCleanup = tailCleanup;
            Drop = length - headCleanup - tailCleanup;
        }

        /// <summary>A bar held in inventory: its part number and length, no part details.</summary>
        public StockListItem(InventoryItem inventoryItem)
        {
            PartNumber = inventoryItem.PartNumber;
            Length = inventoryItem.Length;
            Drop = inventoryItem.Length;
            IsInventoryItem = true;
        }

        /// <summary>One bar for each unit of each inventory line.</summary>
        public static List<StockListItem> FromInventory(IEnumerable<InventoryItem> inventory)
        {
            return inventory?.SelectMany(i => Enumerable.Range(0, Math.Max(i.Units, 0)).Select(_ => new StockListItem(i))).ToList()
                ?? new List<StockListItem>();
        }

        public Part Part { get; set; }
        public string PartNumber { get; set; }
        public string Description { get; set; }
        /// <summary>The finish the bar comes in (the job's finish, as the optimizer's parts carry none).</summary>
        public string FinishName { get; set; }
        /// <summary>The finish of the cuts on this stock (the first cut that has one), unless one was set.</summary>
        public string FinishId
        {
            get => _finishId ?? Cuts.Select(c => c.Finish?.Id).FirstOrDefault(id => id != null);
            set => _finishId = value;
        }
        private string _finishId;

        public string Id { get; set; }
        /// <summary>A bar taken from the job's inventory rather than bought.</summary>
        public bool IsInventoryItem { get; set; }
        public bool IsAddedByUser { get; set; }
        public bool IsModified { get; set; }
        /// <summary>The part's weight, multiplier, and the bar's cost, as shown and exported with the stock list.</summary>
        public double Weight { get; set; }
        public float Multiplier { get; set; }
        public decimal Cost { get; set; }
        public double Length { get; set; }
        public double Drop { get; set; }

        /// <summary>
        /// What the bar loses besides its pieces and its drop: one kerf per cut and the head
        /// clean-up cut. Length = pieces + Drop + Waste.
        /// </summary>
        public double Waste => Length - Drop - Used;

        /// <summary>The length of the pieces cut from the bar (the clean-up cut not counted).</summary>
        public double Used => Cuts.Where(c => c.Label != "CleanUpCut").Sum(c => c.Length);

        /// <summary>Used as a percentage of the bar's length, e.g. 72 on a 144 bar gives 50.</summary>
        public double Yield => Length > 0 ? Used / Length * 100 : 0;
        public int StockNumber { get; set; }
        public int StockNumberOf { get; set; }
        public List<CutListItem> Cuts { get; } = new List<CutListItem>();

        /// <summary>The pieces cut from this bar (the same list as <see cref="Cuts"/>).</summary>
        public List<CutListItem> Pieces => Cuts;

        /// <summary>The cuts' lengths as text, in the order they were placed, e.g. "72, 48.5".</summary>
        public string CutPieces { get; set; } = "";

        /// <summary>The clean-up cut at the start of the bar, when there is one.</summary>
        public double HeadCleanup => Cuts.Where(c => c.Label == "CleanUpCut").Sum(c => c.Length);

        /// <summary>The clean-up cut kept at the end of the bar (the optimizer leaves room for it in the drop).</summary>
        public double TailCleanup { get; set; }

        /// <summary>Places a cut on this bar: the drop shrinks by the cut and one kerf.</summary>
        public void AddCut(CutListItem cut, double sawBladeThickness)
        {
            Cuts.Add(cut);
            cut.CutNumber = Cuts.Count;
            Drop -= cut.Length + sawBladeThickness;
            CutPieces = string.Join(", ", Cuts.Select(c => c.Length));
        }

        public void PutCutsInOrderLongestToShortest()
        {
            var ordered = Cuts.OrderByDescending(c => c.Length).ToList();
            Cuts.Clear();
            Cuts.AddRange(ordered);
            for (var i = 0; i < Cuts.Count; i++)
                Cuts[i].CutNumber = i + 1;
            CutPieces = string.Join(", ", Cuts.Select(c => c.Length));
        }
    }
}
