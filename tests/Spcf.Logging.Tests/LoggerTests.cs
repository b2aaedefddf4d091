/*
 * Tests the logger implementation: how a logger's own level and the manager's threshold together
 * filter events, and the two-way mapping between the library's levels and log4net's. It also
 * covers how LogMethod renders parameter names and values, and the context shared between
 * SpcfLogManager and a SpcfLoggerContextImpl. Each logger gets its own file through
 * ConfigureLogger, so its lines can be read back.
 */
#region Using Directives
using System;
using System.IO;
using System.Reflection;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Foundations.PrimarySpecific.Logging;
using Xunit;
#endregion  // Using Directives

namespace Intuit.Spc.Foundations.Tests
{
    public class LoggerTests : LoggingTestBase
    {
        private string mFile;

        private SpcfLogger ConfiguredLogger(string name, SpcfLevel level)
        {
            mFile = Path.Combine(mFolder, name + ".log");
            Assert.True(SpcfLogManager.ConfigureLogger(name, mFile, level, false));
            return SpcfLogManager.GetLogger(name);
        }

        // The messages of the log file's lines.
        private string[] Messages()
        {
            // Takes the text after the first "] " that follows "[Process: ", so brackets inside
            // the message are kept; a line such as "... [Process: 42] warn" gives "warn".
            return Array.ConvertAll(ReadLines(mFile), line => line.Substring(line.IndexOf("] ", line.IndexOf("[Process: ")) + 2));
        }

        [Fact]
        public void LevelsDecideWhatIsWritten()
        {
            SpcfLogger logger = ConfiguredLogger("Tests.Levels", SpcfLevel.Info);

            // SetLevel returns the level it replaced, here Info.
            Assert.Same(SpcfLevel.Info, logger.SetLevel(SpcfLevel.Error));
            Assert.Same(SpcfLevel.Error, logger.Level);
            Assert.False(logger.IsEnabled(SpcfLevel.Warn));
            Assert.True(logger.IsEnabled(SpcfLevel.Fatal));
            // A null level counts as disabled, and the Log call with a null level below writes
            // nothing.
            Assert.False(logger.IsEnabled(null));
            logger.Log(SpcfLevel.Warn, "below the logger's level", null);
            logger.Log(SpcfLevel.Error, "error", null);
            logger.Log(null, "no level", null);

            logger.SetLevel(SpcfLevel.All);
            // After the reset the threshold is All; once it is Warn, an Info event is dropped even
            // though the logger itself is at All.
            Assert.Same(SpcfLevel.All, SpcfLogManager.SetThreshold(SpcfLevel.Warn));
            Assert.Same(SpcfLevel.Warn, SpcfLogManager.Threshold);
            logger.Log(SpcfLevel.Info, "below the threshold", null);
            logger.Log(SpcfLevel.Warn, "warn", null);

            Assert.Equal(new string[] { "error", "warn" }, Messages());
        }

        [Fact]
        public void ConvertLevelMapsEachLevelToLog4netAndBack()
        {
            SpcfLevel[] levels = { SpcfLevel.Off, SpcfLevel.Fatal, SpcfLevel.Error, SpcfLevel.Warn,
                                   SpcfLevel.Info, SpcfLevel.Debug, SpcfLevel.Trace, SpcfLevel.All };
            string[] names = { "OFF", "FATAL", "ERROR", "WARN", "INFO", "DEBUG", "TRACE", "ALL" };

            for (int i = 0; i < levels.Length; i++)
            {
                // Each level maps to the log4net level of the same name, and converting back gives
                // the very same SpcfLevel instance.
                log4net.Core.Level converted = SpcfLoggerImpl.ConvertLevel(levels[i]);
                Assert.Equal(names[i], converted.Name);
                Assert.Same(levels[i], SpcfLoggerImpl.ConvertLevel(converted));
            }

            // A log4net level between two of ours takes the next one up.
            Assert.Same(SpcfLevel.Warn, SpcfLoggerImpl.ConvertLevel(log4net.Core.Level.Notice));
            // The cast selects the SpcfLevel overload; null maps to null.
            Assert.Null(SpcfLoggerImpl.ConvertLevel((SpcfLevel) null));
        }

        [Fact]
        public void LogMethodWritesTheNamesAndValuesOfTheParameters()
        {
            SpcfLogger logger = ConfiguredLogger("Tests.Method", SpcfLevel.Debug);

            // A null parameter name prints as <null>, a null value as '<null>', and an array as
            // its type with its length, such as System.Int32[3].
            logger.LogMethod("Save", new string[] { "name", null, "sizes" },
                new object[] { null, 5, new int[3] });
            // A null method name, with one name but two values, writes only "<null>".
            logger.LogMethod(null, new string[] { "a" }, new object[] { 1, 2 });
            ((SpcfLoggerImpl) logger).LogMethod(typeof(Path).GetMethod("Combine", new Type[] { typeof(string), typeof(string) }),
                new object[] { "a", "b" });

            // The MethodInfo overload takes the parameter names from reflection, so Combine's show
            // as path1 and path2.
            Assert.Equal(new string[] { "Save name: '<null>' <null>: '5' sizes: 'System.Int32[3]'",
                                        "<null>",
                                        "Combine path1: 'a' path2: 'b'" }, Messages());
        }

        [Fact]
        public void ContextIsSharedByTheManagerAndALoggerContext()
        {
            // A new context instance sees values put through the manager, so the values are not
            // held per instance.
            SpcfLoggerContext context = new SpcfLoggerContextImpl();

            SpcfLogManager.PutContext("user", "alice");
            Assert.Equal("alice", context.GetContext("user"));

            context.PutContext("user", "bob");
            Assert.Equal("bob", SpcfLogManager.GetContext("user"));

            context.RemoveContext("user");
            Assert.Null(SpcfLogManager.GetContext("user"));
            SpcfLogManager.PutContext("user", "carol");
            SpcfLogManager.RemoveContext("user");
            Assert.Null(context.GetContext("user"));
        }
    }
}
