// Stand-in for BizTalk Server's messages (Microsoft.BizTalk.Message.Interop): a message of named parts,
// one of them the body, with a context of properties keyed by name and namespace, and the factory
// that makes both.
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.BizTalk.Message.Interop;

namespace Microsoft.BizTalk.Message.Interop
{
    public interface IBaseMessage
    {
        IBaseMessageContext Context { get; set; }
        IBaseMessagePart BodyPart { get; }
        void AddPart(string partName, IBaseMessagePart part, bool bBody);
    }

    public interface IBaseMessagePart
    {
        Stream Data { get; set; }
    }

    public interface IBaseMessageContext
    {
        /// <summary>The property's value, or null where it is not in the context.</summary>
        object Read(string strName, string strNamespace);

        /// <summary>Sets the property; a null value takes it out of the context.</summary>
        void Write(string strName, string strNamespace, object obj);
    }

    public interface IBaseMessageFactory
    {
        IBaseMessage CreateMessage();
        IBaseMessagePart CreateMessagePart();
    }
}

namespace BizTalkStandIn
{
    public class Message : IBaseMessage
    {
        private readonly Dictionary<string, IBaseMessagePart> _parts = new Dictionary<string, IBaseMessagePart>();
        private string _bodyPartName;

        public IBaseMessageContext Context { get; set; } = new MessageContext();

        public IBaseMessagePart BodyPart
        {
            get { return _bodyPartName == null ? null : _parts[_bodyPartName]; }
        }

        public void AddPart(string partName, IBaseMessagePart part, bool bBody)
        {
            _parts.Add(partName, part);
            if (bBody)
            {
                _bodyPartName = partName;
            }
        }
    }

    public class MessagePart : IBaseMessagePart
    {
        public Stream Data { get; set; }
    }

    public class MessageContext : IBaseMessageContext
    {
        private readonly Dictionary<XmlQualifiedName, object> _properties = new Dictionary<XmlQualifiedName, object>();

        public object Read(string strName, string strNamespace)
        {
            object value;
            _properties.TryGetValue(new XmlQualifiedName(strName, strNamespace), out value);
            return value;
        }

        public void Write(string strName, string strNamespace, object obj)
        {
            XmlQualifiedName name = new XmlQualifiedName(strName, strNamespace);
            if (obj == null)
            {
                _properties.Remove(name);
            }
            else
            {
                _properties[name] = obj;
            }
        }
    }

    public class MessageFactory : IBaseMessageFactory
    {
        public IBaseMessage CreateMessage()
        {
            return new Message();
        }

        public IBaseMessagePart CreateMessagePart()
        {
            return new MessagePart();
        }
    }
}
