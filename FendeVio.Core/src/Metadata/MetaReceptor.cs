using System.Collections.Generic;
using FendeVio.Models.Assemblies;

namespace FendeVio.Core.Metadata
{
    /// <summary>
    /// A receptor assembly with the runs it is cut into.
    /// </summary>
    public class MetaReceptor
    {
        public ReceptorAssembly Assembly { get; set; }
        /// <summary>
        /// Reads 0 when the assembly has no vertical trim.
        /// </summary>
        public double VerticalTrim => Assembly.VerticalTrim ?? 0; //do this so that we don't break widget but they will need to fix in the database once ran once through execute data migration
        public double Profile => Assembly.Profile;
        public bool IsAlternate { get; set; }
        public List<ReceptorRun> ReceptorRuns { get; set; } = new List<ReceptorRun>();
    }
}
