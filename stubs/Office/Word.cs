// Stand-in for Microsoft Word as reached through Microsoft.Office.Interop.Word, with only the members that
// Zalmetia.Blueprint.Office calls. A document holds no content, as the code leaves it; SaveAs writes it to the
// named file as the plain XML <document />, whatever file format is asked for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Microsoft.Office.Interop.Word
{
    public interface _Application
    {
        bool Visible { get; set; }

        Documents Documents { get; }

        void Quit(ref object saveChanges, ref object originalFormat, ref object routeDocument);
    }

    public interface _Document
    {
        void SaveAs(ref object fileName, ref object fileFormat, ref object lockComments, ref object password, ref object addToRecentFiles, ref object writePassword, ref object readOnlyRecommended, ref object embedTrueTypeFonts, ref object saveNativePictureFormat, ref object saveFormsData, ref object saveAsAoceLetter, ref object encoding, ref object insertLineBreaks, ref object allowSubstitutions, ref object lineEnding, ref object addBiDiMarks);

        void Close(ref object saveChanges, ref object originalFormat, ref object routeDocument);
    }

    public class ApplicationClass : _Application
    {
        private readonly Documents _documents = new Documents();

        public bool Visible { get; set; }

        public Documents Documents
        {
            get { return _documents; }
        }

        /// <summary>Closes every document still open, without saving it.</summary>
        public void Quit(ref object saveChanges, ref object originalFormat, ref object routeDocument)
        {
            _documents.Close();
        }
    }

    /// <summary>The documents open in the application.</summary>
    public class Documents
    {
        private readonly List<Document> _open = new List<Document>();

        /// <summary>A new blank document.</summary>
        public Document Add(ref object template, ref object newTemplate, ref object documentType, ref object visible)
        {
            Document document = new Document(this);
            _open.Add(document);
            return document;
        }

        internal void Close()
        {
            _open.Clear();
        }

        internal void Remove(Document document)
        {
            _open.Remove(document);
        }
    }

    public class Document : _Document
    {
        private readonly Documents _owner;

        internal Document(Documents owner)
        {
            _owner = owner;
        }

        /// <summary>Writes the document to fileName; the other arguments change nothing.</summary>
        public void SaveAs(ref object fileName, ref object fileFormat, ref object lockComments, ref object password, ref object addToRecentFiles, ref object writePassword, ref object readOnlyRecommended, ref object embedTrueTypeFonts, ref object saveNativePictureFormat, ref object saveFormsData, ref object saveAsAoceLetter, ref object encoding, ref object insertLineBreaks, ref object allowSubstitutions, ref object lineEnding, ref object addBiDiMarks)
        {
            using (XmlWriter writer = XmlWriter.Create(Convert.ToString(fileName, CultureInfo.InvariantCulture)))
            {
                writer.WriteElementString("document", string.Empty);
            }
        }

        public void Close(ref object saveChanges, ref object originalFormat, ref object routeDocument)
        {
            _owner.Remove(this);
        }
    }
}
