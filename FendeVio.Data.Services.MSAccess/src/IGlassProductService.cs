/*
 * Exposes to COM insert, update and id lookup for GlassProduct over a settable ADO connection.
 */
using ADODB;
using FendeVio.Entities;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    public interface IGlassProductService
    {
        void Insert(GlassProduct glassProduct);
        void Update(GlassProduct glassProduct);
        Connection Connection { get; set; }

        GlassProduct FindOne(int glassId);
    }
}
