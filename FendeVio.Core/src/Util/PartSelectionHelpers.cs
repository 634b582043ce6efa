using System;
using System.Linq;
using FendeVio.Models;

namespace FendeVio.Core.Util
{
    public class PartSelectionHelpers
    {
        /// <summary>
        /// Picks the finish in this order: the job's finish if it has a price, then for PAINT or
        /// SCREEN parts the first non-zero price, then any priced finish. Never returns null, and
        /// the last resort is a finish with no id and a price of 0.
        /// </summary>
        public static PartFinish DetermineFinishToUse(Part part, string jobFinishId)
        {
            PartFinish partFinish = part.Prices.FirstOrDefault(p => p.FinishId == jobFinishId && p.Price.HasValue);

            // No priced job finish and handling is paint or screen, use the first finish with a non-zero price
            if (partFinish == null && (part.Handling == PartHandling.PAINT || part.Handling == PartHandling.SCREEN))
            {
                partFinish = part.Prices.FirstOrDefault(p => p.Price.HasValue && p.Price != 0);
            }

            // choose a price
            if (partFinish == null)
            {
                partFinish = part.Prices.FirstOrDefault(p => p.Price.HasValue);
            }

            if (partFinish == null)
            {
                partFinish = new PartFinish(null) {Price = 0};
            }

            return partFinish;
        }


        /// <summary>
        /// The priced finish of a part for the given finish (as <see cref="DetermineFinishToUse(Part, string)"/>
        /// picks it) together with the job finish it names; a finish the job does not hold is an empty one.
        /// </summary>
        public static (PartFinish PartFinish, Finish Finish) DetermineFinishToUse(Part part,
            System.Collections.Generic.IReadOnlyDictionary<string, Finish> finishesById, string finishId)
        {
            var partFinish = DetermineFinishToUse(part, finishId);
            if (partFinish.FinishId == null || !finishesById.TryGetValue(partFinish.FinishId, out var finish))
                finish = new Finish(null, null, "");
            return (partFinish, finish);
        }

        /// <summary>The part's price entry for exactly this finish; one without a price when the part has none for it.</summary>
        public static PartFinish ResolvePricedFinish(Part part, Finish finish)
        {
            return part.Prices?.FirstOrDefault(p => p.FinishId == finish.Id) ?? new PartFinish(finish.Id);
        }

        public static Tuple<double, double> GetCleanUpCuts(Part part, Job jobModel)
        {
            double cutStart = 0;
            double cutEnd = 0;
            bool doNotCleanupEnds = part.DoNotCleanupEnds;
            // Parts marked DoNotCleanupEnds get (0, 0) before the Vendor check, so they do not
            // need a vendor.
            if(doNotCleanupEnds)
               return Tuple.Create<double, double>(cutStart, cutEnd);



            if(jobModel.Vendor == null)
                throw new NullReferenceException("jobModel.Vendor is unexpected null");

            var partFinish = DetermineFinishToUse(part, jobModel.FinishId);
            if (partFinish != null)
            {
                var finish = jobModel.Finishes.FirstOrDefault(f => f.Id == partFinish.FinishId);
                if (finish != null)
                {
                    // A null or negative finish value falls back to the vendor default, while 0 is
                    // kept as an explicit zero-length cut.
                    cutStart = finish.CleanUpCutStart is >= 0
                        ? (double)finish.CleanUpCutStart
                        : jobModel.Vendor.DefaultCleanUpCutStart;

                    cutEnd = finish.CleanUpCutEnd is >= 0
                        ? (double)finish.CleanUpCutEnd
                        : jobModel.Vendor.DefaultCleanUpCutEnd;
                }
                else
                {
                    var vendor = jobModel.Vendor;
                    if (vendor != null)
                    {
                        cutStart = vendor.DefaultCleanUpCutStart;
                        cutEnd = vendor.DefaultCleanUpCutEnd;
                    }

                }
            }
            else
            {
                var vendor = jobModel.Vendor;
                if (vendor != null)
                {
                    cutStart = vendor.DefaultCleanUpCutStart;
                    cutEnd = vendor.DefaultCleanUpCutEnd;
                }

            }

            return Tuple.Create<double, double>(cutStart, cutEnd);

        }

        /// <summary>
        /// The clean-up cuts of a part cut in the given finish (a cut list row's own finish): that
        /// finish's values where set (0 included), else the vendor's defaults; none when the part
        /// keeps its ends.
        /// </summary>
        public static Tuple<double, double> GetCleanUpCuts(Part part, Job jobModel, Finish finish)
        {
            if (part.DoNotCleanupEnds)
                return Tuple.Create(0d, 0d);

            var vendor = jobModel.Vendor ?? throw new NullReferenceException("jobModel.Vendor is unexpected null");

            var cutStart = finish?.CleanUpCutStart is >= 0 ? (double)finish.CleanUpCutStart : vendor.DefaultCleanUpCutStart;
            var cutEnd = finish?.CleanUpCutEnd is >= 0 ? (double)finish.CleanUpCutEnd : vendor.DefaultCleanUpCutEnd;
            return Tuple.Create(cutStart, cutEnd);
        }
    }

}
