/*
 * Lists three COM-visible reasons with fixed values 0 to 2, so COM callers can pass them as
 * integers.
 */
using System;
using System.Runtime.InteropServices;

namespace FendeVio.UI.Forms.Users
{
    [Guid("505e712e-2200-403e-8033-650375258cc7")]
    [ComVisible(true)]
    public enum UserDetailsNavigation_Reason
    {
        Edit = 0,
        NewLocalUser = 1,
        ConfirmUserDetails = 2
    }
}
