using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;

namespace Zalmetia.Blueprint.TeamFoundation.Configuration.ConfigSection
{
    /// <summary>
    /// Collection of credential configuration elements
    /// </summary>
    public class CredentialConfigElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Gets a configuration element in this collection
        /// </summary>
        /// <param name="index">The index</param>
        /// <returns></returns>
        public CredentialConfigElement this[int index]
        {
            // The index follows the order in which elements were read from the file or added.
            get { return (CredentialConfigElement)BaseGet(index); }
        }

        /// <summary>
        /// Creates a new element in this collection
        /// </summary>
        /// <returns></returns>
        protected override ConfigurationElement CreateNewElement()
        {
            return new CredentialConfigElement();
        }

        /// <summary>
        /// Gets the key for a configuration element.
        /// </summary>
        /// <param name="element">The element</param>
        /// <returns>Returns the key of the collection element</returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            // Elements are identified by Key, so Contains, Remove and duplicate detection compare
            // keys, not references. The as-cast yields null only for a foreign element type, which
            // CreateNewElement never produces.
            return (element as CredentialConfigElement).Key;
        }

        /// <summary>
        /// Adds a <see cref="CredentialConfigElement" /> to the collection.
        /// </summary>
        /// <param name="item">The <see cref="CredentialConfigElement" /> to add.</param>
        public void Add(CredentialConfigElement item)
        {
            BaseAdd(item);
        }

        /// <summary>
        /// Removes all <see cref="CredentialConfigElement" /> from the collection.
        /// </summary>
        public void Clear()
        {
            BaseClear();
        }

        /// <summary>
        /// Determines whether the collection contains a <see cref="CredentialConfigElement" /> with the specified key.
        /// </summary>
        /// <param name="item">The item to locate in the collection.</param>
        /// <returns></returns>
        public bool Contains(CredentialConfigElement item)
        {
            // BaseIndexOf returns -1 when no element has a matching key.
            return BaseIndexOf(item) > -1;
        }

        /// <summary>
        /// Copies the <see cref="CredentialConfigElement" /> collection to a compatible one-dimensional <see cref="System.Array" />, starting at the specified destination <see cref="System.Array" /> index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="System.Array" /> that is the destination of the elements copied from <see cref="CredentialConfigElement" />.</param>
        /// <param name="arrayIndex">The zero-based index in <paramref name="array" /> at which copying begins.</param>
        public void CopyTo(CredentialConfigElement[] array, int arrayIndex)
        {
            // Array covariance lets the typed array pass where the base ConfigurationElement array
            // is expected.
            base.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the <see cref="CredentialConfigElement" /> with the specified key from the collection.
        /// </summary>
        /// <param name="item">The CredentialConfigElement to remove.</param>
        /// <returns></returns>
        public bool Remove(CredentialConfigElement item)
        {
            int count = this.Count;
            // A null item fails here, when its key is read.
            this.BaseRemove(this.GetElementKey(item));
            // True only when an element with this key existed.
            return this.Count < count;
        }

    }
}
