namespace Intuit.Spc.Foundations.Primary.Config
{
    //
    // A module's configuration: string values under string keys.
    //
    public interface ISpcfImmutableConfiguration
    {
        /// <summary>
        /// Check ContainsKey first: GetString and GetBoolean cannot tell an absent key from a
        /// stored value.
        /// </summary>
        bool ContainsKey(string key);

        bool GetBoolean(string key);

        string GetString(string key);
    }
}
