// Stand-in for XmlBook (outside library not served by any registry): an .xlsx workbook, with the
// reading and writing handed on to the served ClosedXML. Rows and columns are zero-based. The
// stand-in has no licensing of its own: setKey's name and key are not looked at.
using System;
using ClosedXML.Excel;

namespace libxl
{
    public class XmlBook
    {
        private XLWorkbook _workbook = new XLWorkbook();

        /// <summary>
        /// Colours given as RGB values; kept for the callers, no colour is written by the suite.
        /// </summary>
        public bool rgbMode { get; set; }

        public void setKey(string name, string key)
        {
        }

        /// <summary>
        /// Replaces the book with the workbook in the file; throws libxl.Exception when it can't be
        /// read.
        /// </summary>
        public void load(string filename)
        {
            try
            {
                _workbook = new XLWorkbook(filename);
            }
            catch (System.Exception e)
            {
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Writes the book to the file; throws libxl.Exception when it can't be written.
        /// </summary>
        public void save(string filename)
        {
            try
            {
                _workbook.SaveAs(filename);
            }
            catch (System.Exception e)
            {
                throw new Exception(e.Message, e);
            }
        }

        public int sheetCount()
        {
            return _workbook.Worksheets.Count;
        }

        public Sheet getSheet(int index)
        {
            if (index < 0 || index >= sheetCount())
            {
                throw new Exception($"There is no sheet {index}.");
            }
            return new Sheet(_workbook.Worksheet(index + 1));
        }

        public Sheet addSheet(string name)
        {
            return new Sheet(_workbook.Worksheets.Add(name));
        }

        public Font addFont()
        {
            return new Font();
        }

        public Format addFormat()
        {
            return new Format();
        }
    }
}
