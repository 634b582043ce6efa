using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FendeVio.Core.Extensions;

/// <summary>Installs extensions: lists what is available, stages downloads and applies pending installs.</summary>
public interface IExtensionInstaller
{
    /// <summary>Every extension package that can be installed.</summary>
    Task<IReadOnlyList<ExtensionInstallCandidate>> GetAvailableInstallsAsync(CancellationToken cancellationToken = default);

    /// <summary>Downloads one candidate into the pending-install area, reporting progress (0-100).</summary>
    Task<bool> StageInstallAsync(ExtensionInstallCandidate candidate, System.Action<int>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>Applies staged installs.</summary>
    void ApplyPendingInstalls();
}
