// Stand-in for the BizTalk Server SDK's receive adapter base classes (Microsoft.Samples.BizTalk.Adapter.Common):
// the host adds, updates and removes receive locations on a Receiver, which makes an endpoint of its
// registered type for each and opens, updates and disposes it.
using System;
using System.Collections.Generic;
using Microsoft.BizTalk.Component.Interop;
using Microsoft.BizTalk.TransportProxy.Interop;

namespace Microsoft.Samples.BizTalk.Adapter.Common
{
    public abstract class Receiver
    {
        private readonly string _transportType;
        private readonly string _propertyNamespace;
        private readonly Type _endpointType;
        private readonly ControlledTermination _control = new ControlledTermination();
        private readonly Dictionary<string, ReceiverEndpoint> _endpoints = new Dictionary<string, ReceiverEndpoint>();
        private IBTTransportProxy _transportProxy;

        /// <summary>
        /// The name, version, description and class id are what the host registers the adapter
        /// under; the stand-in host needs none of them.
        /// </summary>
        protected Receiver(string name, string version, string description, string transportType, Guid clsid, string propertyNamespace, Type endpointType)
        {
            _transportType = transportType;
            _propertyNamespace = propertyNamespace;
            _endpointType = endpointType;
        }

        public void Initialize(IBTTransportProxy transportProxy)
        {
            _transportProxy = transportProxy;
        }

        /// <summary>
        /// The stand-in host keeps no receive handler configuration, so endpoints get no handler
        /// property bag.
        /// </summary>
        public void AddReceiveEndpoint(string url, IPropertyBag adapterConfig, IPropertyBag bizTalkConfig)
        {
            ReceiverEndpoint endpoint = (ReceiverEndpoint)Activator.CreateInstance(_endpointType);
            endpoint.Open(url, adapterConfig, bizTalkConfig, null, _transportProxy, _transportType, _propertyNamespace, _control);
            _endpoints.Add(url, endpoint);
        }

        public void UpdateEndpointConfig(string url, IPropertyBag adapterConfig, IPropertyBag bizTalkConfig)
        {
            _endpoints[url].Update(adapterConfig, bizTalkConfig, null);
        }

        public void RemoveReceiveEndpoint(string url)
        {
            _endpoints[url].Dispose();
            _endpoints.Remove(url);
        }

        /// <summary>Waits for the work under way, then disposes every endpoint.</summary>
        public void Terminate()
        {
            _control.Terminate();
            foreach (ReceiverEndpoint endpoint in _endpoints.Values)
            {
                endpoint.Dispose();
            }
            _endpoints.Clear();
        }
    }

    public abstract class ReceiverEndpoint : IDisposable
    {
        public abstract void Open(string uri, IPropertyBag config, IPropertyBag bizTalkConfig, IPropertyBag handlerPropertyBag,
            IBTTransportProxy transportProxy, string transportType, string propertyNamespace, ControlledTermination control);

        public abstract void Update(IPropertyBag config, IPropertyBag bizTalkConfig, IPropertyBag handlerPropertyBag);

        public abstract void Dispose();
    }
}
