/*
 * A COM-visible list of vertical records with an untyped enumerator for COM callers.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
	[ComVisible(true)]
	[Guid("61ECF3FC-88CD-47E7-85D3-C796B527E20A")]
	[ClassInterface(ClassInterfaceType.None)]
	public class VerticalList : List<MetaVertical>, IVerticalList
	{
		System.Collections.IEnumerator IVerticalList.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
