using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using FendeVio.Entities.Lists;

namespace FendeVio.Entities
{
    /// <summary>
    /// The overall Elevation planning container; contains all metadata that are required to make cuts on the elevation
    /// </summary>
    [ComVisible(true)]
    [Guid("BBC45E9B-46FC-41E3-920D-66F162A8F045")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Elevation : ElevationModel, IElevation
    {
        /// <summary>
        /// The derived lists are created empty. GeneratedLites is left null.
        /// </summary>
        public Elevation() {
            Metadata = new ElevationMetadata();
            GeneratedMiscParts = new MiscPartList();
            AssemblyCuts = new AssemblyCutList();
            JobCuts = new JobCutList();
            GeneratedCutList = new CutListItems();
        }

        /// <summary>
        /// Not serialized, which avoids a Job to Elevation cycle in JSON. It is null after loading
        /// until it is reassigned.
        /// </summary>
        [JsonIgnore]
        public Job Job { get; set; }
        /// <summary>
        /// Not serialized, so a deserialized elevation always starts clean.
        /// </summary>
        [JsonIgnore]
        public bool IsDirty { get; set; }

        /// <summary>
        /// the calculated cut list for this elevation
        /// </summary>
        [JsonIgnore]
        public CutListItems GeneratedCutList { get; set; }

        /// <summary>
        /// the calculated misc parts for this elevation
        /// </summary>
        [JsonIgnore]
        public MiscPartList GeneratedMiscParts { get; set; }

        /// <summary>
        /// the calculated manually added lites for this elevation
        /// </summary>
        [JsonIgnore]
        public LiteList GeneratedLites { get; set; }

        /// <summary>
        /// the calculated list of bar codes for this elevation
        /// </summary>
        [JsonIgnore]
        public AssemblyCutList AssemblyCuts { get; set; }

        /// <summary>
        /// the calculated list of job cuts for this elevation
        /// </summary>
        [JsonIgnore]
        public JobCutList JobCuts { get; set; }

        /// <summary>
        /// the internal construction plans for this elevation
        /// </summary>
        [JsonIgnore]
        public ElevationMetadata Metadata { get; set; }
        
    }
}
