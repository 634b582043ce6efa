using Newtonsoft.Json;

namespace FendeVio.Entities
{
    /// <summary>
    /// Dictionary of ComponentPartList's for quick lookup by component id
    /// </summary>
    public interface IComponentDictionary
    {
        /// <summary>
        /// To get item by ComponentId
        /// </summary>
        ComponentPartList this[int index] { get; set; }
        /// <summary>
        /// Number of elements
        /// </summary>
        int Count { get; }
        /// <summary>
        /// Do we have this component id?
        /// </summary>
        bool ContainsKey(int key);
        /// <summary>
        /// Adds new Component List
        /// </summary>
        void Add(int key,ComponentPartList componentParts);
        /// <summary>
        /// Converts the dictionary to a list of components
        /// </summary>
        ComponentList GetComponents();

    }

}
