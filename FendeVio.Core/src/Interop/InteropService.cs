/*
 * Opens a URI with the operating system's default handler by passing its absolute form to
 * Process.Start. It returns false if launching throws, and throws itself on a null URI.
 */
using System;

namespace FendeVio.Core.Interop
{
    public sealed class InteropService : IInteropService
    {
        bool IInteropService.OpenBrowser(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));

            try
            {
                using (System.Diagnostics.Process.Start(uri.AbsoluteUri))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
