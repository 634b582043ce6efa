using System;
using Newtonsoft.Json;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    /// <summary>
    /// Object model for the cutlist table
    /// </summary>
    public class CutListItem
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public Int32 Id { get; set; }
        /// <summary>
        /// Gets or sets the part id.
        /// </summary>
        /// <value>The part id.</value>
        public Int32 PartId { get; set; }
        /// <summary>
        /// Gets or sets the part number.
        /// </summary>
        /// <value>The part number.</value>
        [JsonIgnore]
        public String? PartNumber { get; set; }
        /// <summary>
        /// Gets or sets the cut length string.
        /// </summary>
        /// <value>The cut length string.</value>
        [JsonIgnore]
        public String? CutLengthString { get; set; }
        /// <summary>
        /// Gets or sets the cut length number.
        /// </summary>
        /// <value>The cut length number.</value>
        public Double CutLengthNumber { get; set; }
        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        /// <value>The quantity.</value>
        public Int32 Quantity { get; set; }
        /// <summary>
        /// Gets or sets the name of the elevation.
        /// </summary>
        /// <value>The name of the elevation.</value>
        [JsonIgnore]
        public String? ElevationName { get; set; }
        /// <summary>
        /// Gets or sets the elevation code.
        /// </summary>
        /// <value>The elevation code.</value>
        [JsonIgnore]
        public String? ElevationCode { get; set; }
        /// <summary>
        /// Gets or sets the index of the elevation sort.
        /// </summary>
        /// <value>The index of the elevation sort.</value>
        [JsonIgnore]
        public Int32 ElevationSortIndex { get; set; }
        /// <summary>
        /// Gets or sets the index of the finish.
        /// </summary>
        /// <value>The index of the finish.</value>
        [JsonIgnore]
        public Int16 FinishIndex { get; set; }
        /// <summary>
        /// Gets the type of the part.
        /// </summary>
        /// <value>The type for the part, in "wtiff" format - so its XXX_## where XXX is the 3 letter part type, and the ## is the number for the part type.</value>
        /// <example>WTIFF Hr_04_HOR- This is the type for part (found by its ID in the parts table) 4, which is a horizontal, in WTIFF format - you can have a C, Cvr, or H.</example>
        public String? PartType { get; set; }
        /// <summary>
        /// Gets or sets the frac cut length.
        /// </summary>
        /// <value>The frac cut length.</value>
        [JsonIgnore]
        public String? FracCutLength { get; set; }
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        [JsonIgnore]
        public String? Status { get; set; }
        /// <summary>
        /// Gets or sets the stock number.
        /// </summary>
        /// <value>The stock number.</value>
        [JsonIgnore]
        public Int32 StockNumber { get; set; }
        /// <summary>
        /// Gets or sets the stocks required.
        /// </summary>
        /// <value>The stocks required.</value>
        [JsonIgnore]
        public Int32 StocksRequired { get; set; }
        /// <summary>
        /// Gets or sets the length of the stock.
        /// </summary>
        /// <value>The length of the stock.</value>
        [JsonIgnore]
        public double StockLength { get; set; }
        /// <summary>
        /// Gets the calculated weight.
        /// </summary>
        /// <value>The cal weight.</value>
        [JsonIgnore]
        public double CalWeight
        {
            // Stock weight prorated by cut length; for example 10 lb over 240 in stock cut to 60
            // in gives 2.5 lb. A StockLength of 0 gives Infinity or NaN, not an exception.
            get
            {
                return (Weight / StockLength * CutLengthNumber);
            }
        }
        /// <summary>
        /// Gets the calculated cost.
        /// </summary>
        /// <value>The cal cost.</value>
        [JsonIgnore]
        public double CalCost
        {

            // Same proration as the weight, times Multiplier; for example 20 over 240, cut 60,
            // multiplier 1.5 gives 7.5. Multiplier defaults to 0, so the cost is 0 unless it is
            // set.
            get
            {
                return (Cost / StockLength * CutLengthNumber * Multiplier);
            }
        }
        /// <summary>
        /// Gets or sets the finish.
        /// </summary>
        /// <value>The finish.</value>
        [JsonIgnore]
        public String? Finish { get; set; }
        /// <summary>
        /// Gets or sets the name of the job.
        /// </summary>
        /// <value>The name of the job.</value>
        [JsonIgnore]
        public String? JobName { get; set; }
        /// <summary>
        /// Gets or sets the weight.
        /// </summary>
        /// <value>The weight.</value>
        [JsonIgnore]
        public double Weight { get; set; }
        /// <summary>
        /// Gets or sets the cost.
        /// </summary>
        /// <value>The cost.</value>
        [JsonIgnore]
        public double Cost { get; set; }
        /// <summary>
        /// Gets or sets the multiplier.
        /// </summary>
        /// <value>The multiplier.</value>
        [JsonIgnore]
        public double Multiplier { get; set; }
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [JsonIgnore]
        public String? Description { get; set; }
        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>The label.</value>
        public String? Label { get; set; }
        /// <summary>
        /// Gets or sets the date/time of the last edit.
        /// </summary>
        /// <value>The edit date.</value>
        [ComVisible(false)]
        [JsonIgnore]
        public DateTime? EditDate { get; set; }
        /// <summary>
        /// Gets or sets the added by.
        /// </summary>
        /// <value>The added by.</value>
        [JsonIgnore]
        public String? AddedBy { get; set; }
        /// <summary>
        /// Gets or sets the job id.
        /// </summary>
        /// <value>The job id.</value>
        public int JobId { get; set; }
        /// <summary>
        /// Gets or sets the elevation id.
        /// </summary>
        /// <value>The elevation id.</value>
        public int ElevationId { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is always saved when saving the file - irregardless of its 'Save' Status.
        /// </summary>
        /// <value><c>true</c> if saved; otherwise, <c>false</c>.</value>
        public Boolean Save { get; set; }
        /// <summary>
        /// the desired order of the panel SNumber.
        /// </summary>
        /// <value>The desired order of the panel SNumber.</value>
        public Int32 PanelNumber { get; set; }
        /// <summary>
        /// Gets or sets the record number - this is not used.
        /// </summary>
        /// <value>The record number.</value>
        [JsonIgnore]
        public Int32 RecordNumber { get; set; }
        
        /// <summary>
        /// Gets the state of the record.
        /// </summary>
        /// <value>The state of the record.</value>
        [JsonIgnore]
        public CutListItemState State
        {
            // Derived on every read from Save, Label and AddedBy; it is not stored and is ignored
            // for JSON.
            get
            {
                // A row that was not marked Save is treated as generated output.
                if (this.Save)
                {
                    // The conditional operator binds after the ||s: a null or "N/A" label, or a
                    // row added by "Cut List", gives Added; any other saved row gives Modified.
                    return this.Label == null || 
                        this.Label == "N/A" || 
                            this.AddedBy == "Cut List" ? 
                                CutListItemState.Added : CutListItemState.Modified;
                }

                return CutListItemState.Generated;
            }
        }
    }
}
