/*
 * Holds a Job and three cut lists as properties beside a parameterless, void CompileCutList, so
 * compiling works through those properties; a separate event interface signals its start and end.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Services.Processing
{
    [Guid("1b16d959-b6e2-4e3a-9082-7c1209f1e732")]
    [ComVisible(true)]
    public interface ICutListGenerator
    {
        Job Job { get; set; }
        CutListItems GeneratedCutsListItems { get; set; }
        CutListItems ModifiedCutsListItems { get; set; }
        CutListItems CompiledCutList { get; set; }   
        void CompileCutList();
    }

    /// <summary>
    /// COM event source; late-bound sinks bind to dispatch ids 1 and 2, so changing them breaks
    /// existing clients.
    /// </summary>
    [Guid("586C5623-BA4B-4FFA-8C97-D215BDB1E602")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICutListGeneratorEvents {
        [DispId(1)]
        void CutListCompiling();
        [DispId(2)]
        void CutListCompiled();
    }

}
