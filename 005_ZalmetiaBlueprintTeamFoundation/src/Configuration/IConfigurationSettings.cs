/*
 * Declares settings that hold a TeamFoundationConfig object and can be saved and refreshed.
 */
namespace Zalmetia.Blueprint.TeamFoundation.Configuration
{
    public interface IConfigurationSettings
    {
        TeamFoundationConfig TeamFoundationConfiguration { get; set; }
        void Save();
        void Refresh();
    }
}
