/*
 * Configures a logger named Example to write example.log inside the folder given as the only
 * argument, at Info and above with console echo. It then puts a user value in the logging context
 * and logs one event at each of several levels, to show which ones reach the file. A wrong
 * argument count prints the usage line to standard error and returns 1; otherwise the log path is
 * printed and 0 is returned.
 */
#region Using Directives
using System;
using System.IO;
using Intuit.Spc.Foundations.Primary.Logging;
#endregion  // Using Directives

namespace Intuit.Spc.Foundations.Examples
{
    //
    // Logs a few events to <folder>/example.log at Info and above, echoed to the console.
    //
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Spcf.Logging.Example <folder>");
                return 1;
            }

            // GetFullPath resolves a relative folder against the current directory, so the path
            // printed at the end is absolute.
            string logFile = Path.Combine(Path.GetFullPath(args[0]), "example.log");

            SpcfLogManager.ConfigureLogger("Example", logFile, SpcfLevel.Info, true);
            SpcfLogger logger = SpcfLogManager.GetLogger("Example");

            SpcfLogManager.PutContext("user", "alice");

            logger.Log(SpcfLevel.Debug, "Not written: Debug is below Info.", null);
            logger.Log(SpcfLevel.Info, "Started; user in context: " + SpcfLogManager.GetContext("user"), null);
            logger.Log(SpcfLevel.Warn, "Disk almost full.", null);
            logger.Log(SpcfLevel.Error, "Could not save.", new IOException("disk full"));

            // LogMethod logs at Debug, so at Info it is not written either.
            logger.LogMethod("Save", new string[] { "name", "sizes" },
                new object[] { "report.txt", new int[] { 1, 2, 3 } });

            Console.WriteLine("Log written to " + logFile);
            return 0;
        }
    }
}
