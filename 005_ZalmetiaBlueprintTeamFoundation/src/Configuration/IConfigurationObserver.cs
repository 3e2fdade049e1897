/*
 * Declares a single parameterless Update callback for configuration observers.
 */
namespace Zalmetia.Blueprint.TeamFoundation.Configuration
{
    public interface IConfigurationObserver
    {
        void Update();
    }
}
