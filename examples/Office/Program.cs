/*
 * Draws a small logo, then builds a workbook: it renames and removes the default sheets, writes a
 * header and a three-row sales table, and formats and filters them. On a second sheet it adds
 * three pictures and a text box. Finally it saves the workbook and an empty document into the
 * output folder.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Zalmetia.Blueprint.Office.Excel;
using Zalmetia.Blueprint.Office.Word;

// Builds and saves a workbook and a document with Zalmetia.Blueprint.Office on the stand-in Excel and Word in
// stubs/Office, which save them as XML. The picture goes through the clipboard: run it under xvfb-run.
// Usage: OfficeExample.exe [output folder]
internal static class Program
{
    /// <summary>
    /// Using the clipboard for the pasted picture needs a single-threaded apartment.
    /// </summary>
    [STAThread]
    private static void Main(string[] args)
    {
        string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "office");
        Directory.CreateDirectory(folder);
        string logoPath = Path.Combine(folder, "logo.png");
        using (Bitmap logo = DrawLogo())
        {
            logo.Save(logoPath, ImageFormat.Png);
        }

        Workbook workbook = new Workbook();
        // Assumes a new workbook holds Sheet1 to Sheet3; two are renamed and the third is removed.
        workbook.RenameWorksheet("Sheet1", "Sales");
        workbook.RenameWorksheet("Sheet2", "Pictures");
        workbook.RemoveWorksheet("Sheet3");

        workbook.SelectWorksheet("Sales");
        workbook.InsertValues("A1", "D1", new string[,] { { "Region", "Units", "Price", "Status" } });
        // The three data rows fill rows 2 to 4 below the header, which is why the status, price
        // and filter ranges below end at row 4 and the note goes in A5.
        workbook.InsertValues("A2", Sales());
        workbook.SelectCellRange("D2", "D4");
        workbook.InsertValue("open");
        workbook.InsertValue("A5", "Checked by the example");
        workbook.ApplyNumberFormat("C2", "C4", "#,##0.00");
        workbook.CreateAutoFilter("A1", "D4");
        workbook.AutoFitColumn(0);
        Console.WriteLine("Cell at row 4, column 3 (zero based): " + workbook.GetCellAddress(3, 2));
        CellIndex index = workbook.GetCellIndex("D4");
        Console.WriteLine("Index of D4: X=" + index.X + " Y=" + index.Y);

        workbook.SelectWorksheet("Pictures");
        // A second bitmap is drawn because the first one was disposed after saving; this one goes
        // into the range B2:C4.
        using (Bitmap logo = DrawLogo())
        {
            workbook.InsertImage("B2", "C4", logo);
        }

        workbook.InsertImage(logoPath, 200, 20);
        workbook.InsertImage(logoPath, 200, 80, 120, 60);
        Console.WriteLine("Text box: " + workbook.AddTextBox("Three pictures: pasted at B2, from a file, and from a file at a set size.", 20, 160, 240, 40));

        string workbookPath = Path.Combine(folder, "Report.xml");
        workbook.Save(workbookPath);
        Console.WriteLine("Workbook saved to " + workbookPath);

        string documentPath = Path.Combine(folder, "Letter.xml");
        new Document().Save(documentPath);
        Console.WriteLine("Document saved to " + documentPath);
    }

    private static DataTable Sales()
    {
        DataTable sales = new DataTable("Sales");
        sales.Columns.Add("Region");
        sales.Columns.Add("Units", typeof(int));
        sales.Columns.Add("Price", typeof(decimal));
        sales.Rows.Add("North", 120, 9.5m);
        sales.Rows.Add("South-East", 45, 1250m);
        sales.Rows.Add("West", 8, 19.99m);
        return sales;
    }

    private static Bitmap DrawLogo()
    {
        Bitmap logo = new Bitmap(48, 24);
        using (Graphics graphics = Graphics.FromImage(logo))
        {
            graphics.Clear(Color.Navy);
            // On the 48 by 24 bitmap, a 20-pixel circle at (14, 2) has its centre at (24, 12), the
            // middle of the image.
            graphics.FillEllipse(Brushes.Gold, 14, 2, 20, 20);
        }

        return logo;
    }
}
