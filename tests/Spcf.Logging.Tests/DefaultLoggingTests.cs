/*
 * Checks that, with no configuration of its own, GetLogger writes to DefaultFileLog.log under the
 * temp folder: Debug events from a named logger, and events from a null name as [root]. It also
 * checks that repeated calls return the same logger. The GUID message picks out this run's lines
 * from a file that other runs also write to.
 */
#region Using Directives
using System;
using System.IO;
using Intuit.Spc.Foundations.Primary.Logging;
using Xunit;
#endregion  // Using Directives

namespace Intuit.Spc.Foundations.Tests
{
    public class DefaultLoggingTests : LoggingTestBase
    {
        [Fact]
        public void GetLoggerWritesThroughTheDefaultConfigurationToTheDefaultLogFile()
        {
            string defaultLog = Path.Combine(Path.GetTempPath(), "Intuit", "SpcfLogging", "DefaultFileLog.log");
            string message = Guid.NewGuid().ToString();

            SpcfLogger logger = SpcfLogManager.GetLogger("Tests.Default");
            Assert.Same(logger, SpcfLogManager.GetLogger("Tests.Default"));
            Assert.Same(SpcfLogManager.GetLogger(null), SpcfLogManager.GetLogger(null));

            logger.Log(SpcfLevel.Debug, message, null);
            SpcfLogManager.GetLogger(null).Log(SpcfLevel.Info, message, null);

            string[] lines = Array.FindAll(ReadLines(defaultLog), line => line.EndsWith(message));
            Assert.Equal(2, lines.Length);
            Assert.Contains("DEBUG [Tests.Default] ", lines[0]);
            Assert.Contains("INFO  [root] ", lines[1]);
        }
    }
}
