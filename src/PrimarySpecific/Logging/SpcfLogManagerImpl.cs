#region Using Directives
using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Foundations.PrimarySpecific.Logging.CustomAppender;
using Intuit.Spc.Foundations.Primary.Config;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Foundations.Primary.Config.Util;
using System;
using Intuit.Spc.Foundations.Primary.Logging;
using System.Security;
using System.Text;
using System.Xml;
using System.Threading;

using log4net;
using log4net.Repository;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Level=log4net.Core.Level;

#endregion  // Using Directives

namespace Intuit.Spc.Foundations.PrimarySpecific.Logging
{
    class NamespaceDoc
    {
    }

    /// <summary>
    /// The one SpcfLogManager. All loggers live in a single log4net repository named ModuleId.
    /// </summary>
    public  class SpcfLogManagerImpl : SpcfLogManager
    {
        private static string mInternalDebugConfigStr   = "SPCFLoggingInternalDebugging"     ;
        private static string mPlatformSpecificConfigStr= "PlatformSpecificLoggerXml"        ;
        private static string mSwallowNewLineStr        = "SPCFLoggingSwallowNewLine"        ;
        /// <summary>
        /// Names both the log4net repository and the configuration module read by
        /// SetConfiguration(SpcfConfigurationManager).
        /// </summary>
        private static string ModuleId                  = "SpcfLogger-2";

        private static ILoggerRepository mLoggerRepository = null;

        private static bool mIsConfigured = false;


        //
        // This is the key for the context value that is used to output the process id into the logs.
        //
        private static string PROCESS_ID_CONVERSION_PATTERN_STRING = "Spcf_Process_ID_Conversion_Pattern_String";

        //
        // We keep each logger that was created for a category name, so that later requests
        // for the same name get the logger that already was created instead of a new one.
        // Names of loggers declared in the configuration are registered here as well.
        //
        private static SpcfHashMap<string, SpcfLogger> loggerHash =
            SpcfFactory.Instance.CreateHashMap<string, SpcfLogger>();

        /// <summary>
        /// Runs once, before the first instance is created or a static member is used, so every
        /// entry point starts from the default configuration.
        /// </summary>
        static SpcfLogManagerImpl()
        {
            // Set logging to defaults to start with
            if (!mIsConfigured)
            {
                SetDefaultConfiguration();

                // Stored in the global context so the %X{...} part of ConfigureLogger's layouts
                // prints the process id from every thread.
                log4net.GlobalContext.Properties[PROCESS_ID_CONVERSION_PATTERN_STRING] = SpcfSystem.CurrentProcessID;
            }
        }

        public static string InternalDebugConfigStr
        {
            get { return mInternalDebugConfigStr; }
        }

        public static string PlatformSpecificConfigStr
        {
            get { return mPlatformSpecificConfigStr; }
        }

        public static string SwallowNewLineStr
        {
            get { return mSwallowNewLineStr; }
        }

        protected override SpcfLogger DoGetLogger(string name)
        {
            // Makes sure the repository exists before loggers are taken from it.
            GetLoggerRepository();

            if (name == null)
            {
                // The root wrapper is cached. SetDefaultConfiguration sets it back to null so it
                // is rebuilt for the new root.
                if (rootLogger == null)
                {
                    rootLogger = new SpcfLoggerImpl(((Hierarchy)mLoggerRepository).Root);
                }

                return rootLogger;
            }

            SpcfLogger theLogger = loggerHash.GetItem(name);

            // A name declared in configuration is stored with a null value, so it falls through
            // and its logger is created here.
            if (theLogger != null)
            {
                return theLogger;
            }

            // log4net gives the same logger for the same name within the repository.
            theLogger = new SpcfLoggerImpl(LoggerManager.GetLogger(ModuleId, name));

            // Replaces the null placeholder left for names declared in configuration.
            loggerHash.Add(name, theLogger);

            return theLogger;
        }

        private bool Exists(string loggerName)
        {
            // True both for names handed out by DoGetLogger and for names declared in
            // configuration.
            return loggerHash.ContainsKey(loggerName);
        }

        // Gets / creates a Logger Repository for this application domain.
        private static ILoggerRepository GetLoggerRepository()
        {
            lock (ModuleId)
            {
                if (mLoggerRepository == null)
                {
                    InternalLogOut("Initializing Logger Repository.");

                    try
                    {
                        // Throws when a repository of this name already exists; the GetRepository
                        // call below then fetches it instead.
                        mLoggerRepository = LogManager.CreateRepository(ModuleId);
                    }
                    catch (LogException le)
                    {
                        InternalLogError("Exception thrown getting the logger repository: ", le);
                        InternalLogError("LogException, DomainID " + ModuleId + " already exists.", null);
                    }
                    catch (System.Exception e)
                    {
                        InternalLogError("Exception thrown creating the domain: ", e);
                    }

                    try
                    {
                        if (mLoggerRepository == null)
                            mLoggerRepository = LogManager.GetRepository(ModuleId);
                    }
                    catch (System.Exception e)
                    {
                        InternalLogError("Exception thrown getting the logger repository: ", e);
                    }

                    // Reset once, on first use, so nothing configured earlier in the same
                    // repository carries over.
                    mLoggerRepository.ResetConfiguration();
                }
            }

            return mLoggerRepository;
        }

        /// <summary>
        /// Only the keys that are present are applied. An absent key leaves its setting as it was.
        /// </summary>
        private static void InternalSetConfiguration(ISpcfImmutableConfiguration logConfigData)
        {
            GetLoggerRepository();

            // Internal logging control
            if (logConfigData.ContainsKey(InternalDebugConfigStr))
            {
                InternalDebugging = logConfigData.GetBoolean(InternalDebugConfigStr);
            }

            // don't log newlines control
            if (logConfigData.ContainsKey(SwallowNewLineStr))
            {
                SwallowNewLine = logConfigData.GetBoolean(SwallowNewLineStr);
            }

            //
            // Set the configuration
            //
            if (logConfigData.ContainsKey(PlatformSpecificConfigStr))
            {
                String configStr = logConfigData.GetString(PlatformSpecificConfigStr);

                XmlDocument    xmlDoc = new XmlDocument();
                // Malformed XML throws XmlException to the caller before the repository is
                // changed.
                xmlDoc.LoadXml(configStr);

                XmlElement elt = xmlDoc.DocumentElement;

                // The update="Merge" attribute in the XML built here makes log4net add to the
                // existing configuration. Loggers set up by earlier calls keep their appenders.
                XmlConfigurator.Configure(mLoggerRepository, elt);

                mIsConfigured = true;

                // Now see if there are any <logger> elements in xml.
                // For each one, register its name in the hash map.
                XmlNodeList loggerList = xmlDoc.GetElementsByTagName(CategoryElementName);

                for (int i = 0; i < loggerList.Count; i++)
                {
                    // Only the name is recorded. DoGetLogger creates the wrapper when the logger
                    // is first requested.
                    String name = loggerList.Item(i).Attributes.GetNamedItem(CategoryAttributeName).Value;

                    // See is the logger specified with the given name already exists.  If yes then we don't want to
                    // over-ride it in anyway.  If no then create a logger with null value.  When we need  this logger
                    // we will create.
                    if (!loggerHash.ContainsKey(name))
                    {
                        loggerHash.Add(name, null);
                    }
                }
            }
        }

        //
        // use this method at logging initialization stage.
        // 1) It resets the logging pattern/config to the idspect configured logging
        //    configuration.
        // 2) And it resets the currently existing loggers (if any) to use the new
        //    configuration
        // BEWARE: This is really intended to be used at the logging initialization stage
        // Do not use this method to change the log configuration while the logging is occuring
        // on some other thread.
        //
        public static void SetConfiguration(ISpcfImmutableConfiguration logConfigData)
        {
            InternalSetConfiguration(logConfigData);
        }

        //
        // use this method at logging initialization stage.
        // 1) It resets the logging pattern/config to the idspect configured logging
        //    configuration.
        // 2) And it resets the currently existing loggers (if any) to use the new
        //    configuration
        // BEWARE: This is really intended to be used at the logging initialization stage
        // Do not use this method to change the log configuration while the logging is occuring
        // on some other thread.
        //
        public static void SetConfiguration(SpcfConfigurationManager configManager)
        {
            // GetConfiguration stores an empty configuration for an unknown module. Applying it
            // changes no setting.
            ISpcfImmutableConfiguration logConfigData = configManager.GetConfiguration(ModuleId).ToImmutable();

            InternalSetConfiguration(logConfigData);
        }

        protected override void DoResetConfiguration()
        {
            // Also forgets every logger handed out, so a later ConfigureLogger for the same name
            // succeeds again.
            SetDefaultConfiguration();
        }

        protected override bool DoConfigureLogger(string loggerName, string fullFilePath, SpcfLevel level,
            bool outputToConsole)
        {
            // Uses the unescaped name, which is how both GetLogger and the XML parser record
            // names.
            if (Exists(loggerName))
            {
                return false;
            }

            // Both strings go inside XML attribute values. Escaping keeps characters such as & or
            // " from breaking the XML, e.g. & becomes &amp;.
            string escapedLoggerName = SecurityElement.Escape(loggerName);
            string escapedFilePath = SecurityElement.Escape(fullFilePath);

            // Derived from the logger name so each logger's appenders stay distinct after merging,
            // e.g. "Example" gives "ExampleFileAppender".
            SpcfStringBuilder fileAppenderName = SpcfFactory.Instance.CreateStringBuilder(escapedLoggerName + "FileAppender");
            SpcfStringBuilder consoleAppenderName = SpcfFactory.Instance.CreateStringBuilder(escapedLoggerName + "ConsoleAppender");

            SpcfStringBuilder configBuffer = SpcfFactory.Instance.CreateStringBuilder();

            // Merge keeps appenders and loggers configured before.
            configBuffer.Append("<log4net update=\"Merge\" debug=\"false\">");
            if (outputToConsole == true)
            {
                configBuffer.Append("<appender name=\"" + consoleAppenderName + "\" type=\"log4net.Appender.ConsoleAppender\" >");
                configBuffer.Append("<layout type=\"log4net.Layout.PatternLayout\">");
                configBuffer.Append("<param name=\"ConversionPattern\" value=\"%d %-5p [%c] [Thread: %t] [Process: %X{" + PROCESS_ID_CONVERSION_PATTERN_STRING + "}] %m%n\"/></layout>");
                configBuffer.Append("</appender>");
            }
            configBuffer.Append("<appender name=\"" + fileAppenderName + "\" type=\"Intuit.Spc.Foundations.PrimarySpecific.Logging.CustomAppender.SpcfBufferedRollingFileAppender\" >");
            configBuffer.Append("<param name=\"File\" value=\"" + escapedFilePath + "\" />");
            // Rolls by size at 250KB and keeps four older files, so at most five files, about
            // 1250KB.
            configBuffer.Append("<param name=\"AppendToFile\" value=\"true\" />");
            configBuffer.Append("<param name=\"MaximumFileSize\" value=\"250KB\" />");
            configBuffer.Append("<param name=\"MaxSizeRollBackups\" value=\"4\" />");
            configBuffer.Append("<param name=\"RollingStyle\" value=\"Size\" />");
            configBuffer.Append("<layout type=\"log4net.Layout.PatternLayout\">");
            configBuffer.Append("<param name=\"ConversionPattern\" value=\"%d %-5p [%c] [Thread: %t] [Process: %X{" + PROCESS_ID_CONVERSION_PATTERN_STRING + "}] %m%n\"/></layout>");
            configBuffer.Append("</appender>");

            // additivity="false" keeps these events out of the root logger's DefaultAppender.
            configBuffer.Append("<logger name=\"" + escapedLoggerName + "\" additivity=\"false\">");
            configBuffer.Append("   <priority value =\"" + SpcfLoggerImpl.ConvertLevel(level) + "\" />");
            configBuffer.Append("   <appender-ref ref=\"" + fileAppenderName + "\" />");

            if (outputToConsole == true)
            {
                configBuffer.Append("   <appender-ref ref=\"" + consoleAppenderName + "\" />");
            }

            configBuffer.Append("</logger>");

            configBuffer.Append("</log4net>");

            SpcfInMemoryConfiguration config = new SpcfInMemoryConfiguration();
            config.SetString(PlatformSpecificConfigStr, configBuffer.ToString());
            // Goes through the same path as SetConfiguration, which also registers this logger's
            // name. A second call for the same name then gives false.
            InternalSetConfiguration(config);

            return true;
        }

        private static void SetDefaultConfiguration()
        {
            SpcfStringBuilder defaultConfigXml = GetDefaultConfigurationXml();

            SpcfInMemoryConfiguration newConfig = new SpcfInMemoryConfiguration();
            newConfig.SetString(PlatformSpecificConfigStr, defaultConfigXml.ToString());

            // Reset first, so the default replaces what was configured before instead of merging
            // into it.
            GetLoggerRepository().ResetConfiguration();

            InternalSetConfiguration(newConfig);

            // Comes after InternalSetConfiguration: the default XML declares no <logger> elements,
            // so clearing loses no registered names.
            loggerHash.Clear();

            // InternalDebugging is left as it is; only SwallowNewLine goes back to its default.
            SwallowNewLine = false;

            // The next GetLogger(null) then wraps the root of the new configuration.
            rootLogger = null;

            mIsConfigured = true;
        }

        //
        // this is created on demand.
        //
        static private SpcfLogger rootLogger;


        //
        // The names of the elements and attributes in our config XML that declare loggers.
        //
        private static string CategoryElementName = "logger";
        private static string CategoryAttributeName = "name";


        //
        // In the unlikely event that our hard-coded config is used, it should be the
        // same as our /trunk/BuildConfigs/BuildProperties/TestEnvironment1/Spcf/Resources/log4net.xml.
        //
        private static SpcfStringBuilder GetDefaultConfigurationXml()
        {
            // The default log goes under the temporary directory, in two subfolders, as
            // DefaultFileLog.log.
            StringBuilder tempDirectory = new StringBuilder(SpcfSystem.GetCommonDirectory(SpcfCommonDirectoryEnum.Temporary));
            tempDirectory.Append(SpcfSystem.FileSeparator);
            tempDirectory.Append("Intuit");
            tempDirectory.Append(SpcfSystem.FileSeparator);
            tempDirectory.Append("SpcfLogging");

            String defaultFileLogPath = tempDirectory.Append(SpcfSystem.FileSeparator)
                .Append("DefaultFileLog.log").ToString();

            defaultFileLogPath = defaultFileLogPath.Replace("\\", "\\\\");

            SpcfStringBuilder configBuffer = SpcfFactory.Instance.CreateStringBuilder();
            configBuffer.Append("<log4net update=\"Merge\" debug=\"false\">");
            configBuffer.Append("<appender name=\"DefaultAppender\" type=\"Intuit.Spc.Foundations.PrimarySpecific.Logging.CustomAppender.SpcfBufferedRollingFileAppender\" >");
            configBuffer.Append("<param name=\"File\" value=\"" + defaultFileLogPath + "\" />");
            configBuffer.Append("<param name=\"AppendToFile\" value=\"true\" />");
            configBuffer.Append("<param name=\"MaximumFileSize\" value=\"250KB\" />");
            configBuffer.Append("<param name=\"MaxSizeRollBackups\" value=\"4\" />");
            configBuffer.Append("<param name=\"RollingStyle\" value=\"Size\" />");
            configBuffer.Append("<layout type=\"log4net.Layout.PatternLayout\">");
            configBuffer.Append("<param name=\"ConversionPattern\" value=\"%d %-5p [%c] [%t] %m%n\"/></layout>");
            configBuffer.Append("</appender>");

            configBuffer.Append("<root>");
            // ALL, so the default configuration writes every level.
            configBuffer.Append("   <level value =\"ALL\" />");
            configBuffer.Append("   <appender-ref ref=\"DefaultAppender\" />");
            configBuffer.Append("</root>");

            configBuffer.Append("</log4net>");

            return (configBuffer);
        }

        private static StringBuilder GetApplicationFolder()
        {
            return new StringBuilder(@"C:\");
        }

        protected override SpcfLevel DoGetThreshold()
        {
            return SpcfLoggerImpl.ConvertLevel(GetLoggerRepository().Threshold);
        }

        protected override SpcfLevel DoSetThreshold(SpcfLevel level)
        {
            // Read before the change so the previous threshold can be returned.
            SpcfLevel currentThreshold = DoGetThreshold();

            GetLoggerRepository().Threshold = SpcfLoggerImpl.ConvertLevel(level);

            return currentThreshold;
        }

        protected override bool DoIsConfigured()
        {
            return mIsConfigured;
        }


        #region Internal Logging
        public static void InternalLogOut(String logOutStr)
        {
            SpcfLogManager.InternalLogOut(logOutStr);

        }

        public static void InternalLogError(String logErrorStr, System.Exception e)
        {
            SpcfLogManager.InternalLogError(logErrorStr, e);

        }
        #endregion Internal Logging

        protected override String DoGetContext(String key)
        {
            // log4net keeps these values per thread. An absent key gives null.
            return log4net.MDC.Get(key);
        }

        protected override void DoPutContext(String key, String val)
        {
            log4net.MDC.Set(key, val);
        }

        protected override void DoRemoveContext(String key)
        {
            log4net.MDC.Remove(key);
        }
    }
}
