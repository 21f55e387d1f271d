// Stand-in for the TaskScheduler.TaskScheduler coclass of Windows' Task Scheduler service,
// which runs on the checked PC: implements the interfaces in src/cclib_tests and answers
// from the stand-in host's file (see StandInHost.cs): <tasks><task name="..." folder="\"/></tasks>.
// Any user is accepted.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using CatChecker.Stubs;

namespace TaskScheduler
{
    public class TaskScheduler : ITaskService
    {
        private XmlElement _host;

        public void Connect(object serverName = null, object user = null, object domain = null, object password = null)
        {
            _host = StandInHost.connect(serverName == null ? Environment.MachineName : serverName.ToString());
        }

        public ITaskFolder GetFolder(string Path)
        {
            List<IRegisteredTask> tasks = new List<IRegisteredTask>();
            foreach (XmlElement task in _host.GetElementsByTagName("task"))
            {
                string folder = task.HasAttribute("folder") ? task.GetAttribute("folder") : @"\";
                if (string.Equals(folder, Path, StringComparison.OrdinalIgnoreCase))
                {
                    tasks.Add(new RegisteredTask(task.GetAttribute("name")));
                }
            }
            return new TaskFolder(tasks);
        }

        private class TaskFolder : ITaskFolder
        {
            private List<IRegisteredTask> _tasks;

            internal TaskFolder(List<IRegisteredTask> tasks)
            {
                _tasks = tasks;
            }

            public IRegisteredTaskCollection GetTasks(int flags)
            {
                return new RegisteredTaskCollection(_tasks);
            }
        }

        private class RegisteredTaskCollection : IRegisteredTaskCollection
        {
            private List<IRegisteredTask> _tasks;

            internal RegisteredTaskCollection(List<IRegisteredTask> tasks)
            {
                _tasks = tasks;
            }

            public int Count
            {
                get { return _tasks.Count; }
            }

            public IRegisteredTask this[object index]
            {
                get { return _tasks[Convert.ToInt32(index) - 1]; }
            }

            public IEnumerator GetEnumerator()
            {
                return _tasks.GetEnumerator();
            }
        }

        private class RegisteredTask : IRegisteredTask
        {
            private string _name;

            internal RegisteredTask(string name)
            {
                _name = name;
            }

            public string Name
            {
                get { return _name; }
            }
        }
    }
}
