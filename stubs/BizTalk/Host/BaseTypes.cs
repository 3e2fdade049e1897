// Stand-in for BizTalk Server's Microsoft.XLANGs.BaseTypes: a context property is known by its
// qualified name; BTS.IsSolicitResponse is the system property that marks a two-way send.
using System.Xml;

namespace Microsoft.XLANGs.BaseTypes
{
    public abstract class PropertyBase
    {
        public abstract XmlQualifiedName Name { get; }
    }
}

namespace BTS
{
    public class IsSolicitResponse : Microsoft.XLANGs.BaseTypes.PropertyBase
    {
        public override XmlQualifiedName Name
        {
            get { return new XmlQualifiedName("IsSolicitResponse", "http://schemas.microsoft.com/BizTalk/2003/system-properties"); }
        }
    }
}
