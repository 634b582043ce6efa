using System.Collections.Generic;

namespace FendeVio.Models
{
    /// <summary>
    /// The result of a search for a CALVOBEX counterpart: how it matched, the finish that was found,
    /// and the other finishes that matched as well.
    /// </summary>
    public sealed record CalvobexCounterpart(
        CalvobexCounterpartMatch Match,
        Finish              Finish = null,
        IReadOnlyList<Finish> Conflicts = null);
}
