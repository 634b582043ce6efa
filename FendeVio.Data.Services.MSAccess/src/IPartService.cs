/*
 * Exposes to COM storage of Part records: lookup by id or part number, listing all or per framing
 * system, update, delete and per-column price handling.
 */
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("43bea340-9886-416c-9a6b-31259c9b6fb7")]
    public interface IPartService
    {
        void Insert(Part part);
        
        Part FindOne(int partId);

        Part FindOne(string partNumber);

        /// <summary>
        /// Generic results are hidden from COM; the PartList methods give COM clients the full and
        /// per-framing-system listings.
        /// </summary>
        [ComVisible(false)]
        IEnumerable<Part> FindByPartNumber(string partNumber);

        PartList FindPartListByFramingSystem(int framingSystemId);
        
        [ComVisible(false)]
        IEnumerable<Part> FindPartsByFramingSystem(int framingSystemId);
        
        [ComVisible(false)]
        IEnumerable<Part> FindAll();
        
        PartList Find();

        void DeleteOne(int partId);

        void Update(Part part);

        /// <summary>
        /// Takes an int index of the same kind HasPricesInColumn checks.
        /// </summary>
        void ClearAllPricesForFinish(int index);

        bool HasPricesInColumn(int index);
    }
}
