using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Collections;

namespace TaskScheduler {
    [TypeIdentifier]
    [Guid("86627EB4-42A7-41E4-A4D9-AC33A72F2D52")]
    [ComImport]
    public interface IRegisteredTaskCollection : IEnumerable
    {
        int Count
        {
            [DispId(1610743808)]
            get;
        }
        IRegisteredTask this[
            [In]
            [MarshalAs(UnmanagedType.Struct)]
            object index]
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(0)]
            get;
        }
    }
    [DefaultMember("Path")]
    [TypeIdentifier]
    [Guid("8CFAC062-A080-4C15-9A88-AA7C2AF80DFC")]
    [ComImport]
    public interface ITaskFolder
    {
        [DispId(8)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IRegisteredTaskCollection GetTasks([In] int flags);
    }
    [TypeIdentifier]
    [DefaultMember("TargetServer")]
    [ComImport]
    [Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85")]
    public interface ITaskService
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1)]
        ITaskFolder GetFolder(
            [In]
            [MarshalAs(UnmanagedType.BStr)] 
            string Path);

        [DispId(4)]
        void Connect(
            [In]
            [MarshalAs(UnmanagedType.Struct)]
            [Optional] 
            object serverName, 
            
            [In]
            [MarshalAs(UnmanagedType.Struct)]
            [Optional] 
            object user, 
            
            [In]
            [MarshalAs(UnmanagedType.Struct)]
            [Optional] 
            object domain, 

            [In]
            [MarshalAs(UnmanagedType.Struct)]
            [Optional] 
            object password);
    }
}
