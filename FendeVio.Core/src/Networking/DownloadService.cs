using JetBrains.Annotations;
using System;
using System.Net;
using System.Threading.Tasks;

namespace FendeVio.Core.Networking
{
  public sealed class DownloadService : IDownloadService
  {
    /// <summary>
    /// A blank path throws ArgumentNullException as well as a null one.
    /// </summary>
    async Task IDownloadService.Download(Uri remoteUri, string localPath, Action<int> progressCallback)
    {
      if (remoteUri == null) {
        throw new ArgumentNullException(nameof(remoteUri));
      } else if (String.IsNullOrWhiteSpace(localPath)) {
        throw new ArgumentNullException(nameof(localPath));
      }

      // The client is disposed only after the await finishes, so progress events cannot fire on a
      // disposed client.
      using (var client = new WebClient()) {
        try {
          // ReSharper disable once AccessToDisposedClosure
          // The async operation completed down below is guaranteed to be done before this function returns, so client can never be disposed before the progress changed event is called.
          if (progressCallback != null) {
            client.DownloadProgressChanged += (_, arguments) => progressCallback(arguments.ProgressPercentage);
          }

          await client.DownloadFileTaskAsync(remoteUri, localPath);
        } catch (Exception e) {
          throw DownloadServiceException.CannotDownload(e);
        }
      }
    }
  }

  public sealed class DownloadServiceException : Exception
  {
    /// <summary>
    /// Instances come only from the factory method.
    /// </summary>
    private DownloadServiceException([NotNull] string message, [CanBeNull] Exception innerException) : base(message, innerException) { }

    public static DownloadServiceException CannotDownload([CanBeNull] Exception innerException) => new DownloadServiceException("Cannot download file.", innerException);
  }
}
