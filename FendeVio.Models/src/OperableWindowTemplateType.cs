using System.ComponentModel;

namespace FendeVio.Models
{
    public enum OperableWindowTemplateType
    {
        /// <summary>
        /// Only Standard has a Description and shows as "Hinged"; the other members show by their
        /// names.
        /// </summary>
        [Description("Hinged")]
        Standard,
        Hung,
        Sliding,
        // Members the v16 engine (FendeVio.Core) uses.
        SlidingWindow,
    }
}
