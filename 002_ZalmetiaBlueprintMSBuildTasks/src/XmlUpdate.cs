/*
 * One find, replace and expected-count entry, read from find, replace and expected child elements.
 * It has value equality over all three fields, so entries can be compared or used as keys.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;

namespace Zalmetia.Blueprint.MSBuild.Tasks
{
    public class XmlUpdate : IEquatable<XmlUpdate>
    {
        private String _find;
        private String _replace;
        private Int32 _expected;

        [XmlElement("find")]
        public String Find
        {
            get { return _find; }
            set { _find = value; }
        }

        [XmlElement("replace")]
        public String Replace
        {
            get { return _replace; }
            set { _replace = value; }
        }

        [XmlElement("expected")]
        public Int32 Expected
        {
            get { return _expected; }
            set { _expected = value; }
        }

        #region IEquatable<XmlUpdate> Members

        public Boolean Equals(XmlUpdate other)
        {
            if (other == null)
            {
                return false;
            }

            // Object.Equals treats two null strings as equal and otherwise compares the strings
            // case-sensitively.
            if (!Object.Equals(_find, other._find))
            {
                return false;
            }

            if (!Object.Equals(_replace, other._replace))
            {
                return false;
            }

            if (_expected != other._expected)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Overridden Members

        public override Boolean Equals(Object obj)
        {
            if (Object.ReferenceEquals(this, obj))
            {
                return true;
            }

            // Any object that is not an XmlUpdate becomes null here and so compares unequal.
            return Equals(obj as XmlUpdate);
        }

        public override Int32 GetHashCode()
        {
            // Combines the same three fields that Equals compares, so equal entries share a hash;
            // for example, a null find, a null replace and expected 3 give 0, then 0, then 3.
            Int32 result = (_find != null) ? _find.GetHashCode() : 0;

            result = (29 * result) + ((_replace != null) ? _replace.GetHashCode() : 0);
            result = (29 * result) + _expected;

            return result;
        }
        #endregion
    }
}
