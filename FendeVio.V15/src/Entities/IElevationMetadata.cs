/*
 * Exposes read-only arch, panel and vertical list properties plus a Clear method to COM.
 */
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [Guid("A3D4FF26-84E1-4686-ABDC-CBA64465D61D")]
    [ComVisible(true)]
    public interface IElevationMetadata
    {
        ArchList Arches { get; }

        PanelList Panels { get; }

        VerticalList Verticals { get; }

        void Clear();
    }
}
