/*
 * Exposes the change-exclusion entries of one build's configuration as a typed list keyed by each
 * entry's Folder value. Adding, clearing, lookup and removal are passed to the base collection's
 * protected methods.
 */
using System.Configuration;

namespace Zalmetia.Blueprint.TeamFoundation.Configuration.ConfigSection
{
    public class ChangeExclusionConfigElementCollection : ConfigurationElementCollection
    {
        public ChangeExclusionConfigElementCollection()
        {
        }

        public ChangeExclusionConfigElement this[int index]
        {
            get
            {
                return (ChangeExclusionConfigElement)this.BaseGet(index);
            }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ChangeExclusionConfigElement();
        }

        /// <summary>
        /// Folder is the key that Remove uses, so entries are told apart by their Folder value
        /// rather than by instance.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ChangeExclusionConfigElement)element).Folder;
        }

        public void Add(ChangeExclusionConfigElement item)
        {
            this.BaseAdd(item);
        }

        public void Clear()
        {
            this.BaseClear();
        }

        public bool Contains(ChangeExclusionConfigElement item)
        {
            // BaseIndexOf yields -1 when the item is not in the collection, so any other index
            // means it is present.
            return this.BaseIndexOf(item) > -1;
        }

        public void CopyTo(ChangeExclusionConfigElement[] array, int arrayIndex)
        {
            base.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removal looks the entry up by its Folder key and compares Count before and after, so it
        /// returns false when no entry with that Folder existed.
        /// </summary>
        public bool Remove(ChangeExclusionConfigElement item)
        {
            int count = this.Count;
            this.BaseRemove(this.GetElementKey(item));
            return this.Count < count;
        }
    }
}
