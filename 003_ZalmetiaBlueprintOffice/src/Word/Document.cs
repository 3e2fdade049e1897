using System;
using System.Reflection;
using Word = Microsoft.Office.Interop.Word;

namespace Zalmetia.Blueprint.Office.Word {
    /// <summary>
    /// Encapsulates a document and provides the ability to save it to a specified folder on the file system.
    /// </summary>
    public class Document {

        #region Private Members

        /// <summary>
        /// The application used to create the MicroSoft Word document.
        /// </summary>
        private Word::_Application _application = null;

        /// <summary>
        /// The word document to consider.
        /// </summary>
        private Word::_Document _document = null;

        #endregion

        #region Protected Properties

        /// <summary>
        /// The Microsoft.Office.Interop.Word._Application that the document is based on.
        /// </summary>
        [CLSCompliant(false)]
        protected Word::_Application Application {
            get {
                return _application;
            }
            set {
                _application = value;
            }
        }

        /// <summary>
        /// The Microsoft Word document encapsulated by this class.
        /// </summary>
        [CLSCompliant(false)]
        protected Word::_Document WordDocument {
            get {
                return _document;
            }
            set {
                _document = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a new instance of the Document class using the default MicroSoft Word template.
        /// </summary>
        public Document() {
            Application = new Word::ApplicationClass();
            Application.Visible = false;
            object missing = Missing.Value;
            WordDocument = Application.Documents.Add(ref missing, ref missing, ref missing, ref missing);
        }

       /// <summary>
       /// Saves the document with a specified name in the specified file path.
       /// </summary>
       /// <param name="path">The file path to save the document at.</param>
       public void Save(string path) {
           object missing = Missing.Value;
           object documentPath = path;
           try {
               WordDocument.SaveAs(ref documentPath, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
               WordDocument.Close(ref missing, ref missing, ref missing);
           }
           finally {
               Application.Quit(ref missing, ref missing, ref missing);
           }
       }

       #endregion
    }
}
