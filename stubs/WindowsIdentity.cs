// Stand-in for System.Security.Principal.WindowsIdentity (Windows only): the identity
// this process runs as, named DOMAIN\user as on Windows.
using System;

namespace System.Security.Principal
{
    public class WindowsIdentity
    {
        private string _name;

        private WindowsIdentity(string name)
        {
            _name = name;
        }

        public static WindowsIdentity GetCurrent()
        {
            return new WindowsIdentity(Environment.UserDomainName + @"\" + Environment.UserName);
        }

        public string Name
        {
            get { return _name; }
        }
    }
}
