/*
 * Catalog migration over an ADODB Connection: update only when the user approves, returning a
 * bool, or repair and reset; the version here is a string.
 */
using System;
using System.Runtime.InteropServices;

using ADODB;

using FendeVio.Entities;
using FendeVio.Utilities;

namespace FendeVio.Services.Migration
{
    [Guid("122B43D6-BD1E-4E89-B33C-2D7633C086DF")]
    [ComVisible(true)]
    public interface ICatalogUpdateService
    {
        bool UpdateIfApprovedByUser(Connection connection, string appVersion);
        void RepairAndReset(Connection connection);
    }
}
