using System;

namespace FendeVio.Core.Interop
{
    public interface IInteropService
    {
        bool OpenBrowser(Uri uri);
    }
}
