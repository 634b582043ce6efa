using System;
using System.Threading.Tasks;

namespace FendeVio.Core.Networking
{
    public interface IDownloadService
    {
        Task Download(Uri remoteUri, string localPath, Action<int> progressCallback);
    }
}
