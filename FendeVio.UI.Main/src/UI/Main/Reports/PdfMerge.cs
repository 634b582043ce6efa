/*
 * Copies every page of the given in-memory PDFs, in list order, into one new document and returns
 * its saved bytes. Null or zero-length entries are skipped, so they add no pages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace FendeVio.UI.Main.Reports
{
    /// <summary>
    /// Merges in-memory PDFs in array order.
    /// </summary>
    public static class PdfMerge
    {
        public static byte[] Merge(IReadOnlyList<byte[]> pdfs)
        {
            if (pdfs == null)
            {
                throw new ArgumentNullException(nameof(pdfs));
            }

            using var output = new PdfDocument();

            foreach (var pdf in pdfs)
            {
                if (pdf == null || pdf.Length == 0)
                {
                    continue;
                }

                using var stream = new MemoryStream(pdf);
                // Import mode is what allows pages from this document to be added to the output.
                // Each input stream and document is disposed at the end of its loop pass, after
                // its pages have been copied.
                using var input = PdfReader.Open(stream, PdfDocumentOpenMode.Import);
                for (var i = 0; i < input.PageCount; i++)
                {
                    output.AddPage(input.Pages[i]);
                }
            }

            using var dest = new MemoryStream();
            output.Save(dest, false);
            return dest.ToArray();
        }
    }
}
