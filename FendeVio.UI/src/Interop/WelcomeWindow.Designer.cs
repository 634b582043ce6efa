using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.InteropFormTools;

namespace Interop
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("fc8f6b27-a2f7-4274-ba70-3e974cc1ec47")]
    [ComSourceInterfaces(typeof(IWelcomeWindowEventSink))]
    public class WelcomeWindow : InteropFormProxyBase
    {
	    public WelcomeWindow() : base()
	    {
		    FormInstance = new FendeVio.UI.Forms.Users.WelcomeWindow();
		    RegisterFormInstance();
	    }

	    public virtual bool DoNotShowNextTime
	    {
		    get
		    {
			    return (((FendeVio.UI.Forms.Users.WelcomeWindow) FormInstance).DoNotShowNextTime);
		    }
		    set
		    {
			    ((FendeVio.UI.Forms.Users.WelcomeWindow) FormInstance).DoNotShowNextTime = value;
		    }
	    }

	    public virtual string Url
	    {
		    get
		    {
			    return (((FendeVio.UI.Forms.Users.WelcomeWindow) FormInstance).Url);
		    }
		    set
		    {
			    ((FendeVio.UI.Forms.Users.WelcomeWindow) FormInstance).Url = value;
		    }
	    }

	    [DebuggerStepThrough]
	    public virtual void Initialize(int userId, string version, object userSettingsService)
	    {
		    UnregisterFormInstance();
		    FormInstance = new FendeVio.UI.Forms.Users.WelcomeWindow(userId, version, (FendeVio.Data.Services.MSAccess.IUserSettingsService) userSettingsService);
		    RegisterFormInstance();
	    }

	    public event FendeVio.UI.Forms.Users.WelcomeWindow.OpenFormHandler OpenFormRaised;
	    protected override void HookCustomEvents()
	    {
		    ((FendeVio.UI.Forms.Users.WelcomeWindow) FormInstance).OpenFormRaised += castFormInstance_OpenFormRaised;
	    }

	    void castFormInstance_OpenFormRaised(string formName)
	    {
		    OpenFormRaised?.Invoke(formName);
	    }

    }
}
