/*
 * Exercises the workbook and document classes end to end. Each test builds an object through the
 * public API, saves it to an XML file in a temporary folder of its own, and reads the file back
 * with LINQ to XML. The checks cover cells, formats, filters, columns, pictures and text boxes.
 * xUnit creates a new instance for every test, so the constructor and Dispose give each test a
 * fresh folder and remove it with its contents afterwards. Failure cases pin BlueprintException
 * for bad workbook input and the exact argument exception types.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using Zalmetia.Blueprint.Office.Excel;
using Zalmetia.Blueprint.Office.Word;

namespace Zalmetia.Blueprint.Office.Tests
{
    public class OfficeTests : IDisposable
    {
        /// <summary>
        /// A new GUID name per instance keeps the folders of separate test instances apart.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public OfficeTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Recursive delete, because the tests leave image and XML files inside the folder.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void WorkbookIsBuiltAndSaved()
        {
            string imagePath = Path.Combine(_folder, "image.png");
            // The 40 by 20 PNG written here feeds the two file-based InsertImage calls below, and
            // its size drives the expected picture bounds.
            using (Bitmap image = new Bitmap(40, 20))
            {
                image.Save(imagePath, ImageFormat.Png);
            }

            DataTable table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Amount", typeof(decimal));
            table.Rows.Add("longest name here", 1234.5m);

            Workbook workbook = new Workbook();
            // Afterwards only Data is left: Sheet2 is removed here and Sheet3 later, and the saved
            // file must hold a single worksheet named Data.
            workbook.RenameWorksheet("Sheet1", "Data");
            workbook.SelectWorksheet("Sheet3");
            workbook.RemoveWorksheet("Sheet2");
            workbook.SelectWorksheet("Data");
            // GetCellAddress takes a zero-based row and then a column. Row 2 is sheet row 3, and
            // column 27 is AB, since A to Z are 0 to 25 and AA is 26. GetCellIndex reverses this,
            // so C5 gives column X = 2 and row Y = 4.
            Assert.Equal("AB3", workbook.GetCellAddress(2, 27));
            CellIndex index = workbook.GetCellIndex("C5");
            Assert.Equal(new[] { 2, 4 }, new[] { index.X, index.Y });

            // The two-by-two array must match the A1:B2 range exactly; see
            // ValuesThatDoNotFitTheRangeThrow.
            workbook.InsertValues("A1", "B2", new[,] { { "Name", "Amount" }, { "first", "7" } });
            workbook.InsertValues("A3", table);
            // A value inserted without an address goes into every cell of the current selection,
            // so both C2 and C3 read yes.
            workbook.SelectCellRange("C2", "C3");
            workbook.InsertValue("yes");
            workbook.InsertValue("D1", "note");
            // With #,##0.00 the saved text of 7 becomes 7.00 and that of 1234.5 becomes 1,234.50.
            workbook.ApplyNumberFormat("B2", "B3", "#,##0.00");
            workbook.CreateAutoFilter("A1", "C3");
            // Column index 0 is saved as letter A, which is zero-based again.
            workbook.AutoFitColumn(0);
            using (Bitmap image = new Bitmap(64, 32))
            {
                // Inserted over B3:C4 from memory, the saved picture holds Base64 data that
                // decodes back to a 64 by 32 image.
                workbook.InsertImage("B3", "C4", image);
            }

            // Without a size, the picture takes its size from the file: the 40 by 20 bitmap is
            // saved as 30 by 15, three quarters of its pixel size. The next call gives an explicit
            // width and height, and these are kept as given.
            workbook.InsertImage(imagePath, 10, 20);
            workbook.InsertImage(imagePath, 30, 40, 50, 60);
            // The returned name is later matched against the name attribute of the saved text box.
            string textBoxName = workbook.AddTextBox("hello", 1, 2, 3, 4);
            workbook.SelectWorksheet("Sheet3");
            workbook.RemoveWorksheet("Sheet3");
            string path = Path.Combine(_folder, "book.xml");
            workbook.Save(path);

            // Single fails the test if more than one worksheet survived.
            XElement sheet = XDocument.Load(path).Root.Elements("worksheet").Single();
            Assert.Equal("Data", (string)sheet.Attribute("name"));
            Func<string, XElement> cell = address => sheet.Elements("cell").Single(c => (string)c.Attribute("address") == address);
            Assert.Equal("Name", cell("A1").Value);
            Assert.Equal("7.00", (string)cell("B2").Attribute("text"));
            Assert.Equal("longest name here", cell("A3").Value);
            Assert.Equal("1,234.50", (string)cell("B3").Attribute("text"));
            Assert.Equal(new[] { "yes", "yes", "note" }, new[] { "C2", "C3", "D1" }.Select(a => cell(a).Value));
            Assert.Equal("A1:C3", (string)sheet.Element("autoFilter").Attribute("range"));
            Assert.Equal("A", (string)sheet.Element("column").Attribute("letter"));

            XElement[] pictures = sheet.Elements("picture").ToArray();
            // Pictures are saved in insertion order: the in-memory bitmap first, then the two file
            // images.
            Assert.Equal(3, pictures.Length);
            Assert.Equal(new[] { "10", "20", "30", "15" }, Bounds(pictures[1]));
            Assert.Equal(new[] { "30", "40", "50", "60" }, Bounds(pictures[2]));
            using (Image pasted = Image.FromStream(new MemoryStream(Convert.FromBase64String(pictures[0].Value))))
            {
                Assert.Equal(new Size(64, 32), pasted.Size);
            }

            XElement textBox = sheet.Element("textBox");
            Assert.Equal(new[] { textBoxName, "hello" }, new[] { (string)textBox.Attribute("name"), textBox.Value });
        }

        [Fact]
        public void DocumentIsSaved()
        {
            string path = Path.Combine(_folder, "letter.xml");
            new Document().Save(path);
            Assert.Equal("document", XDocument.Load(path).Root.Name.LocalName);
        }

        [Fact]
        public void WorksheetNotInTheWorkbookThrows()
        {
            Workbook workbook = new Workbook();
            // Selecting or removing a sheet name the workbook lacks must raise BlueprintException.
            Assert.Throws<BlueprintException>(() => workbook.SelectWorksheet("Missing"));
            Assert.Throws<BlueprintException>(() => workbook.RemoveWorksheet("Missing"));
            workbook.Quit();
        }

        [Fact]
        public void ValuesThatDoNotFitTheRangeThrow()
        {
            Workbook workbook = new Workbook();
            // A1:C1 is one row by three columns and A1:B2 is two by two, while the array is one by
            // two, so both shapes mismatch.
            Assert.Throws<BlueprintException>(() => workbook.InsertValues("A1", "C1", new string[1, 2]));
            Assert.Throws<BlueprintException>(() => workbook.InsertValues("A1", "B2", new string[1, 2]));
            Assert.Throws<ArgumentNullException>(() => workbook.InsertValues("A1", "B2", null));
            workbook.Quit();
        }

        [Fact]
        public void DataTableWithoutStartCellOrTableThrows()
        {
            Workbook workbook = new Workbook();
            // Assert.Throws demands the exact type. A null start cell must therefore throw
            // ArgumentException itself, while a null table throws ArgumentNullException. The cast
            // picks the DataTable overload.
            Assert.Throws<ArgumentException>(() => workbook.InsertValues(null, new DataTable()));
            Assert.Throws<ArgumentNullException>(() => workbook.InsertValues("A1", (DataTable)null));
            workbook.Quit();
        }

        private static string[] Bounds(XElement shape)
        {
            // Returns attribute values in left, top, width, height order; a missing attribute
            // yields null through the string cast.
            return new[] { "left", "top", "width", "height" }.Select(name => (string)shape.Attribute(name)).ToArray();
        }
    }
}
