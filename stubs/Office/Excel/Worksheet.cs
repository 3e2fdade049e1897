// Stand-in for an Excel worksheet as reached through Microsoft.Office.Interop.Excel: its cells, column widths,
// auto filter, pictures and text boxes, kept in memory (see Workbook.cs for the form SaveAs writes).
// Paste puts the clipboard's picture at the top-left cell of the selection. Mono's X11 clipboard takes a
// picture but never hands one back, so where Clipboard.GetImage() finds none the picture the clipboard holds is read.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Worksheet
    {
        string Name { get; set; }

        Range Cells { get; }

        Shapes Shapes { get; }

        Range get_Range(object cell1, [Optional] object cell2);

        void Paste(object destination, object link);

        object TextBoxes(object index);

        void Delete();
    }

    public class Worksheet : _Worksheet
    {
        /// <summary>A column's standard width, in characters.</summary>
        internal const double StandardWidth = 8.43;

        /// <summary>A row's standard height, in points.</summary>
        internal const double RowHeight = 15;

        private readonly Workbook _workbook;
        private readonly List<Shape> _shapes = new List<Shape>();
        private string _name;
        private Range _selection;
        private string[] _filter;

        internal Worksheet(Workbook workbook, string name)
        {
            _workbook = workbook;
            _name = name;
            _selection = new Range(this, 1, 1, 1, 1);
            Shapes = new Shapes(this);
        }

        /// <summary>The cells that hold a value or a format, by row then column (see Key).</summary>
        internal SortedDictionary<long, Cell> CellMap { get; } = new SortedDictionary<long, Cell>();

        /// <summary>The widths, in characters, of the columns that have been sized.</summary>
        internal SortedDictionary<int, double> ColumnWidths { get; } = new SortedDictionary<int, double>();

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_workbook.HasSheetNamed(value, this))
                {
                    throw new COMException(string.Format(CultureInfo.CurrentCulture, "A worksheet named '{0}' is already in the workbook.", value));
                }

                _name = value;
            }
        }

        public Range Cells
        {
            get { return new Range(this, 1, 1, Range.MaxRow, Range.MaxColumn); }
        }

        public Shapes Shapes { get; private set; }

        /// <summary>The range of one reference ("B2", "A1:C4"), or the smallest range that holds both.</summary>
        public Range get_Range(object cell1, [Optional] object cell2)
        {
            Range first = Range.Parse(this, cell1);
            return cell2 == Type.Missing ? first : first.Span(Range.Parse(this, cell2));
        }

        /// <summary>Puts the clipboard's picture at the selection.</summary>
        public void Paste(object destination, object link)
        {
            using (Image image = ClipboardImage())
            {
                if (image == null)
                {
                    throw new COMException("Paste method of Worksheet class failed: the clipboard holds no picture.");
                }

                Shape picture = AddShape("Picture", _selection.Left, _selection.Top, image.Width * 72f / Dpi(image.HorizontalResolution), image.Height * 72f / Dpi(image.VerticalResolution));
                picture.Image = ToPng(image);
            }
        }

        /// <summary>The text box of the given name.</summary>
        public object TextBoxes(object index)
        {
            string name = Convert.ToString(index, CultureInfo.InvariantCulture);
            Shape shape = _shapes.Find(s => s.Kind == "TextBox" && s.Name == name);
            if (shape == null)
            {
                throw new COMException(string.Format(CultureInfo.CurrentCulture, "There is no text box named '{0}' on {1}.", name, _name));
            }

            return new TextBox(shape);
        }

        public void Delete()
        {
            _workbook.Remove(this);
        }

        internal static long Key(int row, int column)
        {
            return ((long)row << 16) | (uint)column;
        }

        internal void Select(Range range)
        {
            _selection = range;
        }

        /// <summary>Sets the auto filter, given as its attributes' names and values in turn.</summary>
        internal void SetFilter(params string[] attributes)
        {
            _filter = attributes;
        }

        /// <summary>The width of a column in points: 7 pixels a character and 5 of padding, at 96 pixels an inch.</summary>
        internal double ColumnPoints(int column)
        {
            double width;
            return ((ColumnWidths.TryGetValue(column, out width) ? width : StandardWidth) * 7 + 5) * 0.75;
        }

        internal Shape AddShape(string kind, float left, float top, float width, float height)
        {
            Shape shape = new Shape(kind, kind + " " + (_shapes.Count + 1).ToString(CultureInfo.InvariantCulture), left, top, width, height);
            _shapes.Add(shape);
            return shape;
        }

        internal static byte[] ToPng(Image image)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        internal void Write(XmlWriter writer)
        {
            writer.WriteStartElement("worksheet");
            writer.WriteAttributeString("name", _name);
            foreach (KeyValuePair<int, double> column in ColumnWidths)
            {
                writer.WriteStartElement("column");
                writer.WriteAttributeString("index", column.Key.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("letter", Range.ColumnLetters(column.Key));
                writer.WriteAttributeString("width", column.Value.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            foreach (KeyValuePair<long, Cell> cell in CellMap)
            {
                cell.Value.Write(writer, Range.ColumnLetters((int)(cell.Key & 0xFFFF)) + (cell.Key >> 16).ToString(CultureInfo.InvariantCulture));
            }

            if (_filter != null)
            {
                writer.WriteStartElement("autoFilter");
                for (int index = 0; index < _filter.Length; index += 2)
                {
                    writer.WriteAttributeString(_filter[index], _filter[index + 1]);
                }

                writer.WriteEndElement();
            }

            foreach (Shape shape in _shapes)
            {
                shape.Write(writer);
            }

            writer.WriteEndElement();
        }

        private static float Dpi(float resolution)
        {
            return resolution > 0 ? resolution : 96f;
        }

        private static Image ClipboardImage()
        {
            Image image = Clipboard.GetImage();
            Type x11 = typeof(Clipboard).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            if (image != null || x11 == null)
            {
                return image;
            }

            object held = x11.GetField("Clipboard", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Image source = held == null ? null : (Image)held.GetType().GetMethod("GetImage").Invoke(held, null);
            return source == null ? null : new Bitmap(source);
        }
    }

    /// <summary>A cell's value (a string, a double or a bool) and number format.</summary>
    internal class Cell
    {
        public object Value { get; set; }

        public string Format { get; set; }

        /// <summary>The value as the cell shows it: a number through its format, read as a .NET custom numeric format.</summary>
        public string Text
        {
            get
            {
                if (Value is double)
                {
                    double number = (double)Value;
                    return Format == null || Format == "General" ? number.ToString(CultureInfo.CurrentCulture) : number.ToString(Format, CultureInfo.CurrentCulture);
                }

                return Value is bool ? ((bool)Value ? "TRUE" : "FALSE") : Convert.ToString(Value, CultureInfo.CurrentCulture);
            }
        }

        public void Write(XmlWriter writer, string address)
        {
            writer.WriteStartElement("cell");
            writer.WriteAttributeString("address", address);
            if (Value != null)
            {
                writer.WriteAttributeString("type", Value is double ? "number" : Value is bool ? "boolean" : "string");
            }

            if (Format != null)
            {
                writer.WriteAttributeString("format", Format);
                writer.WriteAttributeString("text", Text);
            }

            if (Value != null)
            {
                writer.WriteString(Value is double ? ((double)Value).ToString("R", CultureInfo.InvariantCulture) : Text);
            }

            writer.WriteEndElement();
        }
    }

    /// <summary>The pictures and text boxes of a worksheet.</summary>
    public class Shapes
    {
        private readonly Worksheet _worksheet;

        internal Shapes(Worksheet worksheet)
        {
            _worksheet = worksheet;
        }

        /// <summary>A picture from an image file, linked to the file and saved with the workbook.</summary>
        public Shape AddPicture(string filename, MsoTriState linkToFile, MsoTriState saveWithDocument, float left, float top, float width, float height)
        {
            using (Image image = Image.FromFile(filename))
            {
                Shape picture = _worksheet.AddShape("Picture", left, top, width, height);
                picture.Image = Worksheet.ToPng(image);
                picture.Link = Path.GetFullPath(filename);
                return picture;
            }
        }

        public Shape AddTextbox(MsoTextOrientation orientation, float left, float top, float width, float height)
        {
            Shape textBox = _worksheet.AddShape("TextBox", left, top, width, height);
            textBox.Orientation = orientation;
            return textBox;
        }
    }

    /// <summary>A picture or a text box on a worksheet, named by its kind and its number on the sheet.</summary>
    public class Shape
    {
        private readonly float[] _bounds;

        internal Shape(string kind, string name, params float[] bounds)
        {
            Kind = kind;
            Name = name;
            _bounds = bounds;
        }

        public string Name { get; private set; }

        internal string Kind { get; private set; }

        internal byte[] Image { get; set; }

        internal string Link { get; set; }

        internal MsoTextOrientation Orientation { get; set; }

        internal string Text { get; set; }

        internal void Write(XmlWriter writer)
        {
            writer.WriteStartElement(Kind == "TextBox" ? "textBox" : "picture");
            writer.WriteAttributeString("name", Name);
            if (Kind == "TextBox")
            {
                writer.WriteAttributeString("orientation", Orientation.ToString());
            }

            string[] names = { "left", "top", "width", "height" };
            for (int index = 0; index < names.Length; index++)
            {
                writer.WriteAttributeString(names[index], _bounds[index].ToString("R", CultureInfo.InvariantCulture));
            }

            if (Link != null)
            {
                writer.WriteAttributeString("link", Link);
            }

            writer.WriteString(Image != null ? Convert.ToBase64String(Image) : Text);
            writer.WriteEndElement();
        }
    }

    /// <summary>A text box found by name through Worksheet.TextBoxes.</summary>
    public class TextBox
    {
        private readonly Shape _shape;

        internal TextBox(Shape shape)
        {
            _shape = shape;
        }

        public string Name
        {
            get { return _shape.Name; }
        }

        public string Text
        {
            set { _shape.Text = value; }
        }
    }
}
