/*
 * Writes a message to standard error, stamped with the local date and time.
 */
using System;

namespace Common
{
    public static class Logger
    {
        public static void Log(string message)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, message);
        }
    }
}
