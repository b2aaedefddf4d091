/*
 * Backs the base logger context's get, put and remove hooks with log4net's MDC, which keeps its
 * values per thread, so entries set here show up only in the calling thread's log events.
 */
using System.Collections.Generic;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Foundations.Primary.Config;
using Intuit.Spc.Foundations.Portability;
using log4net;

namespace Intuit.Spc.Foundations.PrimarySpecific.Logging
{
    public class SpcfLoggerContextImpl : SpcfLoggerContext
    {
        #region Constructors
        /// <summary>
        /// Constructor for the <c>SpcfLoggerContextImpl</c>.
        /// </summary>
        public SpcfLoggerContextImpl() : base() { }
        #endregion

        #region Specific Virtual Overrides
        protected override string DoGetContext(string key)
        {
            // Returns null when the key has not been set on this thread.
            return log4net.MDC.Get(key);
        }

        protected override void DoPutContext(string key, string val)
        {
            // Setting a key that already exists replaces its old value.
            log4net.MDC.Set(key, val);
        }

        protected override void DoRemoveContext(string key)
        {
            // Affects only the calling thread's entry.
            log4net.MDC.Remove(key);
        }
        #endregion
    }
}
