/*
 * Wraps one cut list entity for editing in the UI: the constructor that takes an item loads it
 * through CopyFrom, edits flow through property setters that each delegate to the base class's
 * Set, and ToModel builds a fresh entity from the round-tripped subset. Copy gives a separate
 * instance that starts with the same values, so one side can be edited without touching the
 * other's value-type fields. Display-only fields are filled in from outside; nothing in this class
 * computes or clears them.
 */
using System;
using FendeVio.Entities;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.ViewModels
{
    /// <summary>
    /// Holds both the persisted cut list fields and display-only values such as names, costs and
    /// weights that ToModel never writes back.
    /// </summary>
    public class CutListItemViewModel
        : ValidatableViewModel
    {
        private bool _Save;
        /// <summary>
        /// Neither loaded by CopyFrom nor written by ToModel, so it only ever holds what a caller
        /// assigns.
        /// </summary>
        private int _PanelNumber;
        private int _JobId;
        private int _ElevationId;
        private int _PartId;
        private string _Label;
        /// <summary>
        /// The numeric length is the persisted one; CutLengthString and FracCutLength are separate
        /// text fields that are not derived from or kept in step with it here.
        /// </summary>
        private double _CutLengthNumber;
        private int _Quantity;
        private string _PartNumber;
        private string _CutLengthString;
        private string _ElevationName;
        private string _ElevationCode;
        private int _ElevationSortIndex;
        private string _Status;
        private int _StockNumber;
        private string _PartType;
        private string _FracCutLength;
        /// <summary>
        /// Display-only, like the calculated weight and cost below; StockLength is the only stock
        /// value that round-trips.
        /// </summary>
        private int _StocksRequired;
        private double _StockLength;
        /// <summary>
        /// Neither these calculated values nor Weight and Cost are computed in this class; all four
        /// are set by callers.
        /// </summary>
        private double _CalWeight;
        private double _CalCost;
        private string _Finish;
        private string _JobName;
        private double _Weight;
        private double _Cost;
        private double _Multiplier;
        private string _Description;
        /// <summary>
        /// Copied together with Finish in both directions, but the two are never checked against
        /// each other.
        /// </summary>
        private short _FinishIndex;
        /// <summary>
        /// Not read from or written to the entity, so it stays null unless a caller sets it.
        /// </summary>
        private DateTime? _EditDate;
        private string _AddedBy;
        /// <summary>
        /// Copied in both directions, so the entity from ToModel carries the same Id as the item
        /// that was loaded.
        /// </summary>
        private int _Id;
        private int _RecordNumber;
        private CutListItemState _State;

        /// <summary>
        /// All fields keep their defaults: strings and EditDate are null, numbers are zero and
        /// State is the enum's default value.
        /// </summary>
        public CutListItemViewModel()
        {
        }

        public CutListItemViewModel(CutListItem item)
        {
            // A null item fails on the first member access inside CopyFrom.
            CopyFrom(item);
        }

        /// <summary>
        /// MemberwiseClone copies fields only, so the copy shares any event subscribers' state
        /// through no link but starts with the same values; reference-type fields are shared, not
        /// duplicated.
        /// </summary>
        public CutListItemViewModel Copy()
        {
            // MemberwiseClone keeps the runtime type, so the as-cast does not produce null here.
            return this.MemberwiseClone() as CutListItemViewModel;
        }

        /// <summary>
        /// AddedBy is always written as "Cut List", whatever the item held, and State, PanelNumber
        /// and the display fields are not carried to the model.
        /// </summary>
        public CutListItem ToModel()
        {
            // Only these fields round-trip; a new persisted field must be added here and in
            // CopyFrom to survive a load and save.
            return new CutListItem()
            {
                Id = this.Id,
                AddedBy = "Cut List",
                ElevationId = this.ElevationId,
                JobId = this.JobId,
                PartId = this.PartId,
                CutLengthNumber = this.CutLengthNumber,
                StockLength = this.StockLength,
                Label = this.Label,
                Finish = this.Finish,
                FinishIndex = this.FinishIndex,
                Quantity = this.Quantity,
                Multiplier = this.Multiplier,
                JobName = this.JobName,
                Save = this.Save,
                RecordNumber = this.RecordNumber
            };
        }

        /// <summary>
        /// Loads the persisted fields that ToModel writes, together with State and AddedBy.
        /// </summary>
        public void CopyFrom(CutListItem item)
        {
            // Only the fields listed below are assigned, so calling this on a view model that
            // already shows another item leaves its display fields, such as ElevationName or Cost,
            // holding the old values.
            this.Id = item.Id;
            // State is read here but not written back, so an entity built by ToModel has whatever
            // State a new CutListItem starts with; a caller that needs the state must carry it
            // over itself.
            this.State = item.State;
            this.AddedBy = item.AddedBy;
            this.ElevationId = item.ElevationId;
            this.JobId = item.JobId;
            this.PartId = item.PartId;
            this.CutLengthNumber = item.CutLengthNumber;
            this.Label = item.Label;
            this.Finish = item.Finish;
            this.FinishIndex = item.FinishIndex;
            this.Quantity = item.Quantity;
            this.Save = item.Save;
            // StockLength is the only stock field taken from the item; StockNumber and
            // StocksRequired keep their earlier values.
            this.StockLength = item.StockLength;
            this.Multiplier = item.Multiplier;
            this.JobName = item.JobName;
            this.RecordNumber = item.RecordNumber;
        }

        #region ViewModel CutListItem Properties

        public bool Save
        {
            get { return _Save; }
            set { Set(ref _Save, value); }
        }

        public int PanelNumber
        {
            get { return _PanelNumber; }
            set { Set(ref _PanelNumber, value); }
        }

        public int JobId
        {
            get { return _JobId; }
            set { Set(ref _JobId, value); }
        }

        public int ElevationId
        {
            get { return _ElevationId; }
            set { Set(ref _ElevationId, value); }
        }

        public int PartId
        {
            get { return _PartId; }
            set { Set(ref _PartId, value); }
        }

        public string Label
        {
            get { return _Label; }
            set { Set(ref _Label, value); }
        }

        /// <summary>
        /// Setting this does not refresh CutLengthString or FracCutLength; callers that change the
        /// length must update those texts themselves.
        /// </summary>
        public double CutLengthNumber
        {
            get { return _CutLengthNumber; }
            set { Set(ref _CutLengthNumber, value); }
        }

        public int Quantity
        {
            get { return _Quantity; }
            set { Set(ref _Quantity, value); }
        }

        public string PartNumber
        {
            get { return _PartNumber; }
            set { Set(ref _PartNumber, value); }
        }

        public string CutLengthString
        {
            get { return _CutLengthString; }
            set { Set(ref _CutLengthString, value); }
        }

        public string ElevationName
        {
            get { return _ElevationName; }
            set { Set(ref _ElevationName, value); }
        }

        public string ElevationCode
        {
            get { return _ElevationCode; }
            set { Set(ref _ElevationCode, value); }
        }

        public int ElevationSortIndex
        {
            get { return _ElevationSortIndex; }
            set { Set(ref _ElevationSortIndex, value); }
        }

        public string Status
        {
            get { return _Status; }
            set { Set(ref _Status, value); }
        }

        public int StockNumber
        {
            get { return _StockNumber; }
            set { Set(ref _StockNumber, value); }
        }

        public string PartType
        {
            get { return _PartType; }
            set { Set(ref _PartType, value); }
        }

        public string FracCutLength
        {
            get { return _FracCutLength; }
            set { Set(ref _FracCutLength, value); }
        }

        public int StocksRequired
        {
            get { return _StocksRequired; }
            set { Set(ref _StocksRequired, value); }
        }

        public double StockLength
        {
            get { return _StockLength; }
            set { Set(ref _StockLength, value); }
        }

        public double CalWeight
        {
            get { return _CalWeight; }
            set { Set(ref _CalWeight, value); }
        }

        public double CalCost
        {
            get { return _CalCost; }
            set { Set(ref _CalCost, value); }
        }

        public string Finish
        {
            get { return _Finish; }
            set { Set(ref _Finish, value); }
        }

        public string JobName
        {
            get { return _JobName; }
            set { Set(ref _JobName, value); }
        }

        public double Weight
        {
            get { return _Weight; }
            set { Set(ref _Weight, value); }
        }

        public double Cost
        {
            get { return _Cost; }
            set { Set(ref _Cost, value); }
        }

        public double Multiplier
        {
            get { return _Multiplier; }
            set { Set(ref _Multiplier, value); }
        }

        public string Description
        {
            get { return _Description; }
            set { Set(ref _Description, value); }
        }

        public short FinishIndex
        {
            get { return _FinishIndex; }
            set { Set(ref _FinishIndex, value); }
        }

        public DateTime? EditDate
        {
            get { return _EditDate; }
            set { Set(ref _EditDate, value); }
        }

        /// <summary>
        /// A value edited through this property is shown but not saved, because ToModel writes a
        /// fixed value in its place.
        /// </summary>
        public string AddedBy
        {
            get { return _AddedBy; }
            set { Set(ref _AddedBy, value); }
        }

        public int Id
        {
            get { return _Id; }
            set { Set(ref _Id, value); }
        }

        /// <summary>
        /// Copied in both directions alongside Id, so both values reach the entity built by
        /// ToModel.
        /// </summary>
        public int RecordNumber
        {
            get { return _RecordNumber; }
            set { Set(ref _RecordNumber, value); }
        }

        public CutListItemState State
        {
            get { return _State; }
            set { Set(ref _State, value); }
        }

        #endregion
    }
}
