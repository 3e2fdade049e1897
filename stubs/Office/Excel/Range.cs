// Stand-in for an Excel range as reached through Microsoft.Office.Interop.Excel: a rectangle of cells on a
// worksheet of the stand-in (see Workbook.cs), named by A1 references, with only the members that
// Zalmetia.Blueprint.Office calls. A string given as a value is kept as a number where it reads as one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlReferenceStyle
    {
        xlA1 = 1
    }

    public enum XlAutoFilterOperator
    {
        xlAnd = 1
    }

    public class Range
    {
        internal const int MaxRow = 1048576;
        internal const int MaxColumn = 16384;

        private static readonly Regex CellReference = new Regex("^([A-Z]{1,3})([0-9]{1,7})$");

        private readonly Worksheet _worksheet;
        private readonly int _top;
        private readonly int _left;
        private readonly int _bottom;
        private readonly int _right;

        /// <summary>What Count counts: 'c' cells, 'r' rows, 'l' columns.</summary>
        private readonly char _countBy;

        internal Range(Worksheet worksheet, int row1, int column1, int row2, int column2, char countBy = 'c')
        {
            _worksheet = worksheet;
            _top = Math.Min(row1, row2);
            _bottom = Math.Max(row1, row2);
            _left = Math.Min(column1, column2);
            _right = Math.Max(column1, column2);
            _countBy = countBy;
        }

        public int Count
        {
            get
            {
                int rows = _bottom - _top + 1;
                int columns = _right - _left + 1;
                return _countBy == 'r' ? rows : _countBy == 'l' ? columns : rows * columns;
            }
        }

        public Range Rows
        {
            get { return new Range(_worksheet, _top, _left, _bottom, _right, 'r'); }
        }

        public Range Columns
        {
            get { return new Range(_worksheet, _top, _left, _bottom, _right, 'l'); }
        }

        public Range Cells
        {
            get { return new Range(_worksheet, _top, _left, _bottom, _right); }
        }

        public Range EntireColumn
        {
            get { return new Range(_worksheet, 1, _left, MaxRow, _right); }
        }

        /// <summary>The cell at a one-based row and column counted from the range's top-left cell, inside the range or not.</summary>
        public object this[object rowIndex, object columnIndex]
        {
            get
            {
                int row = _top + Convert.ToInt32(rowIndex, CultureInfo.InvariantCulture) - 1;
                int column = _left + Convert.ToInt32(columnIndex, CultureInfo.InvariantCulture) - 1;
                return new Range(_worksheet, row, column, row, column);
            }
        }

        /// <summary>Sets every cell of the range to the value.</summary>
        public object Value2
        {
            set
            {
                object stored = Coerce(value);
                ForEachCell(cell => cell.Value = stored);
            }
        }

        public object NumberFormat
        {
            set
            {
                string format = Convert.ToString(value, CultureInfo.InvariantCulture);
                ForEachCell(cell => cell.Format = format);
            }
        }

        internal float Left
        {
            get
            {
                float left = 0;
                for (int column = 1; column < _left; column++)
                {
                    left += (float)_worksheet.ColumnPoints(column);
                }

                return left;
            }
        }

        internal float Top
        {
            get { return (_top - 1) * (float)Worksheet.RowHeight; }
        }

        /// <summary>The range's A1 reference; each part absolute unless told otherwise (Missing counts as true).</summary>
        public string get_Address(object rowAbsolute, object columnAbsolute, XlReferenceStyle referenceStyle, object external, object relativeTo)
        {
            // referenceStyle, external and relativeTo are ignored: the result is always A1 style
            // with no sheet or workbook name, where Excel gives R1C1 style or a qualified
            // reference when asked.
            bool rows = rowAbsolute == Type.Missing || Convert.ToBoolean(rowAbsolute, CultureInfo.InvariantCulture);
            bool columns = columnAbsolute == Type.Missing || Convert.ToBoolean(columnAbsolute, CultureInfo.InvariantCulture);
            return Address(rows, columns);
        }

        /// <summary>Sets every column of the range as wide as its widest text in the range, or back to the standard width.</summary>
        public void AutoFit()
        {
            // Width is the character count of each cell's Text rather than Excel's measured font
            // width, and any range is fitted, where Excel accepts only whole rows or columns.
            for (int column = _left; column <= _right; column++)
            {
                int widest = 0;
                foreach (KeyValuePair<long, Cell> cell in _worksheet.CellMap)
                {
                    long row = cell.Key >> 16;
                    if ((cell.Key & 0xFFFF) == column && row >= _top && row <= _bottom)
                    {
                        widest = Math.Max(widest, cell.Value.Text.Length);
                    }
                }

                _worksheet.ColumnWidths[column] = widest > 0 ? widest : Worksheet.StandardWidth;
            }
        }

        /// <summary>Sets the worksheet's auto filter on this range.</summary>
        public void AutoFilter(object field, object criteria1, XlAutoFilterOperator @operator, object criteria2, object visibleDropDown)
        {
            // Only the field, operator and drop-down flag are kept for SaveAs; the criteria are
            // dropped and no rows are hidden, unlike Excel, which filters the rows.
            _worksheet.SetFilter("range", Address(false, false), "field", Convert.ToString(field, CultureInfo.InvariantCulture), "operator", @operator.ToString(), "visibleDropDown", Convert.ToBoolean(visibleDropDown, CultureInfo.InvariantCulture).ToString());
        }

        public void Select()
        {
            _worksheet.Select(this);
        }

        internal static Range Parse(Worksheet worksheet, object reference)
        {
            string text = Convert.ToString(reference, CultureInfo.InvariantCulture);
            // Only one cell or two cells joined by a colon are read; names, whole rows or columns
            // such as A:A, sheet-qualified and comma-separated references throw a COMException
            // here, though Excel accepts them.
            string[] parts = text.Replace("$", string.Empty).ToUpperInvariant().Split(':');
            if (parts.Length > 2)
            {
                throw NotAReference(text);
            }

            int[] first = ParseCell(parts[0], text);
            int[] last = ParseCell(parts[parts.Length - 1], text);
            return new Range(worksheet, first[0], first[1], last[0], last[1]);
        }

        internal static string ColumnLetters(int column)
        {
            string letters = string.Empty;
            for (; column > 0; column = (column - 1) / 26)
            {
                letters = (char)('A' + ((column - 1) % 26)) + letters;
            }

            return letters;
        }

        /// <summary>The smallest range that holds this one and the other.</summary>
        internal Range Span(Range other)
        {
            return new Range(_worksheet, Math.Min(_top, other._top), Math.Min(_left, other._left), Math.Max(_bottom, other._bottom), Math.Max(_right, other._right));
        }

        private static int[] ParseCell(string cell, string reference)
        {
            Match match = CellReference.Match(cell);
            if (!match.Success)
            {
                throw NotAReference(reference);
            }

            int column = 0;
            foreach (char letter in match.Groups[1].Value)
            {
                column = (column * 26) + (letter - 'A' + 1);
            }

            int row = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
            if (row < 1 || row > MaxRow || column > MaxColumn)
            {
                throw NotAReference(reference);
            }

            return new[] { row, column };
        }

        private static COMException NotAReference(string reference)
        {
            return new COMException(string.Format(CultureInfo.CurrentCulture, "'{0}' is not a cell reference.", reference));
        }

        private static object Coerce(object value)
        {
            string text = value as string;
            double number;
            if (text != null)
            {
                return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number) ? (object)number : text;
            }

            return value == null || value is bool ? value : (object)Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        private string Address(bool rowAbsolute, bool columnAbsolute)
        {
            string row = rowAbsolute ? "$" : string.Empty;
            string column = columnAbsolute ? "$" : string.Empty;
            string first = column + ColumnLetters(_left) + row + _top.ToString(CultureInfo.InvariantCulture);
            string last = column + ColumnLetters(_right) + row + _bottom.ToString(CultureInfo.InvariantCulture);
            return first == last ? first : first + ":" + last;
        }

        private void ForEachCell(Action<Cell> change)
        {
            for (int row = _top; row <= _bottom; row++)
            {
                for (int column = _left; column <= _right; column++)
                {
                    Cell cell;
                    long key = Worksheet.Key(row, column);
                    if (!_worksheet.CellMap.TryGetValue(key, out cell))
                    {
                        cell = new Cell();
                        _worksheet.CellMap.Add(key, cell);
                    }

                    change(cell);
                }
            }
        }
    }
}
