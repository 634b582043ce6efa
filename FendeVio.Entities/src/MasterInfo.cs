/*
 * Pairs a Guid identifier with a System.Version value.
 */
using System;

namespace FendeVio.Entities
{
    public class MasterInfo
    {
        public Guid Id { get; set; }
        public Version Version { get; set; }
    }
}
