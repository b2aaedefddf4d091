/*
 * Keeps configuration strings in a SpcfHashMap and serves them through the read-only
 * ISpcfImmutableConfiguration interface. SetString overwrites any earlier value for the key, and
 * reading an absent key gives null. ToImmutable returns this same object, so later SetString calls
 * stay visible through the returned view.
 */
#region Using Directives
using System;
using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Foundations.Portability.Collections;
#endregion  // Using Directives

namespace Intuit.Spc.Foundations.Primary.Config.Util
{
    public class SpcfInMemoryConfiguration : ISpcfImmutableConfiguration
    {
        private SpcfHashMap<string, string> mValues = SpcfFactory.Instance.CreateHashMap<string, string>();

        public void SetString(string key, string value)
        {
            mValues.Add(key, value);
        }

        public bool ContainsKey(string key)
        {
            return mValues.ContainsKey(key);
        }

        // "true" gives true; "false", or any other value, gives false.
        public bool GetBoolean(string key)
        {
            // Matching ignores case, so "TRUE" also gives true; a missing key gives null, which is
            // unequal to "true" and so gives false.
            return String.Equals(mValues.GetItem(key), "true", StringComparison.OrdinalIgnoreCase);
        }

        public string GetString(string key)
        {
            return mValues.GetItem(key);
        }

        public ISpcfImmutableConfiguration ToImmutable()
        {
            return this;
        }
    }
}
