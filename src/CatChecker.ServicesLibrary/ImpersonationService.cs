using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

using CatChecker.Library;

namespace CatChecker.ServicesLibrary
{
    /// <summary>
    /// Meldet sich mit dem LoginItem an (neue Anmeldeinformationen für Netzwerkzugriffe)
    /// und nimmt dessen Identität an
    /// </summary>
    public class ImpersonationService
    {
        private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        private const int LOGON32_PROVIDER_WINNT50 = 3;

        private LoginItem _loginItem;

        public LoginItem loginItem
        {
            get { return _loginItem; }
            set { _loginItem = value; }
        }

        public void impersonateToLoginItem()
        {
            IntPtr token;
            if (!Advapi32.LogonUser(_loginItem.user, _loginItem.domain, _loginItem.pass, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_WINNT50, out token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Anmeldung als " + _loginItem.domain + "\\" + _loginItem.user + " fehlgeschlagen");
            }
            try
            {
                if (!Advapi32.ImpersonateLoggedOnUser(token))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "Identitätswechsel zu " + _loginItem.domain + "\\" + _loginItem.user + " fehlgeschlagen");
                }
            }
            finally
            {
                Kernel32.CloseHandle(token);
            }
        }
    }
}
