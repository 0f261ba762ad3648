/*
 * Shared helpers: DebugLog writes a log line naming the type, to the console or, when running as a
 * service, to System.Diagnostics.Trace.
 */
using System;
using System.Diagnostics;

namespace XmlMapper
{
    public static class Utils
    {
        public static void DebugLog(Type type, string message, bool runningAsService)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{type.Name}] {message}";

            if (runningAsService)
                Trace.WriteLine(line);
            else
                Console.WriteLine(line);
        }
    }
}
