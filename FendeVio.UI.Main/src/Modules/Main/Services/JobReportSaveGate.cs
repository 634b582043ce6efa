/*
 * Reads a remote admin flag that decides whether a job report may be saved, and blocks the caller
 * until the answer arrives. The public constructor wraps the container in a factory that resolves
 * the API client on every check; the internal one takes any factory and timeout. Any failure
 * collapses to false: a missing client, an exception from the call, or a cancellation after the
 * timeout. In each of those cases the report is not built.
 */
using System;
using System.Threading;

using Microsoft.Extensions.Logging;

using Prism.Ioc;

using FendeVio.Data.Services;

namespace FendeVio.Modules.Main.Services
{
    public sealed class JobReportSaveGate : IJobReportSaveGate
    {
        /// <summary>
        /// Two seconds is the limit the container-built instance passes to the internal
        /// constructor.
        /// </summary>
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(2);

        private readonly Func<IAdminFlagsClient> _client;
        private readonly ILogger _logger;
        private readonly TimeSpan _timeout;

        public JobReportSaveGate(IContainerProvider container, ILogger<JobReportSaveGate> logger)
            : this(ClientFrom(container), logger, DefaultTimeout)
        {
        }

        internal JobReportSaveGate(Func<IAdminFlagsClient> client, ILogger logger, TimeSpan timeout)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // The timeout is taken as given; it only becomes the delay of the token source created
            // on each check.
            _timeout = timeout;
        }

        public bool IsSavingEnabled()
        {
            try
            {
                // The factory runs on every check, so an IApiClient registered after this gate was
                // built is still found.
                var client = _client();
                if (client == null) return false;
                // The token source cancels itself once the timeout elapses, which stops a slow
                // flag service from holding the caller past that limit if the client honours the
                // token.
                using (var cancellation = new CancellationTokenSource(_timeout))
                {
                    // GetResult blocks the calling thread and rethrows the task's exception, so
                    // the catch below sees a failed or cancelled call.
                    return client.IsJobReportSavingEnabledAsync(cancellation.Token)
                        .ConfigureAwait(false).GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Job report save flag could not be read. The report will not be built.");
                return false;
            }
        }

        private static Func<IAdminFlagsClient> ClientFrom(IContainerProvider container)
        {
            return () =>
            {
                // Returning null here, rather than letting Resolve throw, makes an unregistered
                // client read as "saving disabled" without logging a warning.
                if (!container.IsRegistered<IApiClient>()) return null;
                return container.Resolve<IApiClient>().AdminFlags;
            };
        }
    }
}
