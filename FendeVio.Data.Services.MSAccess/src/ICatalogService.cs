using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// COM-visible catalog contract. The methods that return IEnumerable are hidden from COM.
    /// </summary>
    [ComVisible(true)]
    [Guid("31CC528A-5CBE-41C4-AA19-65E61E420D43")]
    public interface ICatalogService
    {
        Catalog FindOne(int catalogId);

        /// <summary>
        /// Looks up a catalog by user and file path, not by id.
        /// </summary>
        Catalog FindOne(string userId, string filePath);

        [ComVisible(false)]
        IEnumerable<Catalog> Find();

        void Insert(Catalog catalog);

        [ComVisible(false)]
        IEnumerable<Catalog> FindForUserId(string uid);

        /// <summary>
        /// Changes only the last-opened value; use Update to save other changes.
        /// </summary>
        void UpdateLastOpened(int id);
        
        /// <summary>
        /// Use this to SAVE any changes you have made to the catalog
        /// </summary>
        /// <param name="catalog"></param>
        void Update(Catalog catalog);

        void Delete(int id);
    }
}
