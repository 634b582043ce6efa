/*
 * Holds the panel, vertical and arch collections that describe an elevation's layout, and can
 * empty all three at once.
 */
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
	[ComVisible(true)]
	[Guid("6E346A19-B34D-45A0-8825-85E364E399F8")]
	[ClassInterface(ClassInterfaceType.None)]
	public class ElevationMetadata : IElevationMetadata
	{
		public ElevationMetadata()
		{
			Panels = new PanelList();
			Verticals = new VerticalList();
			Arches = new ArchList();
		}

		
		/// <summary>
		/// Getter-only, so the collections are never replaced; Clear empties them in place and
		/// references held elsewhere stay valid.
		/// </summary>
		public PanelList Panels { get; }
		public VerticalList Verticals { get; }
		public ArchList Arches { get; }

		public void Clear()
		{
			Panels.Clear();
			Arches.Clear();
			Verticals.Clear();
		}
	}
}
