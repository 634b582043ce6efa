/*
 * Gathers a job's misc parts for the final parts step. CompileMiscPartList reads Job, so Job must
 * be set first. It merges every elevation's generated parts with the manual parts stored for the
 * job, then publishes the results through three properties.
 */
using System.Runtime.InteropServices;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Services.Processing
{
    [ComVisible(true), Guid("cbe1fe5c-d60d-4df9-9b74-54751e75f903"), ClassInterface(ClassInterfaceType.None)]
    public class MiscPartListGenerator : IMiscPartListGenerator
    {

        private readonly IMiscJobPartService miscJobPartService;

        public MiscPartListGenerator(IMiscJobPartService miscJobPartService)
        {
            this.miscJobPartService = miscJobPartService;
        }

        public Job Job { get; set; }
        public MiscPartList GeneratedMiscParts { get; set; }
        public MiscPartList AddedMiscParts { get; set; }
        public MiscPartList CompiledMiscParts { get; set; }

        public void CompileMiscPartList()
        {
            var generatedMiscPartList = new MiscPartList();
            var addedMiscPartList = new MiscPartList();

            foreach (var elevation in Job.Elevations)
            {
                generatedMiscPartList.AddRange(elevation.GeneratedMiscParts);
                addedMiscPartList.AddRange(elevation.GeneratedMiscParts);
            }


            // Manual parts are loaded from storage by job id, not from the elevations.
            var manualMiscPartList = miscJobPartService.FindListByJobId(Job.Id);

            foreach (MiscPart item in manualMiscPartList)
            {
                addedMiscPartList.Add(item);
            }

            // CompiledMiscParts receives the merged list, while AddedMiscParts receives only the
            // stored manual parts.
            CompiledMiscParts = addedMiscPartList;
            GeneratedMiscParts = generatedMiscPartList;
            AddedMiscParts = manualMiscPartList;
        }
    }
}
