/*
 * Declares an internal factory whose Create method yields an IConfigurationSettings instance.
 */
namespace Zalmetia.Blueprint.TeamFoundation.Configuration
{
    interface IConfigurationSettingsProvider
    {
        IConfigurationSettings Create();
    }
}
