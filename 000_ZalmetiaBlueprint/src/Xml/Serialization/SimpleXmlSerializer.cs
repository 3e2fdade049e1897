/*
 * Turns an XML string into a T with XmlSerializer, making a new serializer on each call; XML that
 * does not fit T makes Deserialize throw.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Zalmetia.Blueprint.Xml.Serialization
{
    public static class SimpleXmlSerializer<T>
    {
        public static T Deserialize(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
