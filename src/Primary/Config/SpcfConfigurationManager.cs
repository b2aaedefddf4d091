#region Using Directives
using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Foundations.Primary.Config.Util;
#endregion  // Using Directives

namespace Intuit.Spc.Foundations.Primary.Config
{
    //
    // Holds one configuration for each module id.
    //
    public class SpcfConfigurationManager
    {
        /// <summary>
        /// Each manager has its own map, so two managers give different configurations for the same
        /// module id.
        /// </summary>
        private SpcfHashMap<string, SpcfInMemoryConfiguration> mConfigurations =
            SpcfFactory.Instance.CreateHashMap<string, SpcfInMemoryConfiguration>();

        // The first request for a module gives an empty configuration, which the caller may fill.
        public SpcfInMemoryConfiguration GetConfiguration(string moduleId)
        {
            SpcfInMemoryConfiguration configuration = mConfigurations.GetItem(moduleId);

            // An absent module gives null, so a new configuration is stored. Later calls return
            // that same object, and every caller sees what one caller sets in it.
            if (configuration == null)
            {
                configuration = new SpcfInMemoryConfiguration();
                mConfigurations.Add(moduleId, configuration);
            }

            return configuration;
        }
    }
}
