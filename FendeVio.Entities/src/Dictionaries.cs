using Newtonsoft.Json;

namespace FendeVio.Entities
{
    /// <summary>
    /// Dictionary of ComponentType's for quick lookup by id
    /// </summary>
    public interface IComponentTypeIdDictionary
    {
        /// <summary>
        /// The parameter name says component id but the key is the ComponentType id.
        /// </summary>
        bool ContainsKey(int componentId);
        ComponentType this[int index] { get; set; }
        int Count { get; }

    }

    /// <summary>
    /// Dictionary of ComponentType's for quick lookup by name
    /// </summary>
    public interface IComponentTypeNameDictionary
    {
        /// <summary>
        /// Lookup key is the type name despite the parameter being called componentId.
        /// </summary>
        bool ContainsKey(string componentId);
        ComponentType this[string index] { get; set; }
        int Count { get; }

    }

}
