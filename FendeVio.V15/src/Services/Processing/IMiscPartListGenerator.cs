/*
 * Holds a Job and generated, added and compiled misc part lists beside a parameterless
 * CompileMiscPartList, so compiling works through these properties.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Services.Processing
{
    [Guid("189f775f-b925-4740-9082-9cde2c12e710")]
    [ComVisible(true)]
    public interface IMiscPartListGenerator
    {
        Job Job { get; set; }
        MiscPartList GeneratedMiscParts { get; set; }
        MiscPartList AddedMiscParts { get; set; }
        MiscPartList CompiledMiscParts { get; set; }
        void CompileMiscPartList();
    }
}
