using System.Runtime.InteropServices;
using FendeVio.Services;
using FendeVio.UIFramework.Dialogs;

namespace FendeVio.UI.Controls
{
	/// <summary>
	/// Carries the services the cut list and stock list controls need from the composition root
	/// (Container.GetCutListViewInjectionProxy) to the control, through the COM host.
	/// </summary>
	[ComVisible(true)]
	[Guid("3B0F4C71-6A7E-4D59-9E0B-8C2F1D64A5E3")]
	[ClassInterface(ClassInterfaceType.None)]
	public class CutListViewInjectionProxy
	{
		public CutListViewInjectionProxy(IFileService fileService, IFormNavigationService formNavigationService)
		{
			FileService = fileService;
			FormNavigationService = formNavigationService;
		}

		public IFileService FileService { get; }

		public IFormNavigationService FormNavigationService { get; }
	}
}
