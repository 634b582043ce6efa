using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.InteropFormTools;

namespace Interop
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("6e7c44d2-a7bc-4f20-aa2f-81932c78f7e9")]
    public class UserDetailsWindow : InteropFormProxyBase
    {
	    public UserDetailsWindow() : base()
	    {
		    FormInstance = new FendeVio.UI.Forms.Users.UserDetailsWindow();
		    RegisterFormInstance();
	    }

	    [DebuggerStepThrough]
	    public virtual void Initialize(object userService)
	    {
		    UnregisterFormInstance();
		    FormInstance = new FendeVio.UI.Forms.Users.UserDetailsWindow((FendeVio.Data.Services.MSAccess.IUserService) userService);
		    RegisterFormInstance();
	    }

	    [DebuggerStepThrough]
	    public virtual void Activate_EditUser(string licenseEmail)
	    {
		    ((FendeVio.UI.Forms.Users.UserDetailsWindow) FormInstance).Activate_EditUser(licenseEmail);
	    }

	    [DebuggerStepThrough]
	    public virtual void Activate_NewUser(object licenseToken)
	    {
		    ((FendeVio.UI.Forms.Users.UserDetailsWindow) FormInstance).Activate_NewUser(licenseToken);
	    }

	    [DebuggerStepThrough]
	    public virtual void Activate_ConfirmUser(int userId, string licenseEmail)
	    {
		    ((FendeVio.UI.Forms.Users.UserDetailsWindow) FormInstance).Activate_ConfirmUser(userId, licenseEmail);
	    }
    }

}
