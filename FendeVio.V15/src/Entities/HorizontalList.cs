/*
 * A COM-visible list of horizontal records that COM callers can enumerate without generics.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
	[ComVisible(true)]
	[Guid("53D1F7EC-99BC-46AE-BA80-4C7FE5917F3F")]
	[ClassInterface(ClassInterfaceType.None)]
	public class HorizontalList : List<MetaHorizontal>, IHorizontalList
	{
		/// <summary>
		/// Explicit interface member returning the list's own enumerator for COM.
		/// </summary>
		System.Collections.IEnumerator IHorizontalList.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
