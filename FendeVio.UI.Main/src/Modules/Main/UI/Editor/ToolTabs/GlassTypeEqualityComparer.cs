/*
 * Treats two GlassType objects as equal when their Id values match, and hashes the Id, so sets and
 * dictionaries group by Id alone.
 */
using System.Collections.Generic;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    public class GlassTypeEqualityComparer : IEqualityComparer<GlassType>
    {
        public bool Equals(GlassType x, GlassType y)
        {
            return x.Id == y.Id;
        }

        public int GetHashCode(GlassType obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
