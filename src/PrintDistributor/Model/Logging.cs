/*
 * Fans each log message out to every registered target under one lock, formatting it as a
 * timestamp, level and message joined by spaces. Targets write to a file or to the console, and
 * with none registered a message is dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Model.Logging
{
    public interface ILogTarget
    {
        void Write(string line);
    }

    public static class Logger
    {
        private static readonly List<ILogTarget> Targets = new List<ILogTarget>();

        public static void AddTarget(ILogTarget target)
        {
            lock (Targets) Targets.Add(target);
        }

        public static void LogInfo(string message) => Log("INFO", message);

        public static void LogWarning(string message) => Log("WARNING", message);

        public static void LogError(string message) => Log("ERROR", message);

        private static void Log(string level, string message)
        {
            lock (Targets)
            {
                foreach (var target in Targets)
                {
                    // Holding the lock while writing keeps lines from concurrent threads in the
                    // same order across targets, but a slow target delays every caller.
                    target.Write($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {message}");
                }
            }
        }
    }

    public class FileLogger : ILogTarget
    {
        private readonly string _path;

        public FileLogger(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            _path = path;
        }

        /// <summary>
        /// Opens, appends and closes the file for each line.
        /// </summary>
        public void Write(string line) => File.AppendAllText(_path, line + Environment.NewLine);
    }
}

namespace Model
{
    public class ConsoleLogger : Logging.ILogTarget
    {
        public void Write(string line) => Console.WriteLine(line);
    }
}
