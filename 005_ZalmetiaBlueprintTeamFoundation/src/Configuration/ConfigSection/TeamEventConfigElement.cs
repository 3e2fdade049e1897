using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;

namespace Zalmetia.Blueprint.TeamFoundation.Configuration.ConfigSection
{
    /// <summary>
    /// Configuration element that describes an event to process at startup.
    /// </summary>
    public class TeamEventConfigElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the name of the team event type.
        /// </summary>
        /// <value>Name of the team event type.</value>
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            // Required and used as the key, so each event entry needs a unique name.
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        /// <summary>
        /// Gets or sets the type of the TFS event.
        /// </summary>
        /// <value>Type of the TFS event.</value>
        [ConfigurationProperty("tfsEventType", IsRequired = true)]
        public string TfsEventType
        {
            // Kept as a string; this class neither converts nor validates the event type.
            get { return (string)this["tfsEventType"]; }
            set { this["tfsEventType"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the processing type.
        /// </summary>
        /// <value>Name of the processing type.</value>
        [ConfigurationProperty("processingType", IsRequired = true)]
        public string ProcessingType
        {
            // Kept as a string; this class does not resolve or validate it.
            get { return (string)this["processingType"]; }
            set { this["processingType"] = value; }
        }
    }

    /// <summary>
    /// Collection of team event configuration elements
    /// </summary>
    public class TeamEventConfigElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Gets a configuration element in this collection
        /// </summary>
        /// <param name="index">The index</param>
        /// <returns></returns>
        public TeamEventConfigElement this[int index]
        {
            // The index follows the order in which the entries appear in the file or were added.
            get { return (TeamEventConfigElement)BaseGet(index); }
        }

        /// <summary>
        /// Creates a new element in this collection
        /// </summary>
        /// <returns></returns>
        protected override ConfigurationElement CreateNewElement()
        {
            return new TeamEventConfigElement();
        }

        /// <summary>
        /// Gets the key for a configuration element.
        /// </summary>
        /// <param name="element">The element</param>
        /// <returns>Returns the key of the collection element</returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            // Keyed by Name rather than TfsEventType, so several entries may share an event type
            // as long as their names differ.
            return (element as TeamEventConfigElement).Name;
        }

        /// <summary>
        /// Adds a <see cref="TeamEventConfigElement" /> to the collection.
        /// </summary>
        /// <param name="item">The <see cref="TeamEventConfigElement" /> to add.</param>
        public void Add(TeamEventConfigElement item)
        {
            BaseAdd(item);
        }

        /// <summary>
        /// Removes all <see cref="TeamEventConfigElement" /> from the collection.
        /// </summary>
        public void Clear()
        {
            BaseClear();
        }

        /// <summary>
        /// Determines whether the collection contains a <see cref="TeamEventConfigElement" /> with the specified key.
        /// </summary>
        /// <param name="item">The item to locate in the collection.</param>
        /// <returns></returns>
        public bool Contains(TeamEventConfigElement item)
        {
            // Matching is by Name only, so an entry with the same name but another event type
            // still counts as present.
            return BaseIndexOf(item) > -1;
        }

        /// <summary>
        /// Copies the <see cref="TeamEventConfigElement" /> collection to a compatible one-dimensional <see cref="System.Array" />, starting at the specified destination <see cref="System.Array" /> index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="System.Array" /> that is the destination of the elements copied from <see cref="TeamEventConfigElement" />.</param>
        /// <param name="arrayIndex">The zero-based index in <paramref name="array" /> at which copying begins.</param>
        public void CopyTo(TeamEventConfigElement[] array, int arrayIndex)
        {
            // Array covariance lets the typed array pass as a ConfigurationElement array.
            base.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the <see cref="TeamEventConfigElement" /> with the specified key from the collection.
        /// </summary>
        /// <param name="item">The TeamEventConfigElement to remove.</param>
        /// <returns></returns>
        public bool Remove(TeamEventConfigElement item)
        {
            int count = this.Count;
            this.BaseRemove(this.GetElementKey(item));
            // True only when an entry with this name existed; a null item fails when its key is
            // read.
            return this.Count < count;
        }

    }
}
