/*
 * Exposes to COM insert, update and per-user lookup of UserDefaults over a settable ADO
 * connection.
 */
using System.Runtime.InteropServices;
using ADODB;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("43101390-AF08-4BE8-9AA8-EA872BB09DF3")]
    public interface IUserDefaultsService
    {
        UserDefaults FindOne(int userId);

        void Insert(UserDefaults systemDefault);

        void Update(UserDefaults systemDefault);

        Connection Connection { get; set; }
    }
}
