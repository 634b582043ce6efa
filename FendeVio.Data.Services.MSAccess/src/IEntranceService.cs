/*
 * Non-COM source of Entrance entities, returned as a generic enumerable.
 */
using FendeVio.Entities;
using System.Collections.Generic;

namespace FendeVio.Data.Services.MSAccess
{
    public interface IEntranceService
    {
        IEnumerable<Entrance> Find();
    }
}
