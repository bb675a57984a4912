// Stand-in for NetOffice's ExcelApi (NetOffice.ExcelApi, NetOffice.ExcelApi.Enums) and for Microsoft Excel
// behind it: no package registry here serves NetOffice, and these machines cannot run Excel. It holds only
// the members that src/Excel/MicrosoftExcel.cs calls, written from those calls. Cells are held in memory, a
// grid a sheet. Workbooks (.xls, .xlsx) are read and written through NPOI; other files are read as text, an
// HTML page's first table (HtmlAgilityPack) or comma-separated values (TextFieldParser). Saving also writes
// CSV, HTML (NPOI's ExcelToHtmlConverter) and XML Spreadsheet 2003. On Windows with Excel, the library
// references NetOffice's Excel package instead of this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using HtmlAgilityPack;
using Microsoft.VisualBasic.FileIO;
using NetOffice.ExcelApi.Enums;
using NPOI.POIFS.FileSystem;
using NPOI.SS.Converter;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;

namespace NetOffice.ExcelApi.Enums
{
    public enum XlFileFormat { xlWorkbookNormal, xlOpenXMLWorkbook, xlCSV, xlXMLSpreadsheet, xlHtml }
    public enum XlHAlign { xlHAlignRight }
    public enum XlSaveAsAccessMode { xlNoChange }
}

namespace NetOffice.ExcelApi
{
    public class Application : IDisposable
    {
        /// <summary>
        /// Fixed strings here, while Excel reports its own name and installed version.
        /// </summary>
        public string Value { get { return "Microsoft Excel"; } }
        public string Version { get { return "16.0"; } }
        public bool DisplayAlerts { get; set; }
        public bool Visible { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();
        /// <summary>
        /// Quit and Dispose do nothing here, where Quit closes Excel.
        /// </summary>
        public void Quit() { }
        public void Dispose() { }
    }

    public class Workbooks
    {
        /// <summary>
        /// Told apart by content, as Excel does: .xls or .xlsx through NPOI; other files are text, an HTML page
        /// when it begins with "&lt;", else comma-separated values. Text gives one sheet named after the file.
        /// </summary>
        public Workbook Open(string fileName, object updateLinks = null, object readOnly = null)
        {
            using (var stream = File.OpenRead(fileName))
            {
                // NPOI's header checks read from the stream without rewinding it.
                bool ole2 = POIFSFileSystem.HasPOIFSHeader(stream);
                stream.Position = 0;
                bool ooxml = NPOI.POIXMLDocument.HasOOXMLHeader(stream);
                stream.Position = 0;
                if (ole2 || ooxml) return new Workbook(fileName, WorkbookFactory.Create(stream));
            }
            var workbook = new Workbook(fileName, null);
            var sheet = (Worksheet)workbook.Worksheets.Add();
            sheet.Name = Path.GetFileNameWithoutExtension(fileName);
            if (BeginsWithTag(fileName)) sheet.ReadHtml(fileName);
            else sheet.ReadCsv(fileName);
            return workbook;
        }

        static bool BeginsWithTag(string fileName)
        {
            using (var reader = new StreamReader(fileName, Encoding.Default, true))
            {
                int c;
                while ((c = reader.Read()) >= 0 && char.IsWhiteSpace((char)c)) { }
                return c == '<';
            }
        }

        public Workbook Add()
        {
            var workbook = new Workbook(null, null);
            workbook.Worksheets.Add();
            return workbook;
        }
    }

    public class Workbook : IDisposable
    {
        readonly string fullName;
        readonly bool isXlsx;

        internal Workbook(string fullName, IWorkbook read)
        {
            this.fullName = fullName;
            isXlsx = read is XSSFWorkbook;
            for (int i = 0; read != null && i < read.NumberOfSheets; i++)
                ((Worksheet)Worksheets.Add()).Read(read.GetSheetAt(i));
        }

        public Sheets Worksheets { get; } = new Sheets();
        public bool DoNotPromptForConvert { get; set; }
        public bool CheckCompatibility { get; set; }

        public void Save()
        {
            Write(fullName, isXlsx ? XlFileFormat.xlOpenXMLWorkbook : XlFileFormat.xlWorkbookNormal);
        }

        /// <summary>
        /// The password, backup, read-only and access-mode arguments are ignored here, while Excel
        /// applies them; only the file name and format are used.
        /// </summary>
        public void SaveAs(string fileName, XlFileFormat fileFormat, object password, object writeResPassword,
            object readOnlyRecommended, object createBackup, XlSaveAsAccessMode accessMode)
        {
            Write(fileName, fileFormat);
        }

        void Write(string fileName, XlFileFormat fileFormat)
        {
            if (fileFormat == XlFileFormat.xlCSV)
            {
                // Only the first sheet is written, whereas Excel saves the active sheet as CSV.
                File.WriteAllLines(fileName, Worksheets.List[0].CsvLines(), Encoding.Default);
                return;
            }
            if (fileFormat == XlFileFormat.xlXMLSpreadsheet)
            {
                WriteXmlSpreadsheet(fileName);
                return;
            }
            // HTML is made from an .xls copy of the workbook by NPOI's converter.
            IWorkbook book;
            if (fileFormat == XlFileFormat.xlOpenXMLWorkbook) book = new XSSFWorkbook();
            else if (fileFormat == XlFileFormat.xlWorkbookNormal || fileFormat == XlFileFormat.xlHtml) book = new HSSFWorkbook();
            else throw new NotSupportedException(fileFormat + " is not supported by this stand-in for Excel.");
            foreach (var sheet in Worksheets.List)
                sheet.Write(book);
            using (var stream = File.Create(fileName))
            {
                if (fileFormat != XlFileFormat.xlHtml)
                {
                    book.Write(stream);
                    return;
                }
                var converter = new ExcelToHtmlConverter { OutputRowNumbers = false, OutputColumnHeaders = false };
                converter.ProcessWorkbook((HSSFWorkbook)book);
                converter.Document.Save(stream);
            }
        }

        /// <summary>XML Spreadsheet 2003: Workbook / Worksheet / Table / Row / Cell / Data.</summary>
        void WriteXmlSpreadsheet(string fileName)
        {
            using (var writer = XmlWriter.Create(fileName, new XmlWriterSettings { Indent = true }))
            {
                writer.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                writer.WriteStartElement("Workbook", Worksheet.SpreadsheetNamespace);
                writer.WriteAttributeString("xmlns", "ss", null, Worksheet.SpreadsheetNamespace);
                writer.WriteStartElement("Styles");
                writer.WriteStartElement("Style");
                writer.WriteAttributeString("ss", "ID", Worksheet.SpreadsheetNamespace, "date");
                writer.WriteStartElement("NumberFormat");
                writer.WriteAttributeString("ss", "Format", Worksheet.SpreadsheetNamespace, "yyyy\\-mm\\-dd");
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                foreach (var sheet in Worksheets.List)
                    sheet.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Does nothing, so saveChanges is ignored, while Excel saves the workbook when it is true.
        /// </summary>
        public void Close(object saveChanges = null) { }
        public void Dispose() { }
    }

    public class Sheets
    {
        internal readonly List<Worksheet> List = new List<Worksheet>();

        public int Count { get { return List.Count; } }

        /// <summary>1-based, as in Excel.</summary>
        public object this[object index] { get { return List[Convert.ToInt32(index) - 1]; } }

        public object Add()
        {
            // Always appended as the last sheet, where Excel's Add without arguments puts the new
            // sheet before the active one.
            var sheet = new Worksheet { Name = "Sheet" + (List.Count + 1) };
            List.Add(sheet);
            return sheet;
        }
    }

    public class Worksheet : IDisposable
    {
        internal const int MaxRows = 1048576, MaxColumns = 16384;
        // Excel's error values are 0x800A07D0 plus the error code that NPOI keeps.
        const int ErrorBase = unchecked((int)0x800A07D0);

        /// <summary>Non-empty cells by 1-based (row, column): double, string, bool, DateTime, or int for an error.</summary>
        Dictionary<(int, int), object> cells = new Dictionary<(int, int), object>();
        readonly Dictionary<int, double> columnWidths = new Dictionary<int, double>();

        public string Name { get; set; }

        public Range Cells { get { return new Range(this, 1, 1, MaxRows, MaxColumns, RangeKind.Cells); } }
        public Range Rows { get { return new Range(this, 1, 1, MaxRows, MaxColumns, RangeKind.Rows); } }
        public Range Columns { get { return new Range(this, 1, 1, MaxRows, MaxColumns, RangeKind.Columns); } }

        /// <summary>The bounding box of the non-empty cells, A1 on an empty sheet.</summary>
        public Range UsedRange
        {
            get
            {
                if (cells.Count == 0) return new Range(this, 1, 1, 1, 1, RangeKind.Cells);
                return new Range(this, cells.Keys.Min(k => k.Item1), cells.Keys.Min(k => k.Item2),
                    cells.Keys.Max(k => k.Item1), cells.Keys.Max(k => k.Item2), RangeKind.Cells);
            }
        }

        /// <summary>A1-style addresses: "A1", "A1:C3", whole columns "C:C", whole rows "2:2".</summary>
        public Range get_Range(string cell1, string cell2 = null)
        {
            return Range(Address(cell1), Address(cell2 ?? cell1));
        }

        public Range Range(Range cell1, Range cell2)
        {
            return new Range(this, Math.Min(cell1.Row1, cell2.Row1), Math.Min(cell1.Column1, cell2.Column1),
                Math.Max(cell1.Row2, cell2.Row2), Math.Max(cell1.Column2, cell2.Column2), RangeKind.Cells);
        }

        Range Address(string address)
        {
            var parts = address.ToUpperInvariant().Replace("$", "").Split(':');
            int row1, column1, row2, column2;
            Cell(parts[0], true, out row1, out column1);
            Cell(parts[parts.Length - 1], false, out row2, out column2);
            return new Range(this, row1, column1, row2, column2, RangeKind.Cells);
        }

        static void Cell(string address, bool start, out int row, out int column)
        {
            var match = Regex.Match(address, "^([A-Z]*)([0-9]*)$");
            if (!match.Success || address.Length == 0) throw new ArgumentException("Invalid address: " + address);
            string letters = match.Groups[1].Value, digits = match.Groups[2].Value;
            column = letters.Length == 0 ? (start ? 1 : MaxColumns) : letters.Aggregate(0, (n, c) => n * 26 + c - 'A' + 1);
            row = digits.Length == 0 ? (start ? 1 : MaxRows) : int.Parse(digits);
        }

        internal object Get(int row, int column)
        {
            object value;
            cells.TryGetValue((row, column), out value);
            return value;
        }

        /// <summary>Numbers are kept as double; null, DBNull and "" empty the cell.</summary>
        internal void Set(int row, int column, object value)
        {
            if (value is int || value is long || value is decimal || value is float || value is short || value is byte)
                value = Convert.ToDouble(value);
            else if (value != null && !(value is double || value is string || value is bool || value is DateTime || value is DBNull))
                value = value.ToString();
            Put(row, column, value);
        }

        void Put(int row, int column, object value)
        {
            if (value == null || value is DBNull || "".Equals(value)) cells.Remove((row, column));
            else cells[(row, column)] = value;
        }

        internal void InsertRows(int row, int count)
        {
            cells = cells.ToDictionary(c => c.Key.Item1 >= row ? (c.Key.Item1 + count, c.Key.Item2) : c.Key, c => c.Value);
        }

        internal double GetColumnWidth(int column)
        {
            double width;
            return columnWidths.TryGetValue(column, out width) ? width : 8.43;
        }

        internal void SetColumnWidth(int column, double width)
        {
            columnWidths[column] = width;
        }

        internal int LongestText(int row1, int row2, int column)
        {
            return cells.Where(c => c.Key.Item2 == column && c.Key.Item1 >= row1 && c.Key.Item1 <= row2)
                .Select(c => Convert.ToString(c.Value).Length).DefaultIfEmpty(0).Max();
        }

        internal void Read(ISheet sheet)
        {
            Name = sheet.SheetName;
            // Formula cells keep only their cached result, so a later save writes values where
            // Excel keeps the formulas.
            foreach (IRow row in sheet)
                foreach (ICell cell in row)
                    Put(cell.RowIndex + 1, cell.ColumnIndex + 1,
                        ValueOf(cell, cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType));
        }

        static object ValueOf(ICell cell, CellType type)
        {
            switch (type)
            {
                case CellType.Numeric: return DateUtil.IsCellDateFormatted(cell) ? (object)cell.DateCellValue : cell.NumericCellValue;
                case CellType.String: return cell.StringCellValue;
                case CellType.Boolean: return cell.BooleanCellValue;
                case CellType.Error: return ErrorBase + cell.ErrorCellValue;
                default: return null;
            }
        }

        internal void Write(IWorkbook book)
        {
            // Only values reach the file: column widths, fonts, fills, number formats and
            // alignment set through Range are not written, while Excel saves them.
            var sheet = book.CreateSheet(Name);
            var dateStyle = book.CreateCellStyle();
            dateStyle.DataFormat = book.CreateDataFormat().GetFormat("yyyy-mm-dd");
            foreach (var c in cells)
            {
                var cell = (sheet.GetRow(c.Key.Item1 - 1) ?? sheet.CreateRow(c.Key.Item1 - 1)).CreateCell(c.Key.Item2 - 1);
                if (c.Value is double) cell.SetCellValue((double)c.Value);
                else if (c.Value is bool) cell.SetCellValue((bool)c.Value);
                else if (c.Value is int) cell.SetCellErrorValue((byte)((int)c.Value - ErrorBase));
                else if (c.Value is DateTime)
                {
                    cell.SetCellValue((DateTime)c.Value);
                    cell.CellStyle = dateStyle;
                }
                else cell.SetCellValue((string)c.Value);
            }
        }

        internal const string SpreadsheetNamespace = "urn:schemas-microsoft-com:office:spreadsheet";

        /// <summary>Rows and cells carry their ss:Index, so gaps stay where they are.</summary>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Worksheet");
            writer.WriteAttributeString("ss", "Name", SpreadsheetNamespace, Name);
            writer.WriteStartElement("Table");
            foreach (var row in cells.GroupBy(c => c.Key.Item1).OrderBy(r => r.Key))
            {
                writer.WriteStartElement("Row");
                writer.WriteAttributeString("ss", "Index", SpreadsheetNamespace, row.Key.ToString());
                foreach (var c in row.OrderBy(c => c.Key.Item2))
                {
                    writer.WriteStartElement("Cell");
                    writer.WriteAttributeString("ss", "Index", SpreadsheetNamespace, c.Key.Item2.ToString());
                    if (c.Value is DateTime) writer.WriteAttributeString("ss", "StyleID", SpreadsheetNamespace, "date");
                    writer.WriteStartElement("Data");
                    writer.WriteAttributeString("ss", "Type", SpreadsheetNamespace,
                        c.Value is double ? "Number" : c.Value is DateTime ? "DateTime" : c.Value is bool ? "Boolean" : "String");
                    if (c.Value is double) writer.WriteValue((double)c.Value);
                    else if (c.Value is DateTime) writer.WriteString(((DateTime)c.Value).ToString("yyyy-MM-dd'T'HH:mm:ss.fff"));
                    else if (c.Value is bool) writer.WriteString((bool)c.Value ? "1" : "0");
                    else writer.WriteString(Convert.ToString(c.Value));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>The first table's rows (tr) and cells (th, td) as text; &lt;br&gt; is a line break.</summary>
        internal void ReadHtml(string fileName)
        {
            // Read in the default encoding, then again in the one the page declares (meta charset) if it differs.
            var page = new HtmlDocument();
            page.Load(fileName, Encoding.Default, true);
            if (page.DeclaredEncoding != null && page.DeclaredEncoding.CodePage != page.StreamEncoding.CodePage)
                page.Load(fileName, page.DeclaredEncoding);
            var table = page.DocumentNode.Descendants("table").FirstOrDefault();
            if (table == null) return;
            int row = 0;
            foreach (var tr in table.Descendants("tr").Where(tr => tr.Ancestors("table").First() == table))
            {
                row++;
                int column = 0;
                foreach (var cell in tr.ChildNodes.Where(n => n.Name == "td" || n.Name == "th"))
                    Put(row, ++column, string.Concat(cell.Descendants().Select(n => n.Name == "br" ? "\n"
                        : n.NodeType == HtmlNodeType.Text ? HtmlEntity.DeEntitize(n.InnerText) : "")).Trim());
            }
        }

        /// <summary>Quoted fields may hold commas, doubled quotes and line breaks; numbers stay text.</summary>
        internal void ReadCsv(string fileName)
        {
            using (var parser = new TextFieldParser(fileName, Encoding.Default, true))
            {
                parser.SetDelimiters(",");
                parser.HasFieldsEnclosedInQuotes = true;
                parser.TrimWhiteSpace = false;
                for (int row = 1; !parser.EndOfData; row++)
                {
                    var fields = parser.ReadFields();
                    for (int column = 1; column <= fields.Length; column++)
                        Put(row, column, fields[column - 1]);
                }
            }
        }

        internal IEnumerable<string> CsvLines()
        {
            var used = UsedRange;
            for (int row = used.Row1; row <= used.Row2; row++)
                yield return string.Join(",", Enumerable.Range(used.Column1, used.Column2 - used.Column1 + 1).Select(column =>
                {
                    var text = Convert.ToString(Get(row, column));
                    return text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
                }));
        }

        public void Dispose() { }
    }

    internal enum RangeKind { Cells, Rows, Columns }

    /// <summary>
    /// A block of cells, 1-based and inclusive. Rows and Columns give the same block counted, indexed and
    /// enumerated by row or by column.
    /// </summary>
    public class Range : IEnumerable, IDisposable
    {
        readonly Worksheet sheet;
        readonly RangeKind kind;
        internal readonly int Row1, Column1, Row2, Column2;

        internal Range(Worksheet sheet, int row1, int column1, int row2, int column2, RangeKind kind)
        {
            this.sheet = sheet;
            Row1 = row1; Column1 = column1; Row2 = row2; Column2 = column2;
            this.kind = kind;
        }

        int RowCount { get { return Row2 - Row1 + 1; } }
        int ColumnCount { get { return Column2 - Column1 + 1; } }

        public Range Cells { get { return new Range(sheet, Row1, Column1, Row2, Column2, RangeKind.Cells); } }
        public Range Rows { get { return new Range(sheet, Row1, Column1, Row2, Column2, RangeKind.Rows); } }
        public Range Columns { get { return new Range(sheet, Row1, Column1, Row2, Column2, RangeKind.Columns); } }
        public Range EntireRow { get { return new Range(sheet, Row1, 1, Row2, Worksheet.MaxColumns, RangeKind.Cells); } }
        public Range EntireColumn { get { return new Range(sheet, 1, Column1, Worksheet.MaxRows, Column2, RangeKind.Cells); } }

        public int Count
        {
            get { return kind == RangeKind.Rows ? RowCount : kind == RangeKind.Columns ? ColumnCount : RowCount * ColumnCount; }
        }

        /// <summary>As in Excel, a cell above row 1 or left of column A is an error.</summary>
        public Range this[int row, int column]
        {
            get
            {
                if (Row1 + row - 1 < 1 || Column1 + column - 1 < 1) throw new ArgumentException("Invalid cell: " + (Row1 + row - 1) + ", " + (Column1 + column - 1));
                return new Range(sheet, Row1 + row - 1, Column1 + column - 1, Row1 + row - 1, Column1 + column - 1, RangeKind.Cells);
            }
        }

        /// <summary>The n-th row, column or cell (1-based), or an A1-style address on the sheet.</summary>
        public Range this[object index]
        {
            get
            {
                if (index is string) return sheet.get_Range((string)index);
                int n = Convert.ToInt32(index) - 1;
                if (kind == RangeKind.Rows) return new Range(sheet, Row1 + n, Column1, Row1 + n, Column2, RangeKind.Cells);
                if (kind == RangeKind.Columns) return new Range(sheet, Row1, Column1 + n, Row2, Column1 + n, RangeKind.Cells);
                return this[n / ColumnCount + 1, n % ColumnCount + 1];
            }
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i <= Count; i++)
                yield return this[(object)i];
        }

        /// <summary>One cell: its value, or null when empty. Several: a 1-based object[,].</summary>
        public object Value
        {
            get
            {
                if (RowCount == 1 && ColumnCount == 1) return sheet.Get(Row1, Column1);
                var values = (object[,])Array.CreateInstance(typeof(object), new[] { RowCount, ColumnCount }, new[] { 1, 1 });
                for (int row = 1; row <= RowCount; row++)
                    for (int column = 1; column <= ColumnCount; column++)
                        values[row, column] = sheet.Get(Row1 + row - 1, Column1 + column - 1);
                return values;
            }
            set
            {
                for (int row = Row1; row <= Row2; row++)
                    for (int column = Column1; column <= Column2; column++)
                        sheet.Set(row, column, value);
            }
        }

        /// <summary>Takes a two-dimensional array of any lower bounds; what lies outside the range is left out.</summary>
        public object Value2
        {
            // Write-only here; in Excel, Value2 can also be read.
            set
            {
                var values = (Array)value;
                for (int row = 0; row < Math.Min(RowCount, values.GetLength(0)); row++)
                    for (int column = 0; column < Math.Min(ColumnCount, values.GetLength(1)); column++)
                        sheet.Set(Row1 + row, Column1 + column,
                            values.GetValue(values.GetLowerBound(0) + row, values.GetLowerBound(1) + column));
            }
        }

        /// <summary>
        /// Font, Interior, NumberFormat and HorizontalAlignment only hold what is set on this Range
        /// object and change nothing on the sheet, unlike Excel.
        /// </summary>
        public Font Font { get; } = new Font();
        public Interior Interior { get; } = new Interior();
        public object NumberFormat { get; set; }
        public object HorizontalAlignment { get; set; }

        public object ColumnWidth
        {
            get { return sheet.GetColumnWidth(Column1); }
            set
            {
                for (int column = Column1; column <= Column2; column++)
                    sheet.SetColumnWidth(column, Convert.ToDouble(value));
            }
        }

        /// <summary>Each column's width becomes the length of its longest text.</summary>
        public object AutoFit()
        {
            // The width is a character count with no regard to font, where Excel measures the
            // displayed text.
            for (int column = Column1; column <= Column2; column++)
                sheet.SetColumnWidth(column, sheet.LongestText(Row1, Row2, column));
            return true;
        }

        /// <summary>Moves the rows from this range's first row down by its row count.</summary>
        public object Insert()
        {
            // Every column of these rows moves, where Excel, for a range narrower than whole rows,
            // shifts only that range's cells.
            sheet.InsertRows(Row1, RowCount);
            return true;
        }

        public void Dispose() { }
    }

    public class Font
    {
        public object Size { get; set; }
        public object Bold { get; set; }
    }

    public class Interior
    {
        public object Color { get; set; }
    }
}
