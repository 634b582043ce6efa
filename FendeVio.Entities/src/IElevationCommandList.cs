using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    public interface IElevationCommandList
    {
        ElevationCommand this[int index] { get; set; }
        int Count { get; }
        void Add(ElevationCommand elevationCommand);
        /// <summary>
        /// Hide the Visual Basic 6 iterator for the collection
        /// </summary>
        /// <returns></returns>
        [DispId(-4)]
        IEnumerator GetEnumerator();
        /// <summary>
        /// Takes a command type name and returns an index within commands of that type.
        /// </summary>
        int GetLastCommandIndex(string commandType);
        /// <summary>
        /// Returns a new list holding only commands of the given type.
        /// </summary>
        ElevationCommandList FindCommandsByType(string commandType);
        /// <summary>
        /// Finds an element in the list by id
        /// </summary>
        ElevationCommand Find(int id);
        /// <summary>
        /// Finds the command by name/index in elevation.
        /// </summary>
        ElevationCommand Find(string commandName, int commandIndex);
    }
}
