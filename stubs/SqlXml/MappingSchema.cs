// Stand-in for SQLXML's reading of an annotated mapping schema (urn:schemas-microsoft-com:mapping-schema):
// each global element maps to the table its sql:relation names (else its own name), and its attributes
// and simple child elements to the columns their sql:field names (else their own names).
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace SqlServerStandIn
{
    public class MappedField
    {
        public string Name;
        public string Column;
        public bool IsAttribute;
    }

    public class MappedElement
    {
        public string Name;
        public string Namespace;
        public string Table;
        public List<MappedField> Fields = new List<MappedField>();

        public bool Matches(XmlElement element)
        {
            return element.LocalName == Name && element.NamespaceURI == Namespace;
        }

        /// <summary>The columns and values an element of this kind holds.</summary>
        public Dictionary<string, string> ReadRow(XmlElement element)
        {
            Dictionary<string, string> row = new Dictionary<string, string>();
            foreach (MappedField field in Fields)
            {
                XmlNode node = field.IsAttribute ? (XmlNode)element.GetAttributeNode(field.Name) : element[field.Name];
                if (node != null)
                {
                    row[field.Column] = node.InnerText;
                }
            }
            return row;
        }

        public XmlElement WriteRow(XmlDocument document, DataRow row)
        {
            XmlElement element = document.CreateElement(Name, Namespace);
            foreach (MappedField field in Fields)
            {
                if (!row.Table.Columns.Contains(field.Column) || row.IsNull(field.Column))
                {
                    continue;
                }
                string value = (string)row[field.Column];
                if (field.IsAttribute)
                {
                    element.SetAttribute(field.Name, value);
                }
                else
                {
                    element.AppendChild(document.CreateElement(field.Name)).InnerText = value;
                }
            }
            return element;
        }
    }

    public static class MappingSchema
    {
        public const string XsdNamespace = "http://www.w3.org/2001/XMLSchema";
        public const string SqlNamespace = "urn:schemas-microsoft-com:mapping-schema";

        public static List<MappedElement> Load(string path)
        {
            XmlDocument schema = new XmlDocument();
            schema.Load(path);
            XmlNamespaceManager namespaces = new XmlNamespaceManager(schema.NameTable);
            namespaces.AddNamespace("xsd", XsdNamespace);
            string targetNamespace = schema.DocumentElement.GetAttribute("targetNamespace");

            List<MappedElement> elements = new List<MappedElement>();
            // Only global xsd:element declarations become tables, and every attribute or simple
            // element anywhere under one's complexType becomes a column of that same table. SQLXML
            // would instead read sql:relationship to map nested elements to other tables, and that
            // is not read here.
            foreach (XmlElement declaration in schema.DocumentElement.SelectNodes("xsd:element", namespaces))
            {
                MappedElement element = new MappedElement();
                element.Name = declaration.GetAttribute("name");
                element.Namespace = targetNamespace;
                element.Table = Annotation(declaration, "relation", element.Name);
                foreach (XmlElement child in declaration.SelectNodes("xsd:complexType//xsd:attribute | xsd:complexType//xsd:element[not(xsd:complexType)]", namespaces))
                {
                    MappedField field = new MappedField();
                    field.Name = child.GetAttribute("name");
                    field.Column = Annotation(child, "field", field.Name);
                    field.IsAttribute = child.LocalName == "attribute";
                    element.Fields.Add(field);
                }
                elements.Add(element);
            }
            return elements;
        }

        public static MappedElement Find(List<MappedElement> elements, XmlElement element)
        {
            return elements.Find(mapped => mapped.Matches(element));
        }

        private static string Annotation(XmlElement declaration, string name, string otherwise)
        {
            // Only sql:relation and sql:field are ever read. Other SQLXML annotations such as
            // sql:mapped or sql:is-constant are ignored, so those fields still map to a column.
            string value = declaration.GetAttribute(name, SqlNamespace);
            return value.Length == 0 ? otherwise : value;
        }
    }
}
