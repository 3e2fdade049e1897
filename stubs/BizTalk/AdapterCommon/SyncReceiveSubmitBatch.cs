// Stand-in for the BizTalk Server SDK's SyncReceiveSubmitBatch (Microsoft.Samples.BizTalk.Adapter.Common):
// gathers the messages a receive endpoint submits and hands them to the transport proxy as one batch
// on Done.
using System.Collections.Generic;
using Microsoft.BizTalk.Message.Interop;
using Microsoft.BizTalk.TransportProxy.Interop;

namespace Microsoft.Samples.BizTalk.Adapter.Common
{
    public class SyncReceiveSubmitBatch
    {
        private readonly IBTTransportProxy _transportProxy;
        private readonly List<IBaseMessage> _messages = new List<IBaseMessage>();

        /// <summary>
        /// The stand-in proxy takes a batch before Done returns, so there is nothing for the
        /// termination control or the depth to hold back.
        /// </summary>
        public SyncReceiveSubmitBatch(IBTTransportProxy transportProxy, ControlledTermination control, int depth)
        {
            _transportProxy = transportProxy;
        }

        public void SubmitMessage(IBaseMessage message)
        {
            _messages.Add(message);
        }

        public void Done()
        {
            _transportProxy.SubmitMessages(_messages.ToArray());
        }
    }
}
