// Stand-in for kernel32.dll's CloseHandle, with which ImpersonationService releases its logon
// token (on Windows this is its P/Invoke declaration): the stand-in logon token of Advapi32.cs
// holds nothing to release.
using System;

namespace CatChecker.ServicesLibrary
{
    internal static class Kernel32
    {
        internal static bool CloseHandle(IntPtr handle)
        {
            return handle != IntPtr.Zero;
        }
    }
}
