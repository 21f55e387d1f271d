using System;
using System.IO;

namespace CatChecker.TestLibrary.Tests
{
    /// <summary>
    /// ändert eine Einstellung in conf/ neben der Bibliothek für die Dauer eines Aufrufs
    /// </summary>
    public static class Settings
    {
        private static void write(string path, string text)
        {
            File.WriteAllText(path + ".tmp", text);
            File.Move(path + ".tmp", path, true);
        }

        public static void whileReplaced(string confName, string oldText, string newText, Action run)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "conf", confName + ".xml");
            string settings = File.ReadAllText(path);
            write(path, settings.Replace(oldText, newText));
            try
            {
                run();
            }
            finally
            {
                write(path, settings);
            }
        }
    }
}
