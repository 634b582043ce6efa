/*
 * One catalog entry deserialized from the catalog list JSON. Json.NET leaves any property the JSON
 * omits at its default.
 */
using System;

namespace FendeVio.Services.API
{
    public class AvailableCatalog
    {
        public string Name { get; set; }
        public string VendorIdentifier { get; set; }
        public string Link { get; set; }
        public DateTime PublishedAt { get; set; }
        public string DbFilePath { get; set; }
        public string Notes { get; set; }
    }

}
