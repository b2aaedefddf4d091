#region Using Directives
using System;
using System.IO;
using Intuit.Spc.Foundations.Primary.Logging;
using Xunit;
#endregion  // Using Directives

// The library's state is static: its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Intuit.Spc.Foundations.Tests
{
    //
    // Each test starts from the default configuration, with a fresh folder for its files.
    //
    public abstract class LoggingTestBase : IDisposable
    {
        /// <summary>
        /// Each test instance gets a new GUID folder, so files from other tests never mix in.
        /// </summary>
        protected readonly string mFolder =
            Path.Combine(Path.GetTempPath(), "SpcfLoggingTests", Guid.NewGuid().ToString("N"));

        protected LoggingTestBase()
        {
            // This clears configuration that an earlier test may have left behind.
            SpcfLogManager.ResetConfiguration();
            Directory.CreateDirectory(mFolder);
        }

        public void Dispose()
        {
            SpcfLogManager.ResetConfiguration();
            // The recursive delete also removes the log files inside the folder.
            Directory.Delete(mFolder, true);
        }

        // log4net XML: the logger alone, at Info, writes each message on a line of the file,
        // through a SpcfBufferedRollingFileAppender with these params.
        protected static string LoggerXml(string loggerName, string file, string appenderParams)
        {
            // The appender is named loggerName + "File" so that the appender-ref matches it.
            // Additivity is false, so messages reach only this file.
            return "<log4net><appender name=\"" + loggerName + "File\" type=\"Intuit.Spc.Foundations.PrimarySpecific."
                + "Logging.CustomAppender.SpcfBufferedRollingFileAppender\"><param name=\"File\" value=\"" + file + "\"/>"
                + appenderParams + "<layout type=\"log4net.Layout.PatternLayout\"><param name=\"ConversionPattern\""
                + " value=\"%m%n\"/></layout></appender><logger name=\"" + loggerName + "\" additivity=\"false\">"
                + "<level value=\"INFO\"/><appender-ref ref=\"" + loggerName + "File\"/></logger></log4net>";
        }

        protected static string[] ReadLines(string file)
        {
            // A file that was never created reads as no lines.
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }
    }
}
