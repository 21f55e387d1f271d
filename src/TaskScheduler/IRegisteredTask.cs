using TaskScheduler;
using System;
using System.Runtime.InteropServices;
using System.Reflection;

namespace TaskScheduler {
    [DefaultMember("Path")]
    [TypeIdentifier]
    [Guid("9C86F320-DEE3-4DD1-B972-A303F26B061E")]
    [ComImport]
    public interface IRegisteredTask
    {
        string Name
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1)]
            get;
        }
    }
}
