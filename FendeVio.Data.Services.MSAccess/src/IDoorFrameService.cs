/*
 * Door frame storage with a read-only ADODB connection and a vendor directory path. It can insert
 * and update, and look up one frame by id or by elevation and panel number, with components
 * included unless false is passed. It lists all frames, or those for a job or an elevation, and
 * deletes by id, job or elevation. The IEnumerable lists are hidden from COM.
 */
using ADODB;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [Guid("95c90ce9-87f0-4ca9-bcfd-0413d276f2d2")]
    [ComVisible(true)]
    public interface IDoorFrameService
    {
        void Insert(DoorFrame doorFrame);

        void Update(DoorFrame doorFrame);

        Connection Connection { get; }

        string VendorDirectory { get; }

        DoorFrame FindOne(int doorFrameId, bool includeComponents = true);

        DoorFrame FindOne(int elevationId, int panelNumber, bool includeComponents = true);

        [ComVisible(false)]
        IEnumerable<DoorFrame> Find();

        [ComVisible(false)]
        IEnumerable<DoorFrame> FindByJobId(int jobId);

        DoorFrames FindByElevationId(int elevationId);

        void DeleteById(int id);

        void DeleteByJobId(int jobId);

        void DeleteByElevationId(int elevationId);
    }
}
