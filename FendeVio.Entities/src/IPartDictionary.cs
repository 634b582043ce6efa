namespace FendeVio.Entities
{
    public interface IPartDictionary
    {
        /// <summary>
        /// To get item by key
        /// </summary>
        Part this[int index] { get; set; }
        /// <summary>
        /// Number of elements
        /// </summary>
        int Count { get; }
        /// <summary>
        /// Do we have this key?
        /// </summary>
        bool ContainsKey(int key);
        /// <summary>
        /// Adds new Part
        /// </summary>
        void Add(int key, Part componentParts);
    }
}
