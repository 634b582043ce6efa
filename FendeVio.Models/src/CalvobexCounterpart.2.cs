using System.Collections.Generic;

namespace FendeVio.Models
{
    /// <summary>
    /// One open-element's finish-side CALVOBEX counterpart plus everything the line
    /// computation needs: the polarity-aware business-rule match, the resolved
    /// finish, and any fetched finish candidates that conflict with the match.
    /// </summary>
    public sealed record CalvobexCounterpart(
        CalvobexCounterpartMatch Match,
        Finish Finish,
        IReadOnlyList<Finish> Conflicts);
}
