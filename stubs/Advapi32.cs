// Stand-in for the Windows sign-in calls of advapi32.dll that ImpersonationService makes
// (on Windows these are its P/Invoke declarations): a plain stand-in that accepts the
// logon and the impersonation; no password is checked.
using System;

namespace CatChecker.ServicesLibrary
{
    internal static class Advapi32
    {
        internal static bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, out IntPtr token)
        {
            token = new IntPtr(1);
            return true;
        }

        internal static bool ImpersonateLoggedOnUser(IntPtr token)
        {
            return true;
        }
    }
}
