/*
 * Exposes to COM the maintenance of part types held as plain strings: existence check, insert,
 * rename, reference rename and delete.
 */
using FendeVio.Entities.Lists;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("65D27538-E5BA-45AF-8910-1C929EAF14EA")]
    public interface IPartTypeService
    {
        /// <summary>
        /// The IEnumerable&lt;string&gt; listing is .NET-only; Find returns an ObjectList for COM.
        /// </summary>
        [ComVisible(false)]
        IEnumerable<string> FindAll();

        ObjectList Find();

        bool Exists(string partType);

        void Insert(string partType);

        void Update(string fromPartType, string toPartType);

        void UpdateAllReferences(string fromPartType, string toPartType);

        void Delete(string partType);
    }
}
