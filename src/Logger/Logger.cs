/*
 * Writes one line to stderr per message, tagged with the level and the type of the object that
 * asked for the logger.
 */
using System;

namespace Logger
{
    public class Logger
    {
        string mSource;

        private Logger(string source)
        {
            mSource = source;
        }

        public static Logger GetLogger(object owner)
        {
            return new Logger(owner.GetType().Name);
        }

        public void Debug(string message)
        {
            write("DEBUG", message);
        }

        public void Error(string message)
        {
            write("ERROR", message);
        }

        private void write(string level, string message)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + mSource + ": " + message);
        }
    }
}
