/*
 * Exposes to COM user storage over a settable ADO connection, with lookups by id, by license email
 * and for unassigned users, plus insert and update.
 */
using ADODB;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("c75f7897-998d-4fb4-ad68-9010e2378188")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IUserService
    {
        Connection Connection { get; set; }
        User FindOneUnassignedById(int id);
        User FindOneByLicenseEmail(string email);
        UserList FindAll();

        /// <summary>
        /// Hidden from COM because of the generic return type; FindAll returns a COM-visible
        /// UserList.
        /// </summary>
        [ComVisible(false)]
        IEnumerable<User> Find();
        User FindOne(int id);
        void Insert(User user);
        void Update(User user);
    }
}
