/*
 * Exposes the logging API as static members over a lazily created SpcfLogManagerImpl, while the
 * SwallowNewLine and InternalDebugging flags and the two internal-logging helpers live here as
 * plain static state. Instance uses double-checked locking: the volatile field lets callers skip
 * the lock once the instance exists, and the second null check inside the lock stops two racing
 * threads from building two implementations. Subclasses supply the protected Do methods that carry
 * out loggers, configuration, threshold and context.
 */
#region Using Directives
using System;
using Intuit.Spc.Foundations.PrimarySpecific.Logging;
#endregion  // Using Directives

namespace Intuit.Spc.Foundations.Primary.Logging
{
    //
    // The library's entry point. Each static call is handed to the one SpcfLogManagerImpl,
    // which is created on first use.
    //
    public abstract class SpcfLogManager
    {
        private static readonly object mInstanceLock = new object();
        /// <summary>
        /// Volatile so that a thread reading a non-null reference outside the lock sees a fully
        /// constructed instance.
        /// </summary>
        private static volatile SpcfLogManager mInstance;

        /// <summary>
        /// These flags are kept here rather than in the implementation, so reading or setting them
        /// does not create the implementation.
        /// </summary>
        private static bool mSwallowNewLine = false;
        private static bool mInternalDebugging = false;

        private static SpcfLogManager Instance
        {
            get
            {
                if (mInstance == null)
                {
                    lock (mInstanceLock)
                    {
                        // Checked again under the lock because another thread may have created the
                        // instance while this one waited for the lock.
                        if (mInstance == null)
                        {
                            mInstance = new SpcfLogManagerImpl();
                        }
                    }
                }

                return mInstance;
            }
        }

        // When set, line breaks in messages and exceptions are logged as spaces.
        public static bool SwallowNewLine
        {
            get { return mSwallowNewLine; }
            set { mSwallowNewLine = value; }
        }

        // When set, InternalLogOut writes the library's own messages to standard output.
        public static bool InternalDebugging
        {
            get { return mInternalDebugging; }
            set { mInternalDebugging = value; }
        }

        // A null name gives the root logger.
        public static SpcfLogger GetLogger(string name)
        {
            return Instance.DoGetLogger(name);
        }

        // Gives false, and changes nothing, when a logger of that name is already known.
        public static bool ConfigureLogger(string loggerName, string fullFilePath, SpcfLevel level,
            bool outputToConsole)
        {
            return Instance.DoConfigureLogger(loggerName, fullFilePath, level, outputToConsole);
        }

        public static void ResetConfiguration()
        {
            Instance.DoResetConfiguration();
        }

        public static SpcfLevel Threshold
        {
            get { return Instance.DoGetThreshold(); }
        }

        // Gives back the previous threshold.
        public static SpcfLevel SetThreshold(SpcfLevel level)
        {
            return Instance.DoSetThreshold(level);
        }

        public static bool IsConfigured
        {
            get { return Instance.DoIsConfigured(); }
        }

        public static string GetContext(string key)
        {
            return Instance.DoGetContext(key);
        }

        public static void PutContext(string key, string val)
        {
            Instance.DoPutContext(key, val);
        }

        public static void RemoveContext(string key)
        {
            Instance.DoRemoveContext(key);
        }

        #region Internal Logging
        /// <summary>
        /// InternalDebugging is read on each call, so switching it off silences the calls that
        /// follow; the output carries a "SpcfLogging: " prefix.
        /// </summary>
        public static void InternalLogOut(string logOutStr)
        {
            if (InternalDebugging)
            {
                Console.Out.WriteLine("SpcfLogging: " + logOutStr);
            }
        }

        /// <summary>
        /// Writes to standard error whatever InternalDebugging is; with an exception, its ToString
        /// text (type and message) follows after a space, and with null nothing is appended.
        /// </summary>
        public static void InternalLogError(string logErrorStr, Exception e)
        {
            Console.Error.WriteLine("SpcfLogging: ERROR " + logErrorStr + (e == null ? "" : " " + e));
        }
        #endregion Internal Logging

        protected abstract SpcfLogger DoGetLogger(string name);

        protected abstract bool DoConfigureLogger(string loggerName, string fullFilePath, SpcfLevel level,
            bool outputToConsole);

        protected abstract void DoResetConfiguration();

        protected abstract SpcfLevel DoGetThreshold();

        protected abstract SpcfLevel DoSetThreshold(SpcfLevel level);

        protected abstract bool DoIsConfigured();

        protected abstract string DoGetContext(string key);

        protected abstract void DoPutContext(string key, string val);

        protected abstract void DoRemoveContext(string key);
    }
}
