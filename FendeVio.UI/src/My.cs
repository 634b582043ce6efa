/*
 * Creates one InteropToolbox in the static constructor and exposes that shared instance read-only.
 */
using Microsoft.InteropFormTools;

namespace FendeVio.UI
{
	static class My
	{	
		private static readonly InteropToolbox Toolbox;

		static My()
		{
		    Toolbox = new InteropToolbox();
		}
		
		public static InteropToolbox InteropToolbox
		{
			get { return Toolbox; }
		}
	}
}
