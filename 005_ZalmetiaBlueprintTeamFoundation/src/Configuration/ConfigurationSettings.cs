/*
 * Gives one front door to the Team Foundation configuration. Reads, writes and saves are passed to
 * a provider built by ConfigurationSettingsFactory. The constructor is private, and the event
 * processors reach the instance through GenericSingleton<ConfigurationSettings>.Instance. Refresh
 * swaps in a freshly created provider and then calls Update on each attached observer in the order
 * they were attached. Observers should therefore read the reloaded configuration from here.
 */
using System;
using System.Collections;

namespace Zalmetia.Blueprint.TeamFoundation.Configuration
{
    public class ConfigurationSettings : IConfigurationSettings
	{
        #region Member Variables

        private IConfigurationSettings _configurationSettingsProvider;
        
        /// <summary>
        /// Starts as an empty array rather than null, so Refresh simply loops zero times before any
        /// Attach. Attach and Detach replace the array as a whole and never change it in place.
        /// </summary>
        private IConfigurationObserver[] _observers = new IConfigurationObserver[0];

        #endregion

        #region Constructor

        private ConfigurationSettings()
        {
            Initialise();
        }

        #endregion

        #region Private Methods

        private void Initialise()
        {
            _configurationSettingsProvider = ConfigurationSettingsFactory.Create();
        }

        #endregion

        #region IConfigurationSettings Members

        /// <summary>
        /// Copies the current observers into a list one longer and appends the new one. Nothing
        /// checks for duplicates, so an observer attached twice is stored twice and updated twice
        /// on each Refresh.
        /// </summary>
        public void Attach(IConfigurationObserver observer)
        {
            ArrayList newObservers = new ArrayList(_observers.Length + 1);
            foreach (IConfigurationObserver observerItem in _observers)
            {
                newObservers.Add(observerItem);
            }
            newObservers.Add(observer);
            _observers = (IConfigurationObserver[])newObservers.ToArray(typeof(IConfigurationObserver));
        }

        /// <summary>
        /// Removes every entry that is the same reference as the observer, so one call undoes two
        /// matching Attach calls. Throws BlueprintException when the observer is not present.
        /// </summary>
        public void Detach(IConfigurationObserver observer)
        {
            ArrayList newObservers = new ArrayList(_observers);
            if (newObservers.Contains(observer))
            {
                newObservers = new ArrayList(_observers.Length - 1);
                foreach (IConfigurationObserver observerItem in _observers)
                {
                    if (observerItem != observer)
                    {
                        newObservers.Add(observerItem);
                    }
                }
                _observers = (IConfigurationObserver[])newObservers.ToArray(typeof(IConfigurationObserver));
            }
            else
            {
                throw new BlueprintException("The provided Configuration Observer could not be detached because it had never been attached.");
            }
        }

        #endregion

        #region IConfigurationSettings Members

        public TeamFoundationConfig TeamFoundationConfiguration
        {
            get
            {
                return _configurationSettingsProvider.TeamFoundationConfiguration;
            }
            set
            {
                _configurationSettingsProvider.TeamFoundationConfiguration = value;
            }
        }

        public void Save()
        {
            _configurationSettingsProvider.Save();
        }

        /// <summary>
        /// The order matters: the provider is rebuilt first, so an observer reading configuration
        /// inside Update gets the new values.
        /// </summary>
        public void Refresh()
        {
            Initialise();
            foreach (IConfigurationObserver observerItem in _observers)
            {
                observerItem.Update();
            }
        }

        #endregion
    }   
}
