using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.InteropFormTools;

namespace Interop
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("aa5a7e44-5008-4b1c-a5d2-0ef9c11076ec")]
    public class GlassTypesForm : InteropFormProxyBase
    {
	    public GlassTypesForm() : base()
	    {
	    }

	    public GlassTypesForm(FendeVio.Data.Services.MSAccess.IGlassTypeService glassTypeService) : base()
	    {
		    FormInstance = new FendeVio.UI.Forms.Glass.GlassTypesForm(glassTypeService);
		    RegisterFormInstance();
	    }

	    [DebuggerStepThrough]
	    public virtual void Initialize(FendeVio.Data.Services.MSAccess.GlassTypeService glassTypeService)
	    {
		    UnregisterFormInstance();
		    FormInstance = new FendeVio.UI.Forms.Glass.GlassTypesForm(glassTypeService);
		    RegisterFormInstance();
	    }
    }

}
