using System;

namespace CatChecker.Library.Log
{
    public class LoggerLogType
    {
        /// <summary>
        /// Protokollstufen
        /// </summary>
        public enum Type
        {
            DEBUG = 0,
            INFO = 1,
            ERROR = 2,
            FATAL = 3
        }
    }

    public interface ILogger
    {
        void log(LoggerLogType.Type type, string message);
        void error(string message);
    }

    /// <summary>
    /// Logger, der seine Zeilen auf die Standardfehlerausgabe schreibt
    /// </summary>
    public class Logger : ILogger
    {
        private string _name;

        public Logger(string name)
        {
            _name = name;
        }

        public void log(LoggerLogType.Type type, string message)
        {
            string level;
            switch (type)
            {
                case LoggerLogType.Type.DEBUG: level = "DEBUG"; break;
                case LoggerLogType.Type.INFO: level = "INFO"; break;
                case LoggerLogType.Type.ERROR: level = "ERROR"; break;
                default: level = "FATAL"; break;
            }
            Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " [" + _name + "] " + message);
        }

        public void error(string message)
        {
            log(LoggerLogType.Type.ERROR, message);
        }
    }

    public class LoggerFactory
    {
        public static ILogger getInstance(System.Type type)
        {
            return new Logger(type.Name);
        }
    }
}
