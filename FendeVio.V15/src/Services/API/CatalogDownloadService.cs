/*
 * Fetches the list of downloadable catalogs as JSON and streams a chosen catalog file into a
 * temporary file. Both requests go through one HttpClient created per service instance, which
 * sends the app version as User-Agent and asks for JSON. DownloadCatalog reports progress through
 * a callback and returns the temp file path, leaving that file for the caller to use and remove.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace FendeVio.Services.API
{
    public class CatalogDownloadService : ICatalogDownloadService
    {
        private const string catalogListEndpoint = "https://catalog-host.example/_functions/catalogs";
        private readonly HttpClient client;
        private readonly IAppService appService;
        private const double BYTES_TO_MEGABYTES = 1024.0 * 1024.0; // 1024 Bytes per Kilobyte, 1024 KB per MB

        public CatalogDownloadService(IAppService appService)
        {
            client = new HttpClient();
            client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", $"WBP/{appService.AppVersion}");
            client.DefaultRequestHeaders.TryAddWithoutValidation("Accept", "application/json");
            this.appService = appService;
        }

        public async Task<List<AvailableCatalog>> GetAvailableCatalogs()
        {
            // The base address is set on the first call only, because HttpClient rejects changes
            // to it once a request has been sent.
            if (client.BaseAddress == null)
            {
                client.BaseAddress = new Uri("https://catalog-host.example/");
            }
            var endpoint = $"_functions/catalogs?v={appService.AppVersion.ToString()}";
            var response = await client.GetAsync(endpoint);
            // A non-success status returns null rather than throwing, so callers must check for
            // null; transport failures still throw from GetAsync.
            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                // Invariant culture makes parsing of values such as PublishedAt independent of the
                // user's locale.
                var responseBody = JsonConvert.DeserializeObject<List<AvailableCatalog>>(content, new JsonSerializerSettings()
                {
                    Culture = CultureInfo.InvariantCulture
                });

                return responseBody;
            }
            
            // There was an error retrieving the list
            return null;
        }


        public async Task<string> DownloadCatalog(string link, Action<double, double> progress, CancellationToken cancellationToken)
        {
            var uri = new Uri(link);
            // Only the catalog host itself or one of its subdomains passes. The leading dot in the
            // suffix check makes a host that merely ends with the same letters fail.
            if (uri.Host != "catalog-host.example" && !uri.Host.EndsWith(".catalog-host.example"))
            {
                throw new InvalidOperationException("Catalog source must be catalog-host.example or one of its subdomains.");
            }

            // ResponseHeadersRead returns once the headers arrive, so the body is streamed in
            // chunks instead of being buffered whole in memory.
            using (var response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead))
            using (var downloadStream = await response.Content.ReadAsStreamAsync())
            {
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception(string.Format("Request for file failed with status code {0}", response.StatusCode));
                }

                // Content-Length must be present and fit in an int; First throws
                // InvalidOperationException when the header is missing.
                int totalBytes = Int32.Parse(response.Content.Headers.First(h => h.Key.Equals("Content-Length")).Value.First());
                var tempOutputFile = Path.GetTempFileName();
                using (var fileStream = File.Open(tempOutputFile, FileMode.Create))
                {
                    int totalRead = 0;
                    int totalReads = 0;
                    var buffer = new byte[8192];
                    var isMoreToRead = true;

                    do
                    {
                        // Cancellation is observed on each chunk read and write, and a zero-byte
                        // read marks the end of the stream.
                        var read = await downloadStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);

                        if (read == 0)
                        {
                            isMoreToRead = false;
                        }
                        else
                        {
                            await fileStream.WriteAsync(buffer, 0, read, cancellationToken);

                            totalRead += read;
                            totalReads += 1;

                            // Progress fires every 100 non-empty reads, at most 819,200 bytes
                            // apart with the 8192-byte buffer. A download that finishes in fewer
                            // than 100 reads never reports.
                            if (totalReads % 100 == 0)
                            {
                                // Normalize to Megabytes
                                var totalMbRead = totalRead / 1000000;
                                // The percentage is computed in double, so 4,194,304 of 8,388,608
                                // bytes gives 50.0.
                                var totalPercentRead = (double)totalRead / totalBytes * 100.0;
                                progress.Invoke(totalMbRead, totalPercentRead);
                            }
                        }
                    }
                    while (isMoreToRead);

                    return tempOutputFile;
                }
            }
        }
    }
}
