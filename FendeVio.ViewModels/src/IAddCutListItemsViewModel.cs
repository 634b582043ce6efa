using System.Runtime.InteropServices;
using FendeVio.Entities.Lists;
using FendeVio.Entities;
using System;
using FendeVio.ViewModels;

namespace FendeVio.ViewModels
{
    // Interface IAddCutListItemsViewModel
    [Guid("B011B614-23FE-4B45-B3BC-9CAB6F0B7F3E")]
    [ComVisible(true)]
    public interface IAddCutListItemsViewModel
    {
        // Property ElevationsById
        ElevationDictionary ElevationsById { get; set; }

        // Property Elevations
        ElevationList Elevations { get; set; }

        // Method Activate
        void Activate(int jobId);
    }
}
