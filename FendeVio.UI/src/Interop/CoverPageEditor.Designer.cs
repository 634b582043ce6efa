using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.InteropFormTools;

namespace Interop
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("96eedf32-5058-4e65-870d-c936b076b615")]
    public class CoverPageEditor : InteropFormProxyBase
    {
	    public virtual FendeVio.Entities.CoverPageData CoverPageData
	    {
		    get
		    {
			    return (((FendeVio.UI.Forms.Cad.CoverPageEditor) FormInstance).CoverPageData);
		    }
	    }

	    public CoverPageEditor() : base()
	    {
		    FormInstance = new FendeVio.UI.Forms.Cad.CoverPageEditor();
		    RegisterFormInstance();
	    }

	    public virtual int JobId
	    {
		    get
		    {
			    return (((FendeVio.UI.Forms.Cad.CoverPageEditor) FormInstance).JobId);
		    }
		    set
		    {
			    ((FendeVio.UI.Forms.Cad.CoverPageEditor) FormInstance).JobId = value;
		    }
	    }

	    [DebuggerStepThrough]
	    public virtual void Initialize(object coverPageService, object liteService, object framingSystemService, object stockListItemService)
	    {
		    UnregisterFormInstance();
		    FormInstance = new FendeVio.UI.Forms.Cad.CoverPageEditor(
			    (FendeVio.Data.Services.MSAccess.ICoverPageService) coverPageService,
			    (FendeVio.Data.Services.MSAccess.ILiteService) liteService,
			    (FendeVio.Data.Services.MSAccess.IFramingSystemService) framingSystemService,
			    (FendeVio.Data.Services.MSAccess.IStockListItemService) stockListItemService);
		    RegisterFormInstance();
	    }

	    [DebuggerStepThrough]
	    public virtual void CloseClicked()
	    {
		    ((FendeVio.UI.Forms.Cad.CoverPageEditor) FormInstance).CloseClicked();
	    }

	    [DebuggerStepThrough]
	    public virtual void CreateCoverPageClicked()
	    {
		    ((FendeVio.UI.Forms.Cad.CoverPageEditor) FormInstance).CreateCoverPageClicked();
	    }

	    [DebuggerStepThrough]
	    public virtual void CreateTitleBlockClicked()
	    {
		    ((FendeVio.UI.Forms.Cad.CoverPageEditor) FormInstance).CreateTitleBlockClicked();
	    }

	    [DebuggerStepThrough]
	    public virtual void SaveAsDefaultsClicked()
	    {
		    ((FendeVio.UI.Forms.Cad.CoverPageEditor) FormInstance).SaveAsDefaultsClicked();
	    }

	    [DebuggerStepThrough]
	    public virtual void RestoreDefaultsClicked()
	    {
		    ((FendeVio.UI.Forms.Cad.CoverPageEditor) FormInstance).RestoreDefaultsClicked();
	    }
    }

}
