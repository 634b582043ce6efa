/*
 * Copies a file response's stream into a new memory stream and rewinds it to position zero, so the
 * caller reads the whole content from the start.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using FendeVio.Data.Contracts;

namespace FendeVio.UI.Main;

public static class FileResponseExtensions
{
    public static async Task<System.IO.MemoryStream> ToEyeshotCompatibleStream(this FileResponse fileResponse)
    {
        if (fileResponse == null)
            throw new ArgumentNullException(nameof(fileResponse));

        MemoryStream ms = new MemoryStream();
        await fileResponse.Stream.CopyToAsync(ms);
        ms.Position = 0;

        return ms;
    }
}
