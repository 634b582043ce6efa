using System.Windows.Forms;

namespace vdScrollableControl
{
	public static class Dump
	{
		/// <summary>
		/// Always reports true; assignments are accepted and discarded.
		/// </summary>
		public static bool StartUp
		{ 
			get{ return true; }
			set{ } 
		}
	}
}
