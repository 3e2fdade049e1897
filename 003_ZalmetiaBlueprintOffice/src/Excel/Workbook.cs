using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace Zalmetia.Blueprint.Office.Excel {
    /// <summary>
    /// Encapsulates the functionality to create and manipulate an Excel Worksheet.
    /// Internally depends on the Excel Primary Interop Assembly (PIA).
    /// This class also depends on the clipboard to copy images to insert in the Excel Worksheet.
    /// Note that the class may require that the thread be in single threaded apartment (STA) mode, 
    /// for copying to the clipboard from a console application.
    /// </summary>
    public class Workbook {
        
        #region Private Members

        Excel::_Application _application = null;
        Excel::_Workbook _workbook = null;
        Excel::_Worksheet _currentWorksheet = null;
        Excel::Range _currentCellRange = null;

        #endregion

        #region Protected Properties

        /// <summary>
        /// The Excel application object.
        /// </summary>
        [CLSCompliant(false)]
        protected Excel::_Application Application {
            get {
                return _application;
            }
            set {
                _application = value;
            }
        }

        /// <summary>
        /// The Excel workbook.
        /// </summary>
        [CLSCompliant(false)]
        protected Excel::_Workbook ExcelWorkbook {
            get {
                return _workbook;
            }
            set {
                _workbook = value;
            }
        }

        /// <summary>
        /// The current worksheet being manipulated in the Excel workbook.
        /// </summary>
        [CLSCompliant(false)]
        protected Excel::_Worksheet CurrentWorksheet {
            get {
                return _currentWorksheet;
            }
            set {
                _currentWorksheet = value;
            }
        }

        /// <summary>
        /// The current cell range being manipulated in the Excel workbook.
        /// </summary>
        [CLSCompliant(false)]
        protected Excel::Range CurrentCellRange {
            get {
                return _currentCellRange;
            }
            set {
                _currentCellRange = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the Workbook class.
        /// </summary>
        public Workbook() {
            Application = new Excel::ApplicationClass();
            Application.Visible = false;
            ExcelWorkbook = Application.Workbooks.Add(Missing.Value);
            CurrentWorksheet = (Excel::_Worksheet)ExcelWorkbook.ActiveSheet;
        }

        /// <summary>
        /// Finds the given worksheet in the current workbook and makes it the current worksheet.
        /// </summary>
        /// <remarks>
        /// If the worksheet cannot be found in the current workbook, an exception is raised.
        /// </remarks>
        /// <param name="worksheetName">The name of the worksheet to find.</param>
        public void SelectWorksheet(string worksheetName) {
            CurrentWorksheet = FindWorksheet(worksheetName);
            CurrentCellRange = null;
        }

        /// <summary>
        /// Sets the current cell range to the given range of cells.
        /// </summary>
        /// <param name="rangeStartCellName">The start cell of the cell range.</param>
        /// <param name="rangeEndCellName">The end cell of the cell range.</param>
        public void SelectCellRange(string rangeStartCellName, string rangeEndCellName) {
            CurrentCellRange = CurrentWorksheet.get_Range(rangeStartCellName, rangeEndCellName);
        }

        /// <summary>
        /// Helper method to get the cell address for the given zero based row index and column index.
        /// </summary>
        /// <remarks>
        /// The row and column indexes start at 0.
        /// </remarks>
        /// <param name="rowIndex">The zero based row index (starts at 0).</param>
        /// <param name="columnIndex">The zero based column index (starts at 0).</param>
        /// <returns>The cell address in relative reference style.</returns>
        public string GetCellAddress(int rowIndex, int columnIndex) {
            int cellAddressRowIndex = rowIndex + 1;
            int cellAddressColumnIndex = columnIndex + 1;

            Excel::Range range = (Excel::Range)CurrentWorksheet.Cells[cellAddressRowIndex, cellAddressColumnIndex];
            string absoluteCellAddress = range.get_Address(1, 1, Excel::XlReferenceStyle.xlA1, Missing.Value, Missing.Value);
            return absoluteCellAddress.Replace("$", string.Empty);
        }

        /// <summary>
        /// Helper method to get the cell index referenced by the given cell address.
        /// The A1 cell is assumed as the start cell of the cell range in the Worksheet.
        /// </summary>
        /// <param name="cellAddress">The cell address to get the cell index for.</param>
        /// <returns>The cell index for the given cell address.</returns>
        public CellIndex GetCellIndex(string cellAddress) {
            Excel::Range range = CurrentWorksheet.get_Range("A1", cellAddress);
            int x = range.Columns.Count - 1;
            int y = range.Rows.Count - 1;
            return new CellIndex(x, y);
        }

        /// <summary>
        /// Inserts the specified value in the current cell range.
        /// </summary>
        /// <param name="value">The value to insert in the current cell range.</param>
        public void InsertValue(string value) {
            CurrentCellRange.Value2 = value;
        }

        /// <summary>
        /// Selects the given cell and inserts the value in it.
        /// </summary>
        /// <param name="cellName">The cell name to select and insert the value in.</param>
        /// <param name="value">The value to insert in the specified cell.</param>
        public void InsertValue(string cellName, string value) {
            Excel::Range cell = CurrentWorksheet.get_Range(cellName);
            cell.Value2 = value;
        }

        /// <summary>
        /// Inserts the values into the given range of cells.
        /// </summary>
        /// <remarks>
        /// The arrays in the values must have the same number of rows and columns as the selected range.  
        /// Otherwise an exception is raised.  It is up to the caller to make sure the range reference is
        /// properly specified given the number of rows and columns in the values array.
        /// </remarks>
        /// <param name="rangeStartCellName">The start cell name for the range to insert the values in.</param>
        /// <param name="rangeEndCellName">The end cell name for the range to insert the values in.</param>
        /// <param name="values">The values to insert in the specified range.</param>
        public void InsertValues(string rangeStartCellName, string rangeEndCellName, string[,] values) {
            if (values == null) {
                throw new ArgumentNullException("values");
            }

            int valueColumnCount = values.GetLength(1);
            int valueRowCount = values.GetLength(0);

            Excel::Range range = CurrentWorksheet.get_Range(rangeStartCellName, rangeEndCellName);
            if (valueColumnCount != range.Columns.Count) {
                string message = string.Format(CultureInfo.CurrentCulture, "The number of columns in the selected range ({0}) did not match the number of columns to be inserted ({1}).", range.Columns.Count, valueColumnCount);
                throw new BlueprintException(message);
            }

            if (valueRowCount != range.Rows.Count) {
                string message = string.Format(CultureInfo.CurrentCulture, "The number of rows in the selected range ({0}) did not match the number of rows to be inserted ({1}).", range.Rows.Count, valueRowCount);
                throw new BlueprintException(message);
            }

            for (int rowIndex = 0; rowIndex < valueRowCount; rowIndex++) {
                for (int columnIndex = 0; columnIndex < valueColumnCount; columnIndex++) {
                    Excel::Range cell = (Excel::Range)range.Cells[rowIndex + 1, columnIndex + 1];
                    cell.Value2 = values[rowIndex, columnIndex].ToString(CultureInfo.CurrentCulture);
                }
            }
        }

        /// <summary>
        /// Inserts the values in the given range of columns and rows.
        /// </summary>
        /// <remarks>
        /// The methods uses the rangeStartCellName and then the row and column count
        /// in the specified datatable (from data.Rows.Count and data.Columns.Count) to 
        /// build the range of cells to insert the data table results into.
        /// </remarks>
        /// <param name="rangeStartCellName">The name of the cell to insert the values in.</param>
        /// <param name="values">The datatable whose values to insert in the specified range.</param>
        public void InsertValues(string rangeStartCellName, DataTable values) {
            if (string.IsNullOrEmpty(rangeStartCellName)) {
                throw new ArgumentException("The 'rangeStartCellName' must not be null or empty.");
            }

            if (values == null) {
                throw new ArgumentNullException("values");
            }

            Excel::Range range = CurrentWorksheet.get_Range(rangeStartCellName);
            for (int rowIndex = 0; rowIndex < values.Rows.Count; rowIndex++) {
                for (int columnIndex = 0; columnIndex < values.Columns.Count; columnIndex++) {
                    Excel::Range cell = (Excel::Range)range.Cells[rowIndex + 1, columnIndex + 1];
                    cell.Value2 = values.Rows[rowIndex][columnIndex].ToString();
                }
            }
        }

        /// <summary>
        /// Auto fits the given column to fit the column width based on its content.
        /// </summary>
        /// <param name="columnIndex">The column index to auto fit the column for.</param>
        public void AutoFitColumn(int columnIndex) {
            string cellAddress = GetCellAddress(0, columnIndex);
            Excel::Range range = CurrentWorksheet.get_Range(cellAddress);
            range.EntireColumn.AutoFit();
        }

        /// <summary>
        /// Applies a number format to a range of cells.
        /// </summary>
        /// <param name="rangeStartCellAddress">The name of the first cell address in the range of cells to apply the number format to.</param>
        /// <param name="rangeEndCellAddress">The name of the last cell address in the range of cells to apply the number format to.</param>
        /// <param name="numberFormat">The number format to apply.</param>
        public void ApplyNumberFormat(string rangeStartCellAddress, string rangeEndCellAddress, string numberFormat) {
            Excel::Range range = CurrentWorksheet.get_Range(rangeStartCellAddress, rangeEndCellAddress);
            range.NumberFormat = numberFormat;
        }

        /// <summary>
        /// Creates an auto filter for the cells in the specified range.
        /// </summary>
        /// <param name="rangeStartCellName">The start cell in the range to filter.</param>
        /// <param name="rangeEndCellName">The end cell in the range to filter.</param>
        public void CreateAutoFilter(string rangeStartCellName, string rangeEndCellName) {
            Excel::Range range = CurrentWorksheet.get_Range(rangeStartCellName, rangeEndCellName);
            range.AutoFilter(1, Missing.Value, Excel::XlAutoFilterOperator.xlAnd, Missing.Value, true);
        }

        /// <summary>
        /// Inserts a bitmap in the Worksheet based on the given range of cells to insert the image in.
        /// </summary>
        /// <remarks>
        /// The cell range is much like a bounding box for positioning where to paste the image.
        /// </remarks>
        /// <param name="rangeStartCellName">The first cell in the range.</param>
        /// <param name="rangeEndCellName">The last cell in the range.</param>
        /// <param name="image">The bitmap image to insert in the range.</param>
        public void InsertImage(string rangeStartCellName, string rangeEndCellName, Bitmap image) {
            Clipboard.SetDataObject(image);
            CurrentCellRange = CurrentWorksheet.get_Range(rangeStartCellName, rangeEndCellName);
            CurrentCellRange.Select();
            CurrentWorksheet.Paste(Missing.Value, Missing.Value);
        }

        /// <summary>
        /// Inserts an image at the given top-left location and with the specified width and height.
        /// </summary>
        /// <remarks>
        /// The top and left properties are measured in document points.
        /// </remarks>
        /// <param name="pathToImage">The path to the image that will be added in the document.</param>
        /// <param name="left">The left of the image</param>
        /// <param name="top">The top of the image.</param>
        /// <param name="width">The width of the image</param>
        /// <param name="height">The height of the image</param>
        public void InsertImage(string pathToImage, float left, float top, float width, float height) {
            CurrentWorksheet.Shapes.AddPicture(pathToImage, Microsoft.Office.Core.MsoTriState.msoCTrue, Microsoft.Office.Core.MsoTriState.msoCTrue, left, top, width, height);
        }

        /// <summary>
        /// Inserts an image at the given top-left location and with the specified width and height.
        /// </summary>
        /// <remarks>
        /// The top and left properties are measured in document points.
        /// </remarks>
        /// <param name="pathToImage">The path to the image that will be added in the document.</param>
        /// <param name="left">The left of the image</param>
        /// <param name="top">The top of the image.</param>
        public void InsertImage(string pathToImage, float left, float top) {
            System.Drawing.Image image = System.Drawing.Image.FromFile(pathToImage);
            GraphicsUnit gUnit = GraphicsUnit.Point;
            RectangleF rectangle = image.GetBounds(ref gUnit);
            // The bounds come back in pixels; at the image's resolution, 72 points make an inch.
            float width = rectangle.Width * 72 / image.HorizontalResolution;
            float height = rectangle.Height * 72 / image.VerticalResolution;
            image.Dispose();
            this.InsertImage(pathToImage, left, top, width, height);
        }

        /// <summary>
        /// Inserts a text box sized to the writable area for the document width and height.
        /// </summary>
        /// <param name="textForTextBox">The text to add to the textbox.</param>
        /// <param name="left">The left coordinate position.</param>
        /// <param name="top">The top coordinate position.</param>
        /// <param name="width">The width of the textbox.</param>
        /// <param name="height">The height of the textbox.</param>
        /// <returns>The textbox name.</returns>
        public string AddTextBox(string textForTextBox, float left, float top, float width, float height) {
            Excel::Shape shape = CurrentWorksheet.Shapes.AddTextbox(Microsoft.Office.Core.MsoTextOrientation.msoTextOrientationHorizontal, left, top, width, height);
            Excel::TextBox textBox = this.GetTextBox(shape.Name);
            textBox.Text = textForTextBox;
            return textBox.Name;
        }

        /// <summary>
        /// Helper method to find a TextBox by its name.
        /// </summary>
        /// <remarks>
        /// If the TextBox is not found with the given name, an exception is raised.
        /// </remarks>
        /// <param name="textBoxName">The name of the TextBox to find.</param>
        /// <returns>The TextBox found.</returns>
        [CLSCompliant(false)]
        protected Excel::TextBox GetTextBox(string textBoxName) {
            return (Excel::TextBox)CurrentWorksheet.TextBoxes(textBoxName);
        }

        /// <summary>
        /// Renames a worksheet with the given name using the specified new name.
        /// </summary>
        /// <param name="name">The worksheet name.</param>
        /// <param name="newName">The new name to use for the worksheet.</param>
        public void RenameWorksheet(string name, string newName) {
            Excel::_Worksheet worksheet = FindWorksheet(name);
            worksheet.Name = newName;
        }

        public void RemoveWorksheet(string worksheetName) {
            if (worksheetName == CurrentWorksheet.Name) {
                CurrentWorksheet.Delete();
                CurrentWorksheet = null;
            }
            else {
                Excel::_Worksheet worksheet = FindWorksheet(worksheetName);
                worksheet.Delete();
            }
        }

        /// <summary>
        /// Saves the workbook to the specified path.
        /// </summary>
        /// <param name="path">The path on the file system to store the binary excel worksheet to.</param>
        public void Save(string path) {
            try {
                ExcelWorkbook.SaveAs(path, Excel::XlFileFormat.xlWorkbookNormal, null, null, false, false, Excel::XlSaveAsAccessMode.xlNoChange, false, false, null, null, null);
                ExcelWorkbook.Close(null, null, null);
                Application.Workbooks.Close();
            }
            finally {
                this.Quit();
            }
        }

        /// <summary>
        /// Closes and releases the excel resources.
        /// </summary>
        public void Quit() {
            Application.DisplayAlerts = false;
            Application.Quit();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Helper method to find a worksheet in the workbook given the specified name.
        /// </summary>
        /// <remarks>
        /// If the specified worksheet is not found in the workbook, an exception is raised.
        /// </remarks>
        /// <param name="worksheetName">The name to use to find the worksheet.</param>
        /// <returns>The worksheet found in the current workbook.</returns>
        private Excel::_Worksheet FindWorksheet(string worksheetName) {
            foreach (Excel::_Worksheet worksheet in ExcelWorkbook.Worksheets) {
                if (worksheet.Name == worksheetName) {
                    return worksheet;
                }
            }

            string message = string.Format(CultureInfo.CurrentCulture, "The Worksheet named '{0}' was not found in the Workbook.", worksheetName);
            throw new BlueprintException(message);
        }

        #endregion
    }
}
