using System;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess.Migration
{
	/// <summary>
	/// Migration reference. This class is Newtonsoft.Json compatible.
	/// </summary>
	[ComVisible(false)]
	public class Migration
	{
		public Guid Id { get; set; }
		public DateTime DateCompleted { get; set; }
	}
}
