/*
 * Wraps an NPOI workbook behind IExcel. open loads a stream as a native workbook; if that fails,
 * it parses the stream as HTML table markup or as CSV into a new single-sheet workbook, then
 * records the sheet names and selects sheet 1. selectSheet trims trailing empty rows and copies
 * the chosen sheet into a 1-based object array, which ToDataTable turns into string columns using
 * the stored title row. saveDataTable builds a new workbook from DataTables and writes it as CSV,
 * xlsx, xls or HTML according to the file extension. insertExcelRow reopens a file, shifts rows
 * down and writes in a bold text row. The wb, ws and 제목행 fields are shared state, so open must
 * come before selectSheet and ToDataTable, and both saving and row insertion leave wb null.
 */
using NPOI.HSSF.UserModel;
using NPOI.POIFS.FileSystem;
using NPOI.SS.Converter;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Talrafen.Contracts.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace Talrafen.Util.Excel
{
    class 내장엑셀NPOI : IExcel
    {
        /// <summary>
        /// Current workbook; null before open, after close, and after saveDataTable or
        /// insertExcelRow finishes.
        /// </summary>
        IWorkbook wb = null;
        ISheet ws = null;
        /// <summary>
        /// 1-based title row number into 값배열, set only by the open overloads that take it;
        /// ToDataTable rejects values below 1.
        /// </summary>
        int 제목행;
        public string[] worksheetNames { get; private set; }
        /// <summary>
        /// Values of the selected sheet with both dimensions starting at 1: NPOI row i, cell j is
        /// stored at [i+1, j+1]; null until a sheet has been selected.
        /// </summary>
        public object[,] 값배열 { get; private set; }
        /// <summary>
        /// Encoding for the first read of HTML input; open switches it to UTF-8 when the markup
        /// declares that charset, and the change persists for later opens on this instance.
        /// </summary>
        public Encoding HTML인코딩 { get; set; }

        /// <summary>
        /// Raised only on the save path with a percentage, a message and a done flag: 10 at start,
        /// per-table steps up to 80, then 100 on success or 0 with the error message on failure.
        /// </summary>
        public event 엑셀진행상황갱신Handler 진행상황갱신;

        public 내장엑셀NPOI()
        {
            HTML인코딩 = Encoding.Default;
        }
        public string getProductName() { return "내장엑셀 NPOI"; }
        /// <summary>
        /// Reports the version of the loaded NPOI assembly rather than a fixed string.
        /// </summary>
        public string getVersion() { return typeof(NPOI.CoreProperties).Assembly.GetName().Version.ToString(); }


        #region open, close
        public void open(string 파일이름)
        {
            // FileShare.ReadWrite lets the file be read while another process has it open for
            // writing; the file stream is disposed once open(Stream) returns.
            using (FileStream fs = File.Open(파일이름, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                this.open(fs);
        }
        public void open(string 파일이름, string 시트이름, int 제목행)
        {
            // The sheet is selected before 제목행 is stored, so the value array does not depend on
            // it; an unknown name or out-of-range index keeps sheet 1, which open already
            // selected.
            this.open(파일이름);
            this.selectSheet(시트이름);
            this.제목행 = 제목행;
        }
        public void open(string 파일이름, int 시트인덱스, int 제목행)
        {
            this.open(파일이름);
            this.selectSheet(시트인덱스);
            this.제목행 = 제목행;
        }
        public void open(Stream 파일스트림, string 시트이름, int 제목행)
        {
            this.open(파일스트림);
            this.selectSheet(시트이름);
            this.제목행 = 제목행;
        }
        public void open(Stream 파일스트림, int 시트인덱스, int 제목행)
        {
            this.open(파일스트림);
            this.selectSheet(시트인덱스);
            this.제목행 = 제목행;               
        }
        /// <summary>
        /// Tries a native workbook, then HTML, then CSV, and each stage runs only if the previous
        /// one left wb null. The stream must be seekable, because every fallback rewinds it.
        /// </summary>
        public void open(Stream 파일스트림)
        {
            StreamReader sr = null;
            CsvFileReader csvReader = null;
            try
            {
                List<string> laWorksheetList = new List<string>();

                // open excel 2007 first
                try
                {
                    // An empty stream yields a blank .xls workbook with one sheet instead of an
                    // error.
                    if (파일스트림.Length == 0)
                    {
                        this.wb = new HSSFWorkbook();
                        this.ws = this.wb.CreateSheet("Sheet1");
                    }
                    else
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // CopyTo starts at the source's current position, so this first
                            // attempt reads from wherever the caller left the stream.
                            파일스트림.CopyTo(ms);
                            ms.Seek(0, SeekOrigin.Begin);

                            this.wb = WorkbookFactory.Create(ms);    
                        }                        
                    }
                }
                catch
                {
                    try
                    {
                        // The first attempt consumed the stream, so it is rewound for a second try
                        // through an NPOIFSFileSystem wrapper; if that also fails, wb is reset to
                        // null so the HTML stage runs.
                        파일스트림.Seek(0, SeekOrigin.Begin);
                        using (MemoryStream ms = new MemoryStream())
                        {
                            파일스트림.CopyTo(ms);
                            ms.Seek(0, SeekOrigin.Begin);
                            this.wb = WorkbookFactory.Create(new NPOIFSFileSystem(ms));
                        }                        
                    }
                    catch { this.wb = null; }
                }

                // try to open html
                if (this.wb == null)
                {
                    try
                    {
                        파일스트림.Seek(0, SeekOrigin.Begin);

                        // detectEncodingMarks is true, so a byte order mark in the content
                        // overrides HTML인코딩.
                        sr = new StreamReader(파일스트림, this.HTML인코딩, true);
                        string lsHtml = sr.ReadToEnd();
                        파일스트림.Seek(0, SeekOrigin.Begin);

                        // Only text whose trimmed start is an html or DOCTYPE html tag is treated
                        // as HTML; anything else leaves wb null so CSV is tried next.
                        if (lsHtml.Trim().StartsWith("<html", StringComparison.CurrentCultureIgnoreCase) || lsHtml.Trim().StartsWith("<!DOCTYPE html", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // create workbook
                            this.wb = new HSSFWorkbook();
                            this.ws = this.wb.CreateSheet("Sheet1");

                            // check html encoding
                            if (lsHtml.IndexOf("charset=UTF-8", StringComparison.CurrentCultureIgnoreCase) > 0 && this.HTML인코딩 != Encoding.UTF8)
                            {
                                this.HTML인코딩 = Encoding.UTF8;
                                // When the markup declares UTF-8 but another encoding was used,
                                // the whole stream is reread as UTF-8 and rewound again.
                                sr = new StreamReader(파일스트림, this.HTML인코딩, true);
                                lsHtml = sr.ReadToEnd();
                                파일스트림.Seek(0, SeekOrigin.Begin);
                            }

                            // Inserts the missing </tr> where a cell end runs straight into the
                            // next row start, so each row is closed before the table is parsed.
                            lsHtml = lsHtml.Replace("</td><tr>", "</td></tr><tr>");
                            // Column names of the parsed table become the header row and each data
                            // row becomes one sheet row, all written as text.
                            DataTable loDT = webtxt.HtmlToTable(lsHtml);
                            int lnStartRowIndex = 0;
                            // Content containing the ◎생성시각 marker gets its header at row index 6,
                            // leaving rows 0 to 5 empty; otherwise the header goes at row 0.
                            if (lsHtml.Contains("◎생성시각")) { lnStartRowIndex = 6; }
                            IRow loRow = ws.CreateRow(lnStartRowIndex);                            

                            // create header
                            for (int j = 0; j < loDT.Columns.Count; j++)
                                loRow.CreateCell(j).SetCellValue(loDT.Columns[j].ColumnName);
                            
                            // fill cells
                            for (int i = 0; i < loDT.Rows.Count; i++)
                            {
                                DataRow toDataRow = loDT.Rows[i];
                                loRow = ws.CreateRow(lnStartRowIndex + 1 + i);
                                for (int j = 0; j < loDT.Columns.Count; j++)
                                {
                                    ICell loCell = loRow.CreateCell(j);
                                    // DBNull is not null, so it takes the ToString branch, which
                                    // also yields an empty string.
                                    if (toDataRow[j] == null)
                                        loCell.SetCellValue("");
                                    else
                                        loCell.SetCellValue(toDataRow[j].ToString());
                                }
                            }
                        }
                    }
                    catch { this.wb = null; }
                }

                // try to open csv
                if (this.wb == null)
                {
                    try
                    {
                        csvReader = new CsvFileReader(파일스트림);
                        List<CsvRow> lstRows = new List<CsvRow>();
                        // A new CsvRow is allocated after each successful read so every list entry
                        // is a distinct object; without that, every entry would be the same row.
                        CsvRow loCsvRow = new CsvRow();
                        while (csvReader.ReadRow(loCsvRow))
                        {
                            lstRows.Add(loCsvRow);
                            loCsvRow = new CsvRow();
                        }

                        // Input with no rows, or where no row has more than one field, is
                        // rejected; for example, a text file with one field per line fails here,
                        // and the swallowed exception leads to the final error.
                        if (lstRows.Count <= 0)
                            throw new System.ApplicationException();
                        if (lstRows.Max(x => x.Count) <= 1)
                            throw new System.ApplicationException();
                        // Any row wider than 255 fields selects the XSSF (xlsx) format instead of
                        // .xls; for example, a 300-field row gives an XSSFWorkbook.
                        if (lstRows.Max(x => x.Count) > 255)
                            this.wb = new XSSFWorkbook(); // excel 2007+
                        else
                            this.wb = new HSSFWorkbook(); // excel 2003

                        this.ws = this.wb.CreateSheet("Sheet1");

                        // fill cells
                        for (int i = 0; i < lstRows.Count; i++)
                        {
                            CsvRow tsRow = lstRows[i];
                            IRow loRow = ws.CreateRow(i);
                            // Rows keep their own field counts, so ragged CSV produces ragged
                            // sheet rows; null fields become empty strings.
                            for (int j = 0; j < tsRow.Count; j++)
                                loRow.CreateCell(j).SetCellValue(tsRow[j] ?? string.Empty);
                        }
                    }
                    catch { this.wb = null; }
                }

                // throw exception
                if (this.wb == null)
                    throw new System.ApplicationException("엑셀 파일을 열 수 없습니다!");

                // get worksheet names
                for (int i = 0; i < this.wb.NumberOfSheets; i++)
                {                    
                    // This loop leaves ws on the last sheet, but selectSheet(1) below replaces it.
                    this.ws = this.wb.GetSheetAt(i);
                    laWorksheetList.Add(this.ws.SheetName);
                }
                this.worksheetNames = laWorksheetList.ToArray();

                // select first sheet
                this.selectSheet(1);
            }
            catch (System.Exception ex) { throw ex; }
            finally
            {
                // Disposing the StreamReader also closes the stream it wraps, which is the
                // caller's stream; this happens whenever the HTML stage created a reader.
                if (sr != null) { sr.Dispose(); }
                if (csvReader != null) { csvReader.Dispose(); }
            }
        }
        #endregion


        #region selectSheet, fitToValidArea
        /// <summary>
        /// Compares names exactly and case-sensitively, then selects the first match by its 1-based
        /// index; an unknown name changes nothing.
        /// </summary>
        public void selectSheet(string 시트이름)
        {
            // 이런 일은 없지만, 혹시나..
            for (int i = 0; i < this.worksheetNames.Length; i++)
            {
                if (this.worksheetNames[i] == 시트이름)
                {
                    this.selectSheet(i + 1);
                    break;
                }
            }
        }
        /// <summary>
        /// Takes a 1-based index; a missing workbook or an index outside 1..NumberOfSheets is
        /// ignored, and the previous selection and values are kept.
        /// </summary>
        public void selectSheet(int sheetIndex)
        {
            if (this.wb == null || sheetIndex < 1 || sheetIndex > this.wb.NumberOfSheets) { return; }
            this.ws = this.wb.GetSheetAt(sheetIndex - 1);
            // Trailing empty rows are removed from the in-memory sheet first, so LastRowNum, and
            // with it the array height, ends at the last row with content.
            this.fitToValidArea();

            // LastRowNum is 0 for both a one-row sheet and an empty one, so only the absence of
            // row 0 marks the sheet as empty and yields a 0×0 array.
            if (this.ws.LastRowNum == 0 && this.ws.GetRow(0) == null) { this.값배열 = new object[0, 0]; return; }
            int maxColumns = 0;
            foreach (IRow row in this.ws)
            {
                // LastCellNum is one past the last cell index, so maxColumns is a column count; a
                // row whose last cell is at index 4 gives 5.
                if (row.LastCellNum > maxColumns)
                    maxColumns = row.LastCellNum;
            }

            // fill values
            this.값배열 = (object[,])Array.CreateInstance(typeof(object), new int[] { this.ws.LastRowNum + 1, maxColumns }, new int[] { 1, 1 });
            // The array has lower bound 1 in both dimensions and holds LastRowNum+1 rows by
            // maxColumns columns; cell B3 (row 2, cell 1) lands at [3,2].
            for (int i = 0; i <= this.ws.LastRowNum; i++)
            {
                IRow loRow = this.ws.GetRow(i);
                // Missing rows and cells leave null entries in the array.
                if (loRow == null) { continue; }

                for (int j = 0; j <= loRow.LastCellNum; j++)
                {
                    ICell loCell = loRow.GetCell(j);
                    if (loCell == null) { continue; }

                    switch (loCell.CellType)
                    {
                        case CellType.Formula:
                            // A numeric cached result is read as a number. StringCellValue throws
                            // when the cached result is neither a number nor a string, and those
                            // cells are stored as "#N/A".
                            try { this.값배열[i + 1, j + 1] = loCell.CachedFormulaResultType == CellType.Numeric ? (object)loCell.NumericCellValue : loCell.StringCellValue; }
                            catch { this.값배열[i + 1, j + 1] = "#N/A"; } // 수식 오류
                            break;
                        case CellType.Error:
                            // Every error cell becomes the same #N/A text, whatever its actual
                            // error.
                            this.값배열[i + 1, j + 1] = "#N/A";
                            break;
                        case CellType.Numeric:
                            // Numeric cells with a date format come back as DateTime; all other
                            // numeric cells come back as double.
                            if (DateUtil.IsCellDateFormatted(loCell))
                                this.값배열[i + 1, j + 1] = loCell.DateCellValue;
                            else
                                this.값배열[i + 1, j + 1] = loCell.NumericCellValue;
                            break;
                        case CellType.Boolean:
                            this.값배열[i + 1, j + 1] = loCell.BooleanCellValue;
                            break;
                        default:
                            // String and blank cell types fall through to this branch.
                            this.값배열[i + 1, j + 1] = loCell.StringCellValue;
                            break; // 정상적으로 처리되지 않는 경우
                    }
                }
            }
        }
        /// <summary>
        /// Removes rows from the bottom of the selected sheet while the last row has no non-empty
        /// string, numeric, formula or boolean cell. Removing a row lowers LastRowNum, so each pass
        /// checks the new last row. Row 0 is never removed, because the loop stops once LastRowNum
        /// reaches 0.
        /// </summary>
        private void fitToValidArea()
        {
            bool lbValidRowExists = false;
            while (!lbValidRowExists && this.ws.LastRowNum > 0)
            {
                IRow loCheckingRow = this.ws.GetRow(this.ws.LastRowNum);
                if (loCheckingRow != null)
                {
                    foreach (ICell loCell in loCheckingRow)
                    {
                        if (loCell != null)
                        {
                            // A string cell counts only if its text is non-empty; blank and error
                            // cells never count, so a row holding only those is trimmed.
                            if (loCell.CellType == CellType.String && !string.IsNullOrEmpty(loCell.StringCellValue))
                            {
                                lbValidRowExists = true;
                                break;
                            }
                            else if (loCell.CellType == CellType.Numeric || loCell.CellType == CellType.Formula || loCell.CellType == CellType.Boolean)
                            {
                                lbValidRowExists = true;
                                break;
                            }
                        }
                    }
                }

                if (!lbValidRowExists)
                    this.ws.RemoveRow(loCheckingRow);
            }
        }
        /// <summary>
        /// Only drops the workbook references; worksheetNames and 값배열 keep their last values.
        /// </summary>
        public void close()
        {
            this.ws = null;
            this.wb = null;
        }
        #endregion


        #region 엑셀 <-> DataTable
        /// <summary>
        /// Builds an all-string table from 값배열. The title row supplies the column names and every
        /// later row becomes a data row, so rows above the title are skipped.
        /// </summary>
        public DataTable ToDataTable()
        {
            if (this.제목행 < 1)
                throw new ApplicationException(string.Format("제목행이 올바르게 지정되지 않았습니다. (제목행:{0})", 제목행));

            DataTable loDT = new DataTable();

            // Example: with 제목행 3 and a 10-row array, row 3 names the columns and rows 4 to 10
            // become seven data rows; with a 2-row array the method returns null.
            if (this.값배열 == null || this.값배열.GetUpperBound(0) < this.제목행) { return null; } // 내용이 없는 경우

            // 컬럼 구하기
            int start, end;
            start = this.값배열.GetLowerBound(1);
            end = this.값배열.GetUpperBound(1);

            // 제목행에 컬럼 생성
            if (this.값배열.GetUpperBound(0) >= this.제목행)
            {
                for (int i = start; i <= end; i++)
                {
                    // A null title cell adds a column with an empty name, which
                    // DataColumnCollection names Column1, Column2 and so on; a repeated non-empty
                    // title throws DuplicateNameException.
                    if (this.값배열[this.제목행, i] == null)
                        loDT.Columns.Add("", typeof(string));
                    else
                        loDT.Columns.Add(this.값배열[this.제목행, i].ToString(), typeof(string));
                }
            }

            // 컬럼 개수 구하기
            int columns = end - start + 1;

            // 제목행 다음부터 데이터 꽉 채우기
            for (int i = this.제목행 + 1; i <= this.값배열.GetUpperBound(0); i++)
            {
                DataRow loRow = loDT.NewRow();
                for (int j = 0; j < columns; j++)
                {
                    // Values go through ToString, so numbers and dates take the current culture's
                    // format, and null cells stay DBNull.
                    if (this.값배열[i, start + j] != null)
                        loRow[j] = this.값배열[i, start + j].ToString();
                }
                loDT.Rows.Add(loRow);
            }

            return loDT;
        }
        public void saveDataTable(DataTable table, string 파일경로, bool 열제목사용여부)
        {
            this.saveDataTable(new DataTable[] { table }, 파일경로, 열제목사용여부);
        }
        /// <summary>
        /// Chooses the format from the lower-cased extension. CSV writes only the first table; xlsx
        /// and xls write one sheet per table; htm and html build an .xls workbook and convert it.
        /// Any other extension throws, and that error is reported like any other failure.
        /// </summary>
        public void saveDataTable(DataTable[] tables, string 파일경로, bool 열제목사용여부)
        {
            try
            {
                if (tables == null || tables.Length == 0)
                    throw new ApplicationException("엑셀저장 할 데이터가 없습니다.");
                if (string.IsNullOrEmpty(파일경로))
                    throw new ApplicationException("엑셀저장 할 파일경로가 지정되지 않았습니다.");

                if (this.진행상황갱신 != null)
                    this.진행상황갱신(10, "엑셀파일 준비 중..", false);

                string extension = Path.GetExtension(파일경로).ToLower();
                // FileMode.Create truncates an existing file before anything is written.
                using (FileStream fs = new FileStream(파일경로, FileMode.Create))
                {
                    switch (extension)
                    {
                        case ".csv":
                            this.saveDataTableToCsv(fs, tables[0], 열제목사용여부);
                            break;
                        case ".xlsx":
                            // Assigning a new workbook replaces any workbook opened earlier; the
                            // finally block then empties and drops it.
                            this.wb = new XSSFWorkbook();
                            this.FillWorksheetsFromDataTable(tables, 열제목사용여부);
                            this.wb.Write(fs);
                            break;
                        case ".xls":
                            this.wb = new HSSFWorkbook();
                            this.FillWorksheetsFromDataTable(tables, 열제목사용여부);
                            this.wb.Write(fs);
                            break;
                        case ".htm":
                        case ".html":
                            this.wb = new HSSFWorkbook();
                            this.FillWorksheetsFromDataTable(tables, 열제목사용여부);

                            // The converter is given an HSSFWorkbook, which is why the HTML path
                            // builds its sheets in .xls form; row numbers are written and column
                            // headers are not.
                            ExcelToHtmlConverter lpExcelToHtml = new ExcelToHtmlConverter();
                            lpExcelToHtml.OutputColumnHeaders = false;
                            lpExcelToHtml.OutputHiddenColumns = true;
                            lpExcelToHtml.OutputHiddenRows = true;
                            lpExcelToHtml.OutputLeadingSpacesAsNonBreaking = false;
                            lpExcelToHtml.OutputRowNumbers = true;
                            lpExcelToHtml.UseDivsToSpan = true;

                            lpExcelToHtml.ProcessWorkbook((HSSFWorkbook)this.wb);
                            lpExcelToHtml.Document.Save(fs);
                            break;
                        case ".xml":
                        default:
                            throw new Exception(extension + "는 지원되지 않는 파일형식입니다.");
                    }
                }

                if (this.진행상황갱신 != null)
                    this.진행상황갱신(100, "엑셀저장 완료", true);
            }
            catch (Exception x)
            {
                if (this.진행상황갱신 != null)
                    this.진행상황갱신(0, x.Message, true);
                throw x;
            }
            finally
            {
                // Runs on success and on failure alike, removing every sheet before dropping the
                // workbook.
                if (this.wb != null)
                {
                    this.ClearWorkbook(this.wb);
                    this.wb = null;
                }
            }
        }
        /// <summary>
        /// Removes sheets from the highest index down, so the indices still to be removed stay
        /// valid as sheets disappear.
        /// </summary>
        private void ClearWorkbook(IWorkbook workbook)
        {
            for (int i = (workbook).NumberOfSheets - 1; i >= 0; i--)
                this.wb.RemoveSheetAt(i);
        }
        /// <summary>
        /// Empties wb, then writes each table to its own sheet: an optional bold, grey-filled
        /// header row of captions, a default style per column chosen by data type, cell values
        /// chosen by runtime type, and clamped auto widths. The caller must assign wb first.
        /// </summary>
        private void FillWorksheetsFromDataTable(DataTable[] tables, bool 열제목사용여부)
        {
            if (this.wb == null) { throw new ApplicationException("엑셀개체가 초기화되지 않았습니다!"); }

            ClearWorkbook(wb);
            for (int start = 0; start < tables.Length; start++)
            {
                DataTable model = tables[start];
                string sheetname;
                // Tables without a name are named by position: Sheet1, Sheet2 and so on.
                if (!string.IsNullOrWhiteSpace(model.TableName))
                    sheetname = model.TableName;
                else
                    sheetname = string.Format("Sheet{0}", start + 1);

                this.ws = this.wb.CreateSheet(sheetname);
                
                int rowstart = 0;
                #region 컬럼명, 열 서식
                // 컬럼명
                if (열제목사용여부)
                {
                    // 컬럼명
                    IRow headerRow = this.ws.CreateRow(0);

                    // 스타일 설정
                    ICellStyle style = this.wb.CreateCellStyle();
                    // One style object is shared by every header cell of this sheet.
                    IFont font = this.wb.CreateFont();
                    font.Boldweight = 700;
                    style.SetFont(font);

                    // 22 is an indexed palette colour, filled solid as the foreground colour.
                    style.FillForegroundColor = 22; //회색
                    style.FillPattern = FillPattern.SolidForeground;

                    for (int thet = 0; thet < model.Columns.Count; thet++)
                    {
                        ICell cell = headerRow.CreateCell(thet);
                        // Caption equals the column name unless a caption was set explicitly.
                        cell.SetCellValue(model.Columns[thet].Caption);
                        cell.CellStyle = style;
                    }

                    rowstart += 1;
                }

                // 열 서식
                for (int i = 0; i < model.Columns.Count; i++)
                {
                    // DateTime columns get a yyyy-mm-dd format, types in 숫자데이터타입 are right aligned
                    // with the default format, and all other columns get the text format @.
                    IDataFormat dataFormat = this.wb.CreateDataFormat();

                    ICellStyle columnStyle = this.wb.CreateCellStyle();
                    
                    if (model.Columns[i].DataType == typeof(DateTime))
                        columnStyle.DataFormat = dataFormat.GetFormat("yyyy-mm-dd");
                    else if (엑셀데이터타입정의.숫자데이터타입.Contains(model.Columns[i].DataType))
                        columnStyle.Alignment = HorizontalAlignment.Right;
                    else
                        columnStyle.DataFormat = dataFormat.GetFormat("@");

                    this.ws.SetDefaultColumnStyle(i, columnStyle);
                }
                
                // 내용
                if (this.진행상황갱신 != null)
                    this.진행상황갱신((80 * start / tables.Length) + (80 / tables.Length / 3), "데이터 처리중..", false);
                #endregion

                // 행 데이터 입력
                for (int i = 0; i < model.Rows.Count; i++)
                {
                    IRow row = this.ws.CreateRow(rowstart + i);
                    for (int j = 0; j < model.Columns.Count; j++)
                    {
                        ICell cell = row.CreateCell(j);
                        // Each cell takes its column's default style, so the date, number or text
                        // format applies to the value written into it.
                        cell.CellStyle = this.ws.GetColumnStyle(j);

                        // DBNull is not null, so it reaches the final branch and is written as its
                        // ToString, an empty string.
                        object value = model.Rows[i][j];
                        if (value != null && !(value is System.Drawing.Image)) // excel에 image 객체 넣으면 error남
                        {
                            if (value is string)
                                cell.SetCellValue((string)value);
                            else if (value is int || value is long || value is decimal || value is float || value is double)
                                cell.SetCellValue(Double.Parse(value.ToString()));
                            else if (value is DateTime)
                                cell.SetCellValue((DateTime)value);
                            else if (value is DateTime?)
                                cell.SetCellValue(((DateTime?)value).Value);
                            else
                                cell.SetCellValue(value.ToString());
                        }
                    }
                }


                // 자동 열 너비 조절
                try
                {
                    for (int i = 0; i < model.Columns.Count; i++)
                    {
                        // Widths are in 1/256 of a character: an autosized 3000 becomes 3500,
                        // anything above 8500 is capped at 8500, and 8000 to 8500 stays as
                        // measured; a failure stops sizing for the remaining columns.
                        this.ws.AutoSizeColumn(i);
                        int width = this.ws.GetColumnWidth(i);
                        if (width < 8000) { this.ws.SetColumnWidth(i, width + 500); } // 아스키코트나 고괄호 등의 글자폭 문제 해결
                        if (width > 8500) { this.ws.SetColumnWidth(i, 8500); } // 아스키코트나 고괄호 등의 글자폭 문제 해결
                    }
                }
                catch { }

                // Each table gets an 80/n share of progress, with integer division; with 2 tables,
                // the second table reports 40 + 13 = 53 before its rows and 40 + 26 = 66 here.
                if (this.진행상황갱신 != null)
                    this.진행상황갱신((80 * start / tables.Length) + (80 / tables.Length * 2 / 3), "데이터 처리중..", false);
            }

            // All sheets are filled; 80 is reported before the caller writes the workbook to the
            // file.
            if (this.진행상황갱신 != null)
                this.진행상황갱신(80, "저장 중..", false);
        }
        /// <summary>
        /// Writes an optional header of column captions, then one CSV row per DataRow, turning each
        /// value into text.
        /// </summary>
        private void saveDataTableToCsv(FileStream fs, DataTable dataTable, bool 열제목사용여부)
        {
            using (CsvFileWriter writer = new CsvFileWriter(fs))
            {
                if (열제목사용여부)
                {
                    CsvRow header = new CsvRow();
                    for (int i = 0; i < dataTable.Columns.Count; i++)
                        header.Add(dataTable.Columns[i].Caption);
                    writer.WriteRow(header);
                }

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    CsvRow rowToExport = new CsvRow();
                    for (int j = 0; j < dataTable.Columns.Count; j++)
                    {
                        object value = dataTable.Rows[i][j];
                        string 출력값 = null;

                        // DBNull fails the null test and is written as its ToString, an empty
                        // string. Numbers pass through double without grouping, so decimal 1.50
                        // gives 1.5 and int 42 gives 42; dates use yyyy-MM-dd HH:mm:ss.
                        if (value == null || value is System.Drawing.Image) // excel에 image 객체 넣으면 error남
                            출력값 = string.Empty;
                        else if (value is string)
                            출력값 = (string)value;
                        else if (value is int || value is long || value is decimal || value is float || value is double)
                            출력값 = Double.Parse(value.ToString()).ToString("0.####################");
                        else if (value is DateTime)
                            출력값 = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
                        else if (value is DateTime?)
                            출력값 = ((DateTime?)value).Value.ToString("yyyy-MM-dd HH:mm:ss");
                        else
                            출력값 = value.ToString();
                        
                        // Covers a ToString override that returns null.
                        if (출력값 == null) { 출력값 = string.Empty; }

                        rowToExport.Add(출력값);
                    }
                    writer.WriteRow(rowToExport);
                }
            }
        }
        #endregion


        #region 엑셀셀 추가
        /// <summary>
        /// Opens the file, which selects its first sheet, inserts a row at 1-based 행번호 holding 문자열값
        /// in column A, and writes the workbook back over the same path. Rows from 행번호 down move
        /// one row lower; with 행번호 3, the old row 3 becomes row 4.
        /// </summary>
        public void insertExcelRow(string 파일경로, int 행번호, string 문자열값)
        {
            try
            {
                using (FileStream fs = new FileStream(파일경로, FileMode.Open, FileAccess.Read))
                    this.open(fs);

                // ShiftRows and CreateRow take 0-based indices, hence 행번호 - 1; the shifted block
                // runs to the sheet's last row.
                this.ws.ShiftRows(행번호 - 1, this.ws.LastRowNum, 1);
                IRow loRow = this.ws.CreateRow(행번호 - 1);

                ICellStyle loNewStyle = this.wb.CreateCellStyle();
                IFont loNewFont = this.wb.CreateFont();
                loNewFont.Boldweight = 700;
                // FontHeight is in twentieths of a point, so 500 is 25 points.
                loNewFont.FontHeight = 500;
                loNewStyle.SetFont(loNewFont);

                ICell loNewCell = loRow.CreateCell(0);
                loNewCell.CellStyle = loNewStyle;
                loNewCell.SetCellValue(문자열값);

                // The read stream was closed after open, so the same path can now be recreated and
                // written with the changed workbook.
                using (FileStream fs = new FileStream(파일경로, FileMode.Create, FileAccess.Write))
                    this.wb.Write(fs);
            }
            catch (System.Exception x)
            {
                throw x;
            }
            finally
            {
                if (this.wb != null)
                {
                    this.ClearWorkbook(this.wb);
                    this.wb = null;
                }
            }
        }
        #endregion
    }
}
