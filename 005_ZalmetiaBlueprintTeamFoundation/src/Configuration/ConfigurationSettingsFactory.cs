/*
 * Builds the active configuration settings in two stages. First it picks a provider type: the
 * assembly-qualified name from the appSettings key, or the built-in config-section provider when
 * that key is absent. Create then loads that type, instantiates it through its public
 * parameterless constructor, and asks it to build the IConfigurationSettings. Each way this can
 * fail becomes a BlueprintException that names the type.
 */
using System;
using System.Configuration;
using System.Globalization;

namespace Zalmetia.Blueprint.TeamFoundation.Configuration
{
    internal sealed class ConfigurationSettingsFactory
    {
        #region Constants

        /// <summary>
        /// Assembly-qualified (type, assembly) so that Type.GetType can find it outside the calling
        /// assembly.
        /// </summary>
        private const string DefaultConfigurationSettingsProviderType = "Zalmetia.Blueprint.TeamFoundation.Configuration.ConfigSection.ConfigurationSettingsConfigSection, Zalmetia.Blueprint.TeamFoundation";

        #endregion

        #region Constructor

        private ConfigurationSettingsFactory()
        {
        }

        #endregion

        #region Private Methods

        private static string GetConfigurationSettingsProviderType()
        {
            // A missing key returns null from AppSettings, and that selects the default provider
            // type.
            string configurationSettingsProviderType = ConfigurationManager.AppSettings[AppSettingsKeys.ZalmetiaBlueprintTeamFoundationConfigurationAppSettingsProviderType];
            return configurationSettingsProviderType == null ? DefaultConfigurationSettingsProviderType : configurationSettingsProviderType;
        }

        /// <summary>
        /// Every failure step re-reads the type name from appSettings so that the message shows the
        /// configured value.
        /// </summary>
        public static IConfigurationSettings Create()
        {
            // The single-argument Type.GetType returns null, rather than throwing, when the type
            // cannot be found.
            Type configurationProviderType = Type.GetType(GetConfigurationSettingsProviderType());
            if (configurationProviderType == null)
            {
                string message = string.Format(CultureInfo.CurrentCulture, "The ConfigurationSettings Provider Type '{0}' specified in the configuration could not be located.", GetConfigurationSettingsProviderType());
                throw new BlueprintException(message);
            }
            IConfigurationSettingsProvider configurationProvider;
            try
            {
                // Activator throws MissingMethodException when there is no public parameterless
                // constructor. The "as" cast turns a type that does not implement
                // IConfigurationSettingsProvider into null, which the check below catches.
                configurationProvider = Activator.CreateInstance(configurationProviderType) as IConfigurationSettingsProvider;
            }
            catch (MissingMethodException)
            {
                string message = string.Format(CultureInfo.CurrentCulture, "The ConfigurationSettings Provider Type '{0}' ould not be instantiated by the factory as it was missing a parameterless public constructor.", GetConfigurationSettingsProviderType());
                throw new BlueprintException(message);
            }
            if (configurationProvider == null)
            {
                string message = string.Format(CultureInfo.CurrentCulture, "The ConfigurationSettings Provider Type '{0}' specified in the configuration could not be instantiated as an IConfigSettingsProvider.", GetConfigurationSettingsProviderType());
                throw new BlueprintException(message);
            }
            // The provider instance is only a builder; the settings object it returns is what
            // callers hold on to.
            return configurationProvider.Create();
        }
        #endregion

        #region Private Structures

        /// <summary>
        /// Holds the appSettings key name that overrides the provider type.
        /// </summary>
        private struct AppSettingsKeys
        {
            public const string ZalmetiaBlueprintTeamFoundationConfigurationAppSettingsProviderType = "ZalmetiaBlueprintTeamFoundationConfigurationAppSettingsProviderType";
        }
        #endregion
    }
}
