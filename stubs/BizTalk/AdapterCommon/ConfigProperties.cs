// Stand-in for the BizTalk Server SDK's ConfigProperties (Microsoft.Samples.BizTalk.Adapter.Common):
// reads the configuration XML that a property bag holds under AdapterConfig, and its values.
using System;
using System.Globalization;
using System.Xml;
using Microsoft.BizTalk.Component.Interop;

namespace Microsoft.Samples.BizTalk.Adapter.Common
{
    public class ConfigProperties
    {
        /// <summary>
        /// The configuration in the bag, or null where there is none (no bag, or no AdapterConfig in
        /// it) and it is not required.
        /// </summary>
        public static XmlDocument ExtractConfigDomImpl(IPropertyBag config, bool required)
        {
            object value = null;
            if (config != null)
            {
                config.Read("AdapterConfig", out value, 0);
            }
            if (value == null)
            {
                if (required)
                {
                    throw new ApplicationException("The adapter configuration (AdapterConfig) is missing.");
                }
                return null;
            }
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml((string)value);
            return document;
        }

        public static XmlDocument ExtractConfigDom(IPropertyBag config)
        {
            return ExtractConfigDomImpl(config, true);
        }

        public static XmlDocument IfExistsExtractConfigDom(IPropertyBag config)
        {
            return ExtractConfigDomImpl(config, false);
        }

        /// <summary>The text of the node the XPath selects, or defaultValue where there is none.</summary>
        public static string Extract(XmlDocument document, string path, string defaultValue)
        {
            XmlNode node = document.SelectSingleNode(path);
            return node == null ? defaultValue : node.InnerText;
        }

        public static int ExtractInt(XmlDocument document, string path)
        {
            string value = Extract(document, path, null);
            if (value == null)
            {
                throw new ApplicationException(string.Format(CultureInfo.CurrentCulture, "The adapter configuration has no {0}.", path));
            }
            return int.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
