/*
 * COM-visible contract with two methods, each taking a catalog file path and returning an ADODB
 * Connection.
 */
using System;
using System.Runtime.InteropServices;
using ADODB;
using Ninject.Activation;
using FendeVio.Entities;
using Connection = ADODB.Connection;

namespace FendeVio.Services
{
    [Guid("BB10D863-D9B8-4756-A426-0E42A0B25A4A")]
    [ComVisible(true)]
    public interface ICatalogOpenerService
    {
        Connection ChangeActiveCatalog(string catalogFilePath);
        Connection OpenAndUpdateCatalog(string catalogFilePath);
    }
}
