// Part of the stand-in for the outside library DevExpress WPF (not served by any registry): reads
// and writes the cell values of a workbook as an .xlsx file (numbers and texts, no formats or
// formulas).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Spreadsheet;

namespace DevExpress.StandIn
{
    internal static class XlsxFile
    {
        private static readonly XNamespace Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        private static readonly XNamespace RelNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private const string OfficeDocument = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";
        private const string WorksheetRel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet";
        private const string SharedStringsRel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings";

        public static void Save(Workbook workbook, string path)
        {
            using (var package = Package.Open(path, FileMode.Create))
            {
                var bookUri = new Uri("/xl/workbook.xml", UriKind.Relative);
                var book = package.CreatePart(bookUri, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml");
                package.CreateRelationship(bookUri, TargetMode.Internal, OfficeDocument);
                var sheets = new XElement(Main + "sheets");
                for (int i = 0; i < workbook.Worksheets.Count; i++)
                {
                    var sheetUri = new Uri("/xl/worksheets/sheet" + (i + 1) + ".xml", UriKind.Relative);
                    var sheetPart = package.CreatePart(sheetUri, "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml");
                    var rel = book.CreateRelationship(new Uri("worksheets/sheet" + (i + 1) + ".xml", UriKind.Relative), TargetMode.Internal, WorksheetRel);
                    sheets.Add(new XElement(Main + "sheet",
                        new XAttribute("name", workbook.Worksheets[i].Name),
                        new XAttribute("sheetId", i + 1),
                        new XAttribute(RelNs + "id", rel.Id)));
                    Write(sheetPart, new XDocument(new XElement(Main + "worksheet", new XElement(Main + "sheetData", SheetRows(workbook.Worksheets[i])))));
                }
                Write(book, new XDocument(new XElement(Main + "workbook", new XAttribute(XNamespace.Xmlns + "r", RelNs), sheets)));
            }
        }

        private static IEnumerable<XElement> SheetRows(Worksheet sheet)
        {
            foreach (var row in sheet.GetExistingCells().GroupBy(c => c.RowIndex))
            {
                yield return new XElement(Main + "row", new XAttribute("r", row.Key + 1),
                    row.Select(c => c.Value.IsNumeric
                        ? new XElement(Main + "c", new XAttribute("r", Reference(c)), new XElement(Main + "v", c.Value.NumericValue.ToString("R", CultureInfo.InvariantCulture)))
                        : new XElement(Main + "c", new XAttribute("r", Reference(c)), new XAttribute("t", "inlineStr"), new XElement(Main + "is", new XElement(Main + "t", c.Value.ToString())))));
            }
        }

        public static void Load(Workbook workbook, string path)
        {
            using (var package = Package.Open(path, FileMode.Open, FileAccess.Read))
            {
                var bookRel = package.GetRelationshipsByType(OfficeDocument).First();
                var bookUri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), bookRel.TargetUri);
                var book = package.GetPart(bookUri);
                var shared = new List<string>();
                var sharedRel = book.GetRelationshipsByType(SharedStringsRel).FirstOrDefault();
                if (sharedRel != null)
                {
                    var sharedDoc = Read(package.GetPart(PackUriHelper.ResolvePartUri(bookUri, sharedRel.TargetUri)));
                    shared.AddRange(sharedDoc.Root.Elements(Main + "si").Select(si => string.Concat(si.Descendants(Main + "t").Select(t => t.Value))));
                }
                workbook.Worksheets.Clear();
                foreach (var sheet in Read(book).Root.Element(Main + "sheets").Elements(Main + "sheet"))
                {
                    var rel = book.GetRelationship((string)sheet.Attribute(RelNs + "id"));
                    var worksheet = new Worksheet((string)sheet.Attribute("name"));
                    workbook.Worksheets.Add(worksheet);
                    var data = Read(package.GetPart(PackUriHelper.ResolvePartUri(bookUri, rel.TargetUri)));
                    foreach (var c in data.Descendants(Main + "c"))
                        ReadCell(worksheet, c, shared);
                }
                if (workbook.Worksheets.Count == 0)
                    workbook.Worksheets.Add(new Worksheet("Sheet1"));
            }
        }

        private static void ReadCell(Worksheet worksheet, XElement c, List<string> shared)
        {
            int row, column;
            if (!Parse((string)c.Attribute("r"), out row, out column))
                return;
            var cell = worksheet.Cells[row, column];
            var type = (string)c.Attribute("t");
            var value = (string)c.Element(Main + "v");
            switch (type)
            {
                case "s":
                    int index;
                    if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out index) && index < shared.Count)
                        cell.SetValue(CellValue.FromText(shared[index]));
                    break;
                case "inlineStr":
                    cell.SetValue(CellValue.FromText(string.Concat(c.Descendants(Main + "t").Select(t => t.Value))));
                    break;
                // A formula cell of text type keeps only its cached text as a plain value, and its
                // formula is not read, unlike DevExpress, which loads the formula itself.
                case "str":
                    cell.SetValue(CellValue.FromText(value));
                    break;
                case "e":
                    cell.SetValue(CellValue.FromError(value));
                    break;
                // Formula cells of other types also keep only their cached number, with the
                // formula dropped. Boolean cells ("b") load as the numbers 1 and 0, unlike
                // DevExpress, which keeps them as boolean values.
                default:
                    double number;
                    if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                        cell.SetValue(number);
                    break;
            }
        }

        /// <summary>The reference of a cell, e.g. "B3" for row 2 and column 1.</summary>
        private static string Reference(Cell cell)
        {
            string letters = string.Empty;
            for (int n = cell.ColumnIndex + 1; n > 0; n = (n - 1) / 26)
                letters = (char)('A' + (n - 1) % 26) + letters;
            return letters + (cell.RowIndex + 1).ToString(CultureInfo.InvariantCulture);
        }

        private static bool Parse(string reference, out int row, out int column)
        {
            row = column = 0;
            if (string.IsNullOrEmpty(reference))
                return false;
            int i = 0;
            while (i < reference.Length && char.IsLetter(reference[i]))
                column = column * 26 + (char.ToUpperInvariant(reference[i++]) - 'A' + 1);
            if (column == 0 || !int.TryParse(reference.Substring(i), NumberStyles.Integer, CultureInfo.InvariantCulture, out row))
                return false;
            row--;
            column--;
            return true;
        }

        private static XDocument Read(PackagePart part)
        {
            using (var stream = part.GetStream(FileMode.Open, FileAccess.Read))
                return XDocument.Load(stream);
        }

        private static void Write(PackagePart part, XDocument document)
        {
            using (var stream = part.GetStream(FileMode.Create, FileAccess.Write))
                document.Save(stream);
        }
    }
}
