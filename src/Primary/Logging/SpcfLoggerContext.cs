/*
 * Each public Get, Put and Remove call goes straight to a protected Do method that a subclass
 * implements, so where the context values are stored is up to the subclass.
 */
namespace Intuit.Spc.Foundations.Primary.Logging
{
    //
    // The values of the current thread's logging context.
    //
    public abstract class SpcfLoggerContext
    {
        public string GetContext(string key)
        {
            return DoGetContext(key);
        }

        public void PutContext(string key, string val)
        {
            DoPutContext(key, val);
        }

        public void RemoveContext(string key)
        {
            DoRemoveContext(key);
        }

        protected abstract string DoGetContext(string key);

        protected abstract void DoPutContext(string key, string val);

        protected abstract void DoRemoveContext(string key);
    }
}
