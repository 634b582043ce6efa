using System;
using System.Text;
using FendeVio.Entities.Lists;

namespace FendeVio.Entities
{
    /// <summary>
    /// Represents a stock length and the cuts planned from it.
    /// </summary>
    public class StockListItem
    {
        private string _cutsString;

        /// <summary>
        /// Drop starts as the usable length. For example, 240 - 1 - 1 gives 238, and each AddCut
        /// then subtracts from it.
        /// </summary>
        public StockListItem(float length, double cleanupFromStart, double cleanupFromEnd, double sawBladeKerf)
        {
            Length = length;
            CleanupFromStart = cleanupFromStart;
            CleanupFromEnd = cleanupFromEnd;
            SawBladeKerf = sawBladeKerf;
            // The cleanups are charged up front, so Used covers only cuts and kerf.
            Drop = Length - CleanupFromStart - CleanupFromEnd;
        }

        public int Id { get; set; }

        /// <summary>
        /// Id of the part the stock belongs to
        /// </summary>
        public int PartId { get; set; }

        /// <summary>
        /// Id of the job the stock is used in
        /// </summary>
        public int JobId { get; set; }

        public CutListItems Cuts { get; set; } = new CutListItems();

        public float Length { get; }

        public bool IsFromInventory { get; set; }

        /// <summary>
        /// Length of the stock left over after the cleanups, the cuts and the saw blade kerf.
        /// </summary>
        public double Drop { get; private set; }

        public string PartNumber { get; set; }

        public string FinishName { get; set; }

        public double CleanupFromStart { get; set; }

        public double CleanupFromEnd { get; set; }

        public double SawBladeKerf { get; }

        public int Number { get; set; }

        public int TotalStocks { get; set; }

        /// <summary>
        /// Length consumed by the cuts, including the saw blade kerf.
        /// </summary>
        public double Used => Length - CleanupFromStart - CleanupFromEnd - Drop;

        /// <summary>
        /// A measure of how efficiently the stock is used: used length over usable length.
        /// </summary>
        public double Yield => Used / (Length - CleanupFromStart - CleanupFromEnd);

        public double Weight { get; set; }

        public float Cost { get; set; }

        public double Multiplier { get; set; }

        public string CutsString
        {
            get
            {
                // Built once and cached. AddCut clears the cache, but editing Cuts or the cleanups
                // directly leaves a stale string.
                if (_cutsString == null)
                {
                    var sb = new StringBuilder();

                    // Add cleanup from start / end
                    if (CleanupFromStart > 0)
                    {
                        // A trailing asterisk marks a cleanup. For example, cleanup 1 with cuts 50
                        // and 30 gives "1* 50 30".
                        sb.AppendFormat("{0}*", CleanupFromStart);
                        sb.Append(" ");
                    }
                    for (var i = 0; i < Cuts.Count; i++)
                    {
                        sb.Append(Cuts[i].CutLengthNumber);

                        if (i != Cuts.Count - 1)
                        {
                            sb.Append(" ");
                        }
                    }

                    if (CleanupFromEnd > 0)
                    {
                        sb.Append(" ");
                        sb.AppendFormat("{0}*", CleanupFromEnd);
                    }
                    _cutsString = sb.ToString();
                }
                return _cutsString;
            }
        }

        /// <summary>
        /// Quantity of cuts on the stock, including cleanups.
        /// </summary>
        public double QuantityOfCuts => (Cuts?.Count ?? 0) + (CleanupFromStart > 0 ? 1 : 0) +
                                        (CleanupFromEnd > 0 ? 1 : 0);

        public void AddCut(CutListItem cut)
        {
            Cuts.Add(cut);
            // Drop can go negative when a cut is longer than what is left.
            Drop = Drop - cut.CutLengthNumber;

            if (Drop > 0)
            {
                // The saw blade kerf never takes more than the remaining drop.
                Drop -= Math.Min(SawBladeKerf, Drop);
            }

            // reset a cut string each time a cut is being added
            _cutsString = null;
        }

        public Part Part { get; set; }
    }
}
