using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.Models
{
    /// <summary>
    /// Static lookup tables for the three handing conventions. The same Hand and Swing pair maps to
    /// a different acronym in each convention, for example Right with Out gives RHO in legacy, LHR
    /// in door handing and HLSO in hinge handing.
    /// </summary>
    public static class DoorHanding
    {
        /// <summary>
        /// Legacy single-panel hand options: near/far × in/out swing with acronyms
        /// RHO, LHO, LHI, RHI, plus double-action LHDA and RHDA.
        /// </summary>
        static readonly IReadOnlyList<HandingOption> LegacySingle = new List<HandingOption>
        {
            new HandingOption("RHO",  "Right Hand Out",   Hand.Right, Swing.Out,  ActiveLeaf.None),
            new HandingOption("LHO",  "Left Hand Out",    Hand.Left,  Swing.Out,  ActiveLeaf.None),
            new HandingOption("LHI",  "Left Hand In",     Hand.Left,  Swing.In,   ActiveLeaf.None),
            new HandingOption("RHI",  "Right Hand In",    Hand.Right, Swing.In,   ActiveLeaf.None),
            new HandingOption("LHDA", "Double Action",    Hand.Left,  Swing.Both, ActiveLeaf.None),
            new HandingOption("RHDA", "Double Action",    Hand.Right, Swing.Both, ActiveLeaf.None),
        };

        /// <summary>
        /// Legacy paired-panel hand options: swing + double-action.
        /// </summary>
        static readonly IReadOnlyList<HandingOption> LegacyPair = new List<HandingOption>
        {
            new HandingOption("Pair Out", "Pair Swing Out",    Hand.Pair, Swing.Out,  ActiveLeaf.None),
            new HandingOption("Pair In",  "Pair Swing In",     Hand.Pair, Swing.In,   ActiveLeaf.None),
            new HandingOption("DA",       "Double Action",     Hand.Pair, Swing.Both, ActiveLeaf.None),
        };

        /// <summary>
        /// Door-handing single-panel options: mirrored near/far × in/out
        /// with acronyms LHR, RHR, LH, RH, plus double-action RHDA and LHDA.
        /// </summary>
        static readonly IReadOnlyList<HandingOption> DoorHandingSingle = new List<HandingOption>
        {
            new HandingOption("LHR",  "Left Hand Reverse",   Hand.Right, Swing.Out,  ActiveLeaf.None),
            new HandingOption("RHR",  "Right Hand Reverse",  Hand.Left,  Swing.Out,  ActiveLeaf.None),
            new HandingOption("LH",   "Left Hand",           Hand.Left,  Swing.In,   ActiveLeaf.None),
            new HandingOption("RH",   "Right Hand",          Hand.Right, Swing.In,   ActiveLeaf.None),
            new HandingOption("RHDA", "Double Action",       Hand.Right, Swing.Both, ActiveLeaf.None),
            new HandingOption("LHDA", "Double Action",       Hand.Left,  Swing.Both, ActiveLeaf.None),
        };

        /// <summary>
        /// Door-handing paired-panel options: swing + double-action.
        /// </summary>
        static readonly IReadOnlyList<HandingOption> DoorHandingPair = new List<HandingOption>
        {
            new HandingOption("Pair R", "Pair Reverse (Swing Out)", Hand.Pair, Swing.Out,  ActiveLeaf.None),
            new HandingOption("Pair",   "Pair (Swing In)",          Hand.Pair, Swing.In,   ActiveLeaf.None),
            new HandingOption("DA",     "Double Action",            Hand.Pair, Swing.Both, ActiveLeaf.None),
        };

        /// <summary>
        /// Hinge-handing single-panel options: hinged-side + swing with H-prefixed acronyms.
        /// </summary>
        static readonly IReadOnlyList<HandingOption> HingeHandingSingle = new List<HandingOption>
        {
            new HandingOption("HLSO", "Hinged Left Swing Out", Hand.Right, Swing.Out,  ActiveLeaf.None),
            new HandingOption("HRSO", "Hinged Right Swing Out", Hand.Left,  Swing.Out, ActiveLeaf.None),
            new HandingOption("HLSI", "Hinged Left Swing In",  Hand.Left,  Swing.In,  ActiveLeaf.None),
            new HandingOption("HRSI", "Hinged Right Swing In", Hand.Right, Swing.In,  ActiveLeaf.None),
            new HandingOption("HLDA", "Double Action",          Hand.Left,  Swing.Both, ActiveLeaf.None),
            new HandingOption("HRDA", "Double Action",          Hand.Right, Swing.Both, ActiveLeaf.None),
        };

        /// <summary>
        /// Hinge-handing paired-panel options: swing + double-action with P-prefixed acronyms.
        /// </summary>
        static readonly IReadOnlyList<HandingOption> HingeHandingPair = new List<HandingOption>
        {
            new HandingOption("PRSO", "Pair Swing Out", Hand.Pair, Swing.Out,  ActiveLeaf.None),
            new HandingOption("PRSI", "Pair Swing In",  Hand.Pair, Swing.In,   ActiveLeaf.None),
            new HandingOption("PDA",  "Pair Double Action", Hand.Pair, Swing.Both, ActiveLeaf.None),
        };

        /// <summary>
        /// The four active-leaf options for paired assemblies, independent of hand/swing convention.
        /// </summary>
        static readonly IReadOnlyList<ActiveLeafOption> PairActiveLeafOptions = new List<ActiveLeafOption>
        {
            new ActiveLeafOption("Left Active",    ActiveLeaf.Left),
            new ActiveLeafOption("Right Active",   ActiveLeaf.Right),
            new ActiveLeafOption("Double Active",  ActiveLeaf.Both),
            new ActiveLeafOption("Double Inactive", ActiveLeaf.Neither),
        };

        /// <summary>
        /// Returns the ordered list of hand options for the given convention,
        /// filtered to single-panel (isPair = false) or paired (isPair = true) subsets.
        /// Unknown convention falls back to Legacy.
        /// </summary>
        public static IReadOnlyList<HandingOption> GetOptions(HandingConvention convention, bool isPair)
        {
            // Each convention keeps its own single and pair tables, and list order is the display
            // order callers get. Adding a convention without a case here silently yields the
            // legacy lists.
            switch (convention)
            {
                case HandingConvention.Legacy:
                    return isPair ? LegacyPair : LegacySingle;

                case HandingConvention.DoorHanding:
                    return isPair ? DoorHandingPair : DoorHandingSingle;

                case HandingConvention.HingeHanding:
                    return isPair ? HingeHandingPair : HingeHandingSingle;

                default:
                    // Fallback: legacy
                    return isPair ? LegacyPair : LegacySingle;
            }
        }

        /// <summary>
        /// The four active-leaf options for paired assemblies, independent of hand/swing convention.
        /// </summary>
        public static IReadOnlyList<ActiveLeafOption> GetPairActiveLeafOptions() => PairActiveLeafOptions;

        /// <summary>
        /// First option matching the exact (hand, swing, activeLeaf) tuple, or null if none.
        /// </summary>
        public static HandingOption? Resolve(HandingConvention convention, Hand hand, Swing swing, ActiveLeaf activeLeaf)
        {
            // Options with ActiveLeaf.None match any requested active leaf, and every shown table
            // uses None, so the activeLeaf argument never narrows the result here. Pair lookups
            // use the pair table only when hand is Hand.Pair.
            return GetOptions(convention, isPair: hand == Hand.Pair)
                .FirstOrDefault(o => o.Hand == hand && o.Swing == swing && (o.ActiveLeaf == ActiveLeaf.None || o.ActiveLeaf == activeLeaf));
        }

        /// <summary>
        /// Acronym of the resolved option, or an empty string if none matches.
        /// </summary>
        public static string GetAcronym(HandingConvention convention, Hand hand, Swing swing, ActiveLeaf activeLeaf) => 
            Resolve(convention, hand, swing, activeLeaf)?.Acronym ?? string.Empty;

    }
}
