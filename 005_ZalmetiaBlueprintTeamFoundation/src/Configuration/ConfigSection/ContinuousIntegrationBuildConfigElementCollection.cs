/*
 * Holds the configured continuous integration builds as a typed collection keyed by each build's
 * Name. It creates a build element for each entry the configuration system reads and passes add,
 * clear, lookup and removal to the base collection.
 */
using System.Configuration;

namespace Zalmetia.Blueprint.TeamFoundation.Configuration.ConfigSection
{
    public class ContinuousIntegrationBuildConfigElementCollection : ConfigurationElementCollection
    {
        public ContinuousIntegrationBuildConfigElement this[int index]
        {
            get
            {
                return (ContinuousIntegrationBuildConfigElement)this.BaseGet(index);
            }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ContinuousIntegrationBuildConfigElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ContinuousIntegrationBuildConfigElement)element).Name;
        }

        public void Add(ContinuousIntegrationBuildConfigElement item)
        {
            this.BaseAdd(item);
        }

        public void Clear()
        {
            this.BaseClear();
        }

        public bool Contains(ContinuousIntegrationBuildConfigElement item)
        {
            return this.BaseIndexOf(item) > -1;
        }

        public void CopyTo(ContinuousIntegrationBuildConfigElement[] array, int arrayIndex)
        {
            base.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removal works through the Name key, so an element with the same Name goes even if it is
        /// a different instance. The result is true only when Count actually fell.
        /// </summary>
        public bool Remove(ContinuousIntegrationBuildConfigElement item)
        {
            int count = this.Count;
            this.BaseRemove(this.GetElementKey(item));
            return this.Count < count;
        }
    }
}
