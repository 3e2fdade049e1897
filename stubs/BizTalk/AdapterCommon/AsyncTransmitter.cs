// Stand-in for the BizTalk Server SDK's send adapter base classes (Microsoft.Samples.BizTalk.Adapter.Common):
// the host gets a batch from an AsyncTransmitter and hands it messages; on Done the batch gives each
// to an endpoint of the registered type, one per outbound location, made with the transmitter and
// opened once, and gives any response back to the transport proxy. The stand-in sends when Done is
// called, on the caller's thread.
using System;
using System.Collections.Generic;
using Microsoft.BizTalk.Component.Interop;
using Microsoft.BizTalk.Message.Interop;
using Microsoft.BizTalk.TransportProxy.Interop;

namespace Microsoft.Samples.BizTalk.Adapter.Common
{
    public abstract class AsyncTransmitter
    {
        /// <summary>
        /// The name, version, description, class id, namespace and endpoint type are what the host
        /// registers the adapter under; the batch gets what it needs from CreateAsyncTransmitterBatch.
        /// </summary>
        protected AsyncTransmitter(string name, string version, string description, string transportType, Guid clsid,
            string propertyNamespace, Type endpointType, int maxBatchSize)
        {
            MaxBatchSize = maxBatchSize;
        }

        public int MaxBatchSize { get; private set; }

        public IBTTransportProxy TransportProxy { get; private set; }

        public IPropertyBag HandlerPropertyBag { get; private set; }

        public void Initialize(IBTTransportProxy transportProxy)
        {
            TransportProxy = transportProxy;
        }

        /// <summary>The host hands in the send handler's configuration.</summary>
        public void Load(IPropertyBag handlerPropertyBag)
        {
            HandlerPropertyBag = handlerPropertyBag;
            HandlerPropertyBagLoaded();
        }

        public IBTTransmitterBatch GetBatch()
        {
            return CreateAsyncTransmitterBatch();
        }

        protected abstract IBTTransmitterBatch CreateAsyncTransmitterBatch();

        protected virtual void HandlerPropertyBagLoaded()
        {
        }
    }

    public class AsyncTransmitterBatch : IBTTransmitterBatch
    {
        private readonly Type _endpointType;
        private readonly string _propertyNamespace;
        private readonly IPropertyBag _handlerPropertyBag;
        private readonly IBTTransportProxy _transportProxy;
        private readonly AsyncTransmitter _asyncTransmitter;
        private readonly List<IBaseMessage> _messages = new List<IBaseMessage>();
        private readonly Dictionary<string, AsyncTransmitterEndpoint> _endpoints = new Dictionary<string, AsyncTransmitterEndpoint>();

        /// <summary>The stand-in host hands a batch no more than it can take, so maxBatchSize is not checked.</summary>
        public AsyncTransmitterBatch(int maxBatchSize, Type endpointType, string propertyNamespace, IPropertyBag handlerPropertyBag,
            IBTTransportProxy transportProxy, AsyncTransmitter asyncTransmitter)
        {
            _endpointType = endpointType;
            _propertyNamespace = propertyNamespace;
            _handlerPropertyBag = handlerPropertyBag;
            _transportProxy = transportProxy;
            _asyncTransmitter = asyncTransmitter;
        }

        public void TransmitMessage(IBaseMessage message)
        {
            _messages.Add(message);
        }

        public void Done()
        {
            foreach (IBaseMessage message in _messages)
            {
                IBaseMessage response = EndpointFor(message).ProcessMessage(message);
                if (response != null)
                {
                    _transportProxy.SubmitResponseMessage(message, response);
                }
            }
            _messages.Clear();
        }

        private AsyncTransmitterEndpoint EndpointFor(IBaseMessage message)
        {
            string location = new SystemMessageContext(message.Context).OutboundTransportLocation ?? string.Empty;
            AsyncTransmitterEndpoint endpoint;
            if (!_endpoints.TryGetValue(location, out endpoint))
            {
                endpoint = (AsyncTransmitterEndpoint)Activator.CreateInstance(_endpointType, _asyncTransmitter);
                endpoint.Open(new EndpointParameters(location), _handlerPropertyBag, _propertyNamespace);
                _endpoints.Add(location, endpoint);
            }
            return endpoint;
        }
    }

    public abstract class AsyncTransmitterEndpoint
    {
        /// <summary>The endpoint keeps the transmitter itself where it needs it.</summary>
        protected AsyncTransmitterEndpoint(AsyncTransmitter asyncTransmitter)
        {
        }

        public abstract void Open(EndpointParameters endpointParameters, IPropertyBag handlerPropertyBag, string propertyNamespace);

        public abstract IBaseMessage ProcessMessage(IBaseMessage message);
    }

    public class EndpointParameters
    {
        public EndpointParameters(string outboundLocation)
        {
            OutboundLocation = outboundLocation;
        }

        public string OutboundLocation { get; private set; }
    }
}
