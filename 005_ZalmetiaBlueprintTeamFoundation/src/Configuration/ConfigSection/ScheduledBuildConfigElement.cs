using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;

namespace Zalmetia.Blueprint.TeamFoundation.Configuration.ConfigSection
{
    /// <summary>
    /// Configuration element to specify a scheduled build action.
    /// </summary>
    public class ScheduledBuildConfigElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the name of the scheduled build.
        /// </summary>
        /// <value>Name of the configured scheduled build.</value>
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            // Required, so a missing name attribute makes loading the section fail. The name is
            // also this element's key in its collection.
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the build configuration.
        /// </summary>
        /// <value>Name of the build configuration.</value>
        [ConfigurationProperty("buildTypeName", IsRequired = true)]
        public string BuildTypeName
        {
            get { return (string)this["buildTypeName"]; }
            set { this["buildTypeName"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the build machine.
        /// </summary>
        /// <value>Name of the build machine.</value>
        [ConfigurationProperty("buildMachine", IsRequired = true)]
        public string BuildMachine
        {
            // Required like the other attributes here; the value is passed on as plain text and
            // not checked in this class.
            get { return (string)this["buildMachine"]; }
            set { this["buildMachine"] = value; }
            
        }

        /// <summary>
        /// Gets or sets the build directory.
        /// </summary>
        /// <value>Name of the build directory.</value>
        [ConfigurationProperty("buildDirectory", IsRequired = true)]
        public string BuildDirectory
        {
            get { return (string)this["buildDirectory"]; }
            set { this["buildDirectory"] = value; }
        }

        /// <summary>
        /// Gets or sets the time to build.
        /// </summary>
        /// <value>The time to build.</value>
        [ConfigurationProperty("timeToBuild", IsRequired = true)]
        public DateTime TimeToBuild
        {
            // The configuration system converts the attribute text to DateTime. Text it cannot
            // parse, or a missing attribute, makes loading fail. The cast unboxes, so a value
            // stored here must be a DateTime.
            get { return (DateTime)this["timeToBuild"]; }
            set { this["timeToBuild"] = value; }
        }
    }

    /// <summary>
    /// Collection of scheduled build configuration elements
    /// </summary>
    public class ScheduledBuildConfigElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Gets a configuration element in this collection
        /// </summary>
        /// <param name="index">The index</param>
        /// <returns></returns>
        public ScheduledBuildConfigElement this[int index]
        {
            // The index follows the order in which the scheduled builds appear in the file or were
            // added.
            get { return (ScheduledBuildConfigElement)BaseGet(index); }
        }

        /// <summary>
        /// Creates a new element in this collection
        /// </summary>
        /// <returns></returns>
        protected override ConfigurationElement CreateNewElement()
        {
            return new ScheduledBuildConfigElement();
        }

        /// <summary>
        /// Gets the key for a configuration element.
        /// </summary>
        /// <param name="element">The element</param>
        /// <returns>Returns the key of the collection element</returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            // Keyed by Name, so the scheduled builds of one project need distinct names. The same
            // name may still appear in another project's collection, since each project holds its
            // own.
            return (element as ScheduledBuildConfigElement).Name;
        }

        /// <summary>
        /// Adds a <see cref="ScheduledBuildConfigElement" /> to the collection.
        /// </summary>
        /// <param name="item">The <see cref="ScheduledBuildConfigElement" /> to add.</param>
        public void Add(ScheduledBuildConfigElement item)
        {
            BaseAdd(item);
        }

        /// <summary>
        /// Removes all <see cref="ScheduledBuildConfigElement" /> from the collection.
        /// </summary>
        public void Clear()
        {
            BaseClear();
        }

        /// <summary>
        /// Determines whether the collection contains a <see cref="ScheduledBuildConfigElement" /> with the specified key.
        /// </summary>
        /// <param name="item">The item to locate in the collection.</param>
        /// <returns></returns>
        public bool Contains(ScheduledBuildConfigElement item)
        {
            // Matching is by Name, so an element with the same name counts as present even if its
            // other attributes differ.
            return BaseIndexOf(item) > -1;
        }

        /// <summary>
        /// Copies the <see cref="ScheduledBuildConfigElement" /> collection to a compatible one-dimensional <see cref="System.Array" />, starting at the specified destination <see cref="System.Array" /> index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="System.Array" /> that is the destination of the elements copied from <see cref="ScheduledBuildConfigElement" />.</param>
        /// <param name="arrayIndex">The zero-based index in <paramref name="array" /> at which copying begins.</param>
        public void CopyTo(ScheduledBuildConfigElement[] array, int arrayIndex)
        {
            // Array covariance lets the typed array pass as a ConfigurationElement array.
            base.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the <see cref="ScheduledBuildConfigElement" /> with the specified key from the collection.
        /// </summary>
        /// <param name="item">The element to remove.</param>
        /// <returns></returns>
        public bool Remove(ScheduledBuildConfigElement item)
        {
            int count = this.Count;
            this.BaseRemove(this.GetElementKey(item));
            // True only when a scheduled build with this name existed; a null item fails before
            // this, when its key is read.
            return this.Count < count;
        }
    }
}
