/*
 * Exposes to COM storage of ComponentPart rows grouped by system id, with deletes that narrow from
 * a whole system to one component to a single indexed entry or a given ComponentPart.
 */
using FendeVio.Entities;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("2ce76d32-61eb-4217-9878-5f5f17e2aefc")]
    public interface IFramingComponentPartService
    {
        void Insert(ComponentPart componentPart);
        ComponentPart FindOne(int id);
        ComponentPartList FindBySystemId(int elevationId);
        void DeleteBySystemId(int systemId);
        void DeleteByComponentId(int systemId, int componentId);
        void DeleteOne(int systemId, int componentId, int index);
        /// <summary>
        /// COM has no overloading, so type-library export gives one of the two DeleteOne methods a
        /// decorated name.
        /// </summary>
        void DeleteOne(ComponentPart originalCP);
    }
}
