/*
 * Sort direction for cut lists by length, with display names.
 */
using System.ComponentModel;

namespace FendeVio.Models
{
    public enum CutsInOrder
    {
        [Description("Longest To Shortest")]
        LongestToShortest,

        [Description("Shortest To Longest")]
        ShortestToLongest
    }
}
