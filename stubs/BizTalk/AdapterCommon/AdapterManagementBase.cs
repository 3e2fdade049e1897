// Stand-in for the BizTalk Server SDK's AdapterManagementBase (Microsoft.Samples.BizTalk.Adapter.Common):
// puts an adapter's display text into its configuration schemas.
using System.Resources;
using System.Xml;

namespace Microsoft.Samples.BizTalk.Adapter.Common
{
    public class AdapterManagementBase
    {
        /// <summary>
        /// Each element of the schema with a _locID attribute gets the text of the resource of that
        /// name; an element whose resource is missing keeps its own text.
        /// </summary>
        protected string LocalizeSchema(string schema, ResourceManager resourceManager)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(schema);
            foreach (XmlElement element in document.SelectNodes("//*[@_locID]"))
            {
                string text = resourceManager.GetString(element.GetAttribute("_locID"));
                if (text != null)
                {
                    element.InnerText = text;
                }
            }
            return document.OuterXml;
        }
    }
}
