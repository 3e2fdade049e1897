// Stand-in for BizTalk Server's transport proxy (Microsoft.BizTalk.TransportProxy.Interop), through
// which an adapter reaches the host: TransportProxy keeps each batch of messages submitted, each
// response sent back and each error reported, for the host program to read.
using System;
using System.Collections.Generic;
using BizTalkStandIn;
using Microsoft.BizTalk.Message.Interop;

namespace Microsoft.BizTalk.TransportProxy.Interop
{
    public interface IBTTransportProxy
    {
        IBaseMessageFactory GetMessageFactory();
        void SubmitMessages(IBaseMessage[] messages);
        void SubmitResponseMessage(IBaseMessage solicitMessage, IBaseMessage responseMessage);
        void SetErrorInfo(Exception e);
    }

    /// <summary>A batch of messages that the host hands a send adapter; Done sends them.</summary>
    public interface IBTTransmitterBatch
    {
        void TransmitMessage(IBaseMessage message);
        void Done();
    }
}

namespace BizTalkStandIn
{
    /// <summary>
    /// Receive locations submit from timer threads, so each list is written under its own lock.
    /// </summary>
    public class TransportProxy : Microsoft.BizTalk.TransportProxy.Interop.IBTTransportProxy
    {
        public readonly List<IBaseMessage[]> Batches = new List<IBaseMessage[]>();
        public readonly List<IBaseMessage> Responses = new List<IBaseMessage>();
        public readonly List<Exception> Errors = new List<Exception>();

        public IBaseMessageFactory GetMessageFactory()
        {
            return new MessageFactory();
        }

        public void SubmitMessages(IBaseMessage[] messages)
        {
            lock (Batches)
            {
                Batches.Add(messages);
            }
        }

        public void SubmitResponseMessage(IBaseMessage solicitMessage, IBaseMessage responseMessage)
        {
            lock (Responses)
            {
                Responses.Add(responseMessage);
            }
        }

        public void SetErrorInfo(Exception e)
        {
            lock (Errors)
            {
                Errors.Add(e);
            }
        }
    }
}
