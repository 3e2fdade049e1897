// Stand-in for the BizTalk Server SDK's SystemMessageContext (Microsoft.Samples.BizTalk.Adapter.Common):
// the system properties of a message context, by name.
using Microsoft.BizTalk.Message.Interop;

namespace Microsoft.Samples.BizTalk.Adapter.Common
{
    public class SystemMessageContext
    {
        private const string SystemPropertiesNamespace = "http://schemas.microsoft.com/BizTalk/2003/system-properties";
        private readonly IBaseMessageContext _context;

        public SystemMessageContext(IBaseMessageContext context)
        {
            _context = context;
        }

        public string InboundTransportLocation
        {
            get { return (string)_context.Read("InboundTransportLocation", SystemPropertiesNamespace); }
            set { _context.Write("InboundTransportLocation", SystemPropertiesNamespace, value); }
        }

        public string InboundTransportType
        {
            get { return (string)_context.Read("InboundTransportType", SystemPropertiesNamespace); }
            set { _context.Write("InboundTransportType", SystemPropertiesNamespace, value); }
        }

        public string OutboundTransportLocation
        {
            get { return (string)_context.Read("OutboundTransportLocation", SystemPropertiesNamespace); }
            set { _context.Write("OutboundTransportLocation", SystemPropertiesNamespace, value); }
        }
    }
}
