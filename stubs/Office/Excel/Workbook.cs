// Stand-in for Microsoft Excel as reached through Microsoft.Office.Interop.Excel: the application, its workbooks
// and their worksheets, kept in memory, with only the members that Zalmetia.Blueprint.Office calls.
// A new workbook has three empty sheets, Sheet1 to Sheet3. SaveAs writes the workbook to the named file as plain
// XML, whatever file format is asked for:
//   <workbook fileFormat="xlWorkbookNormal">
//     <worksheet name="Sales">
//       <column index="1" letter="A" width="9" />            a column whose width was set, in characters
//       <cell address="B2" type="number" format="0.00" text="12.50">12.5</cell>
//                                                             type: string, number or boolean; format and text
//                                                             (a number as shown through its format) where one is set
//       <autoFilter range="A1:C4" field="1" operator="xlAnd" visibleDropDown="True" />
//       <picture name="Picture 1" left="0" top="0" width="30" height="15" link="/path/of/file">PNG in base64</picture>
//       <textBox name="TextBox 2" orientation="msoTextOrientationHorizontal" left=".." top=".." width=".." height="..">text</textBox>
//     </worksheet>
//   </workbook>
// Positions and sizes are in points. A picture holds its image, and its link where it came from a file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat
    {
        xlWorkbookNormal = -4143
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }

    public interface _Application
    {
        bool Visible { get; set; }

        bool DisplayAlerts { get; set; }

        Workbooks Workbooks { get; }

        void Quit();
    }

    public interface _Workbook
    {
        object ActiveSheet { get; }

        Sheets Worksheets { get; }

        void SaveAs(object filename, object fileFormat, object password, object writeResPassword, object readOnlyRecommended, object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution, object addToMru, object textCodepage, object textVisualLayout, object local);

        void Close(object saveChanges, object filename, object routeWorkbook);
    }

    public class ApplicationClass : _Application
    {
        private readonly Workbooks _workbooks = new Workbooks();

        public ApplicationClass()
        {
            DisplayAlerts = true;
        }

        public bool Visible { get; set; }

        public bool DisplayAlerts { get; set; }

        public Workbooks Workbooks
        {
            get { return _workbooks; }
        }

        /// <summary>Closes every workbook still open, without saving it.</summary>
        public void Quit()
        {
            _workbooks.Close();
        }
    }

    /// <summary>The workbooks open in the application.</summary>
    public class Workbooks
    {
        private readonly List<Workbook> _open = new List<Workbook>();

        /// <summary>A new blank workbook.</summary>
        public Workbook Add(object template)
        {
            Workbook workbook = new Workbook(this);
            _open.Add(workbook);
            return workbook;
        }

        public void Close()
        {
            _open.Clear();
        }

        internal void Remove(Workbook workbook)
        {
            _open.Remove(workbook);
        }
    }

    /// <summary>The worksheets of a workbook, in order.</summary>
    public class Sheets : IEnumerable
    {
        internal readonly List<Worksheet> Items = new List<Worksheet>();

        public IEnumerator GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }

    public class Workbook : _Workbook
    {
        private readonly Workbooks _owner;
        private readonly Sheets _sheets = new Sheets();

        internal Workbook(Workbooks owner)
        {
            _owner = owner;
            for (int number = 1; number <= 3; number++)
            {
                _sheets.Items.Add(new Worksheet(this, "Sheet" + number.ToString(CultureInfo.InvariantCulture)));
            }
        }

        public object ActiveSheet
        {
            get { return _sheets.Items[0]; }
        }

        public Sheets Worksheets
        {
            get { return _sheets; }
        }

        /// <summary>Writes the workbook to filename in the XML form above; the other arguments change nothing.</summary>
        public void SaveAs(object filename, object fileFormat, object password, object writeResPassword, object readOnlyRecommended, object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution, object addToMru, object textCodepage, object textVisualLayout, object local)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(Convert.ToString(filename, CultureInfo.InvariantCulture), settings))
            {
                writer.WriteStartElement("workbook");
                if (fileFormat != null && fileFormat != Type.Missing)
                {
                    writer.WriteAttributeString("fileFormat", fileFormat.ToString());
                }

                foreach (Worksheet worksheet in _sheets.Items)
                {
                    worksheet.Write(writer);
                }

                writer.WriteEndElement();
            }
        }

        public void Close(object saveChanges, object filename, object routeWorkbook)
        {
            _owner.Remove(this);
        }

        internal void Remove(Worksheet worksheet)
        {
            if (_sheets.Items.Count == 1)
            {
                throw new COMException("A workbook must contain at least one worksheet.");
            }

            _sheets.Items.Remove(worksheet);
        }

        internal bool HasSheetNamed(string name, Worksheet other)
        {
            return _sheets.Items.Exists(sheet => sheet != other && string.Equals(sheet.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
