/*
 * Deep-copies a framing system by writing it to JSON and reading it back, and makes a variant of
 * that copy whose ids are cleared. CloneForDB builds on Clone, so both copies share no object
 * references with the source. Members that Json.NET does not write, or cannot set on reading, come
 * back with their constructor defaults.
 */
using Newtonsoft.Json;

namespace FendeVio.Entities.Cloning
{
    /// <summary>
    /// Used by cloning FramingSystem
    /// </summary>
    public class FramingSystemCloner
    {
        //...................................................................................
        public FramingSystem Clone(FramingSystem source)
        //...................................................................................
        {
            // Invariant culture on both the write and the read makes numbers and dates format the
            // same way on each side, whatever the machine's locale.
            var serialized = JsonConvert.SerializeObject(source,
                new JsonSerializerSettings
                {
                    Culture = System.Globalization.CultureInfo.InvariantCulture
                });
            return JsonConvert.DeserializeObject<FramingSystem>(serialized,
                                    new JsonSerializerSettings
                                    {
                                        Culture = System.Globalization.CultureInfo.InvariantCulture
                                    });
         }

        /// <summary>
        /// Makes sure that the Id is set to 0 for all ComponentParts
        /// </summary>
        public FramingSystem CloneForDB(FramingSystem source)
        {
            // The ids are cleared on the copy only, so the source system keeps its own ids.
            var result = Clone(source);
            // Every part of every component list is reset, so the copy carries none of the
            // source's part or system ids.
            foreach (var componentPartList in result.Components.Values)
            {
                foreach (var componentPart in componentPartList)
                {
                    componentPart.Id = 0;
                    componentPart.SystemId = 0;
                }
            }
            result.Id = 0;
            return result;
        }


    }
}
