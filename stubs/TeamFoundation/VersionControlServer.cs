// Stand-in for the Team Foundation version control client (Microsoft.TeamFoundation.VersionControl.Client):
// labels are rows of versioncontrol.xml (see StateFolder.cs). There are no files or versions, so the
// only version spec is Latest.
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TeamFoundationStandIn;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class VersionSpec
    {
        public static readonly VersionSpec Latest = new VersionSpec();

        private VersionSpec()
        {
        }
    }

    public class VersionControlLabel
    {
        public string Name;
        public System.DateTime LastModifiedDate;
    }

    public class VersionControlServer
    {
        /// <summary>
        /// The labels applied to the filter item or to items under it, oldest first. A null filter item
        /// matches every label; the labels here have no scope and carry no items.
        /// </summary>
        public VersionControlLabel[] QueryLabels(string labelName, string labelScope, string owner, bool includeItems, string filterItem, VersionSpec versionFilterItem)
        {
            List<VersionControlLabel> labels = new List<VersionControlLabel>();
            foreach (XmlElement element in StateFolder.Load("versioncontrol.xml", "Labels").DocumentElement.SelectNodes("Label"))
            {
                string item = element.GetAttribute("Item");
                if (filterItem == null || item == filterItem || item.StartsWith(filterItem.TrimEnd('/') + "/", System.StringComparison.Ordinal))
                {
                    VersionControlLabel label = new VersionControlLabel();
                    label.Name = element.GetAttribute("Name");
                    label.LastModifiedDate = StateFolder.ReadDate(element, "LastModifiedDate");
                    labels.Add(label);
                }
            }
            return labels.OrderBy(label => label.LastModifiedDate).ToArray();
        }
    }
}
