// Stand-in for BizTalk Server's property bags (Microsoft.BizTalk.Component.Interop.IPropertyBag), in
// which the host hands an adapter a location's or handler's configuration by property name.
using System.Collections.Generic;
using Microsoft.BizTalk.Component.Interop;

namespace Microsoft.BizTalk.Component.Interop
{
    public interface IPropertyBag
    {
        /// <summary>Gives null where the bag has no such property.</summary>
        void Read(string propName, out object ptrVar, int errorLog);
    }
}

namespace BizTalkStandIn
{
    public class PropertyBag : IPropertyBag
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public void Read(string propName, out object ptrVar, int errorLog)
        {
            _properties.TryGetValue(propName, out ptrVar);
        }

        public void Write(string propName, object value)
        {
            _properties[propName] = value;
        }
    }
}
