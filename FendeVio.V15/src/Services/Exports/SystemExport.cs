/*
 * Base export payload: referenced parts and the exporting vendor's finish list, serialized
 * alongside a system.
 */
using System;
using System.Collections.Generic;
using FendeVio.Entities;

namespace FendeVio.Services.Exports
{
    public class SystemExport
    {
        public List<Part> Parts { get; set; }

        [Obsolete]
        public List<string> Finishes { get; set; }

        public List<Finish> FinishList { get; set; }
    }

}
