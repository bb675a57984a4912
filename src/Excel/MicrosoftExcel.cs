/*
 * Implements IExcel by driving the Excel application through NetOffice COM automation. The xls
 * property creates one Application lazily, checks its version and records the product name and
 * version in static fields; opening, saving and row insertion all go through it. Opening loads a
 * workbook read-only and caches the sheet names. Each sheet selection copies the used range into
 * 값배열, and ToDataTable rereads the selected sheet, using 제목행 as its header row. saveDataTable
 * builds a new workbook from DataTables, saves it in the format given by the extension and reports
 * progress through 진행상황갱신.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using Talrafen.Contracts.Excel;
using Talrafen.Util;

namespace Talrafen.Util.Excel
{
    /// <summary>
    /// Each instance owns its own Excel application, workbook and worksheet. tProductName and
    /// tVersion are static, so they hold whatever the most recent read of xls on any instance
    /// recorded.
    /// </summary>
    class MicrosoftExcel : IExcel
    {
        object xlsLock = new object();
        static string tProductName;
        static string tVersion;

        private NetOffice.ExcelApi.Workbook wb;
        private NetOffice.ExcelApi.Worksheet ws;
        private int rowCount;
        private int colCount;
        /// <summary>
        /// 1-based row of the used-range array that ToDataTable turns into column names; it stays 0
        /// until an open overload that takes it is called, and ToDataTable refuses values below 1.
        /// </summary>
        private int 제목행;

        public MicrosoftExcel()
        {
            // Reading xls starts Excel and checks its version right away, so construction throws
            // ApplicationException when Excel cannot be started or reports a version below 11.
            var xlsTest = xls;
            제목행 = 0;
            HTML인코딩 = Encoding.Default;
        }

        /// <summary>
        /// This is the only path shown outside error recovery that quits Excel and deletes temp
        /// files; close() only releases the workbook and sheet.
        /// </summary>
        ~MicrosoftExcel()
        {
            DisposeExplicit();
        }

        public string getProductName()
        {
            return tProductName;
        }

        public string getVersion()
        {
            return tVersion;
        }

        public string[] worksheetNames { get; private set; }
        /// <summary>
        /// Set by selectSheet, indexed from 1 and relative to the used range's top-left cell, and
        /// null when the used range is empty.
        /// </summary>
        public object[,] 값배열 { get; private set; }
        public Encoding HTML인코딩 { get; set; }
        /// <summary>
        /// Temp copies made by open(Stream) stay on disk while Excel may still hold them open, and
        /// are deleted only by DisposeExplicit.
        /// </summary>
        private List<string> tempFileNames = new List<string>();

        private NetOffice.ExcelApi.Application xlsInstance;
        private NetOffice.ExcelApi.Application xls
        {
            get
            {
                try
                {
                    // Any failure to create the COM object becomes this single
                    // ApplicationException, and the original exception is not kept.
                    initExcelInstanceIfNeeded();
                }
                catch
                {
                    throw new ApplicationException("엑셀이 설치되어 있지 않거나 구동시킬 수 없습니다.\r\nExcel 2003 이상 버전이 설치되어 있어야 합니다.");
                }

                double val = 0;
                try
                {
                    tProductName = xlsInstance.Value;
                    double.TryParse(xlsInstance.Version, out val);
                }
                catch
                {
                    // If reading the existing instance fails, it is disposed and recreated once; a
                    // second failure propagates to the caller.
                    DisposeExplicit();
                    initExcelInstanceIfNeeded();
                    tProductName = xlsInstance.Value;
                    double.TryParse(xlsInstance.Version, out val);
                }

                // The version is parsed as a number: "15.0" gives 2013 and exactly 16 gives 2016,
                // while a failed parse leaves val at 0 and lands in the too-old branch.
                if (val < 11)
                {
                    DisposeExplicit();
                    xlsInstance = null;
                    throw new ApplicationException("구버전의 엑셀이 설치되어 있습니다.\r\nExcel 2003 이상 버전이 설치되어 있어야 합니다.");
                }
                else if (val < 12)
                {
                    tVersion = "2003";
                }
                else if (val < 14)
                {
                    tVersion = "2007";
                }
                else if (val < 15)
                {
                    tVersion = "2010";
                }
                else if (val < 16)
                {
                    tVersion = "2013";
                }
                else if (val == 16)
                {
                    tVersion = "2016";
                }
                else
                {
                    // Values not matched above, such as 16.5 or 17, are kept as a number with one
                    // decimal, for example "17.0".
                    tVersion = val.ToString("0.0");
                }
                return xlsInstance;
            }
        }

        private void initExcelInstanceIfNeeded()
        {
            // The outer null check avoids taking the lock once the instance exists, and the inner
            // one stops two threads on the same instance from both creating it.
            if (xlsInstance == null)
            {
                lock (xlsLock)
                {
                    if (xlsInstance == null)
                    {
                        xlsInstance = new NetOffice.ExcelApi.Application();
                        // Turning off alerts keeps Excel from showing prompts that would block
                        // automation.
                        xlsInstance.DisplayAlerts = false;
                        Console.WriteLine("엑셀 개체 초기화 완료!");
                    }
                }
            }
        }

        private void DisposeExplicit()
        {
            if (xlsInstance != null)
            {
                try
                {
                    // Errors from Quit or Dispose are swallowed so that temp file deletion and
                    // collection still run.
                    xlsInstance.Quit();
                    xlsInstance.Dispose();
                }
                catch { }
                xlsInstance = null;
            }

            // The list is not cleared, so later calls try the same names again, and their failures
            // are ignored.
            foreach (var fileName in tempFileNames)
            {
                try
                {
                    System.IO.File.Delete(fileName);
                }
                catch { }
            }

            GC.GetTotalMemory(false);
            // Collecting again after WaitForPendingFinalizers also reclaims COM wrappers that were
            // finalized by the first pass.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.GetTotalMemory(true);
        }

        /// <summary>
        /// 파일스트림을 통해서 엑셀파일을 연다
        /// </summary>
        public void open(Stream 파일스트림)
        {
            // Workbooks.Open takes a path, so the stream is copied from position 0 into a temp
            // file. The name is recorded before the copy so that DisposeExplicit deletes it even
            // if the copy fails.
            var tempfile = @file.GetTempFileName(".tmp");
            tempFileNames.Add(tempfile);
            using (var file = File.Create(tempfile))
            {
                파일스트림.Seek(0, SeekOrigin.Begin);
                파일스트림.CopyTo(file);
            }
            open(tempfile);
        }

        /// <summary>
        /// 파일스트림을 통해서 엑셀파일을 연다
        /// </summary>
        public void open(System.IO.Stream 파일스트림, string 시트이름, int 제목행)
        {
            open(파일스트림);
            selectSheet(시트이름);
            this.제목행 = 제목행;
        }

        /// <summary>
        /// 파일스트림을 통해서 엑셀파일을 연다
        /// </summary>
        public void open(System.IO.Stream 파일스트림, int 시트인덱스, int 제목행)
        {
            open(파일스트림);
            selectSheet(시트인덱스);
            this.제목행 = 제목행;
        }

        /// <summary>
        /// 엑셀 파일을 연다
        /// </summary>
        public void open(string 파일이름)
        {
            // The third argument opens the workbook read-only.
            wb = xls.Workbooks.Open(파일이름, Type.Missing, true);

            List<string> wsName = new List<string>();
            // Worksheets is 1-based, hence i + 1; ws ends on the last sheet until selectSheet(1)
            // replaces it.
            for (int i = 0; i < wb.Worksheets.Count; i++)
            {
                ws = (NetOffice.ExcelApi.Worksheet)wb.Worksheets[i + 1];
                wsName.Add(ws.Name);
            }

            worksheetNames = wsName.ToArray();

            selectSheet(1);
        }

        /// <summary>
        /// 엑셀 파일을 연다
        /// </summary>
        public void open(string 파일이름, string 시트이름, int 제목행)
        {
            // open already selected sheet 1, so an unknown sheet name leaves sheet 1 and its 값배열
            // in place, because selectSheet ignores the -1 index.
            open(파일이름);
            selectSheet(시트이름);
            this.제목행 = 제목행;
        }

        /// <summary>
        /// 엑셀 파일을 연다
        /// </summary>
        public void open(string 파일이름, int 시트인덱스, int 제목행)
        {
            open(파일이름);
            selectSheet(시트인덱스);
            this.제목행 = 제목행;
        }

        /// <summary>
        /// Returns the 1-based index that Worksheets expects, or -1 when no name matches exactly,
        /// case included.
        /// </summary>
        int getSheetIndexByName(string 시트이름)
        {
            for (int i = 0; i < worksheetNames.Length; i++)
                if (worksheetNames[i].ToString() == 시트이름)
                    return i + 1;
            return -1;

        }

        public void selectSheet(string 시트이름)
        {
            int 시트인덱스 = getSheetIndexByName(시트이름);
            selectSheet(시트인덱스);

        }
        public void selectSheet(int sheetIndex)
        {
            // Indexes below 1 keep the current sheet and 값배열; indexes above the sheet count are
            // not checked here and go straight to the COM call.
            if (sheetIndex < 1) return;

            ws = (NetOffice.ExcelApi.Worksheet)wb.Worksheets[sheetIndex];

            NetOffice.ExcelApi.Range usedRange = ws.UsedRange;
            // Range.Value on a block returns an array based at 1 whatever the sheet position, so
            // used range C3:D4 becomes [1..2, 1..2].
            값배열 = 배열로(usedRange.Value);
            // 값중에 에러가 들어 있는 셀은 에러타입의 Value값을 제거한다
            try
            {
                // For an empty sheet 값배열 is null, so GetLowerBound throws and the empty catch
                // skips the pass. Each int listed in 엑셀에러값 becomes the same text "#N/A", whichever
                // error it was.
                for (int row = 값배열.GetLowerBound(0); row <= 값배열.GetUpperBound(0); row++)
                {
                    for (int col = 값배열.GetLowerBound(1); col <= 값배열.GetUpperBound(1); col++)
                    {
                        if (값배열[row, col] is int && 엑셀데이터타입정의.엑셀에러값.Contains((int)값배열[row, col]))
                        {
                            값배열[row, col] = "#N/A";
                        }
                    }
                }
            }
            catch { }
            // For an empty sheet the used range is A1, so both counts are 1 even though 값배열 is
            // null.
            rowCount = ws.UsedRange.Cells.Rows.Count;
            colCount = ws.UsedRange.Cells.Columns.Count;
            usedRange.Dispose();
        }

        /// <summary>
        /// Range.Value of a single cell is the value itself, not an array; it becomes a 1×1 array.
        /// </summary>
        static object[,] 배열로(object 값)
        {
            // An empty single cell stays null, and a multi-cell array passes through unchanged.
            if (값 == null || 값 is object[,]) return (object[,])값;
            // Lower bounds of 1 match the arrays Excel returns, so callers can index either kind
            // the same way.
            var 배열 = (object[,])Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
            배열[1, 1] = 값;
            return 배열;
        }

        /// <summary>
        /// Workbook과 Worksheet를 Close시킨다
        /// </summary>
        public void close()
        {
            // Only the workbook is closed; the Excel application stays running for the next open
            // or save.
            if (ws != null)
            {
                try
                {
                    ws.Dispose();
                }
                catch { }
                ws = null;
            }
            if (wb != null)
            {
                try
                {
                    wb.Close();
                    wb.Dispose();
                }
                catch { }
                wb = null;
            }
        }

        /// <summary>
        /// char.IsDigit accepts any Unicode decimal digit, not just 0 to 9, and an empty string
        /// returns true.
        /// </summary>
        private bool isDigit(string value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                if (!char.IsDigit(Convert.ToChar(value.Substring(i, 1)))) return false;
            }
            return true;
        }


        /// <summary>
        /// 이미 open()으로 Workbook과 Worksheet가 활성화 되어있는 상태일떄, DataTable로 반환한다
        /// </summary>
        public DataTable ToDataTable()
        {
            if (제목행 < 1)
            {
                throw new ApplicationException(string.Format("제목행이 올바르게 지정되지 않았습니다. (제목행:{0})", 제목행));
            }

            DataTable dt = new DataTable();

            NetOffice.ExcelApi.Range usedRange = ws.UsedRange;
            // Indexes are relative to the used range, so 제목행 = 1 is the first used row, for
            // example sheet row 3 when rows 1 and 2 are blank.
            object[,] data = 배열로(usedRange.Value);
            int maxRow = ws.UsedRange.Cells.Rows.Count;
            int maxColumn = ws.UsedRange.Cells.Columns.Count;

            // Returns null rather than an empty table when the sheet is empty or the header row
            // lies below the data.
            if (data == null || data.GetUpperBound(0) < 제목행)
            {
                return null;
            }

            if (data.GetUpperBound(0) >= 제목행)
            {
                for (int i = data.GetLowerBound(1); i <= data.GetUpperBound(1); i++)
                {
                    if (data[제목행, i] == null) //빈셀일때 빈셀을 하나 추가한다
                    {
                        // ADO.NET gives a column added with an empty name a default name such as
                        // Column1, so several blank headers do not collide.
                        dt.Columns.Add("", typeof(System.String));
                    }
                    else
                    {
                        var colname = data[제목행, i].ToString().Trim();
                        // Duplicate headers get a number: A, A, A become A, A(1), A(2).
                        // DataColumnCollection.Contains ignores case, so a and A also collide.
                        var j = 1; // 중복 컬럼이 있을 경우 이름에 1,2를 붙여서 구분
                        while (dt.Columns.Contains(colname))
                        {
                            colname = string.Format("{0}({1})", data[제목행, i].ToString().Trim(), j);
                            j++;
                        }
                        dt.Columns.Add(colname, typeof(string));
                    }
                }
            }

            int startCol = data.GetLowerBound(1);
            // Every row below the header is added, even an all-empty one. A null cell stays
            // DBNull, and every other value is stored as its ToString() text.
            for (int i = 제목행 + 1; i <= data.GetUpperBound(0); i++)
            {
                DataRow drr = dt.NewRow();
                for (var j = 0; j < maxColumn; j++)
                {
                    if (data[i, startCol + j] != null)
                    {
                        drr[j] = data[i, startCol + j].ToString();
                    }
                }

                dt.Rows.Add(drr);
            }
            usedRange.Dispose();

            return dt;
        }

        /// <summary>
        /// DataTable을 xls파일로 저장시킨다
        /// </summary>
        public void saveDataTable(DataTable table, string 파일경로, bool 열제목사용여부)
        {
            saveDataTable(new DataTable[] { table }, 파일경로, 열제목사용여부);
        }
        public void saveDataTable(DataTable[] tables, string 파일경로, bool 열제목사용여부)
        {
            try
            {
                // The callback gets a percent, a message and a flag that is true only on the final
                // call.
                if (진행상황갱신 != null) 진행상황갱신(10, "엑셀파일 준비 중..", false);

                string ext = Path.GetExtension(파일경로).ToLower();
                XlFileFormat File_Type_Selected = XlFileFormat.xlWorkbookNormal;
                // The extension is lowercased first, so .XLSX also works; an unsupported one
                // throws before Excel is touched.
                switch (ext)
                {
                    case ".xlsx":
                        File_Type_Selected = XlFileFormat.xlOpenXMLWorkbook;
                        break;
                    case ".xls":
                        File_Type_Selected = XlFileFormat.xlWorkbookNormal;
                        break;
                    case ".csv":
                        File_Type_Selected = XlFileFormat.xlCSV;
                        break;
                    case ".xml":
                        File_Type_Selected = XlFileFormat.xlXMLSpreadsheet;
                        break;
                    case ".htm":
                    case ".html":
                        File_Type_Selected = XlFileFormat.xlHtml;
                        break;
                    default:
                        throw new Exception(ext + "는 지원되지 않는 파일형식입니다.");
                }
                // Excel Worksheet 저장

                xls.Visible = false;
                try
                {
                    // If the instance cannot add a workbook, Excel is torn down, recreated and
                    // tried once more.
                    wb = xls.Workbooks.Add();
                }
                catch
                {
                    DisposeExplicit();
                    initExcelInstanceIfNeeded();
                    wb = xls.Workbooks.Add();
                }

                // Sheets are added until there is one per table; surplus default sheets are left
                // blank.
                while (wb.Worksheets.Count < tables.Length)
                {
                    wb.Worksheets.Add();
                }

                for (var i = 0; i < tables.Length; i++)
                {
                    var saveDt = tables[i];
                    ws = (NetOffice.ExcelApi.Worksheet)wb.Worksheets[i + 1];
                    if (!string.IsNullOrWhiteSpace(saveDt.TableName))
                    {
                        // A blank TableName keeps Excel's default sheet name.
                        ws.Name = saveDt.TableName; //시트이름
                    }
                    // The entire column of an entire row covers the whole sheet, so every cell
                    // gets the default size.
                    ws.get_Range("a1").EntireRow.EntireColumn.Font.Size = "10"; //기본 폰트크기

                    //CAPTION을 표시할 경우 
                    int row = 0;
                    if (열제목사용여부)
                    {
                        // Captions go in row 1, and row = 1 then shifts the data block down by
                        // one.
                        for (int Col = 0; Col < saveDt.Columns.Count; Col++)
                        {
                            ws.Cells[1, Col + 1].Value = saveDt.Columns[Col].Caption;
                        }

                        //Column Captions
                        if (saveDt.Columns.Count > 0)
                        {
                            //C~XX까지 표시되어 있다면 잘못된 방식으로 산출한 Column Count 값이다.
                            string endCol = txt.getColumnABC(saveDt.Columns.Count);
                            // endCol is used as the last column of an A1-style address, so the
                            // header fill and bold cover exactly the caption cells.
                            Range captionRange = ws.get_Range("A1", endCol + "1");
                            captionRange.Font.Bold = true;
                            captionRange.Interior.Color = 
                                System.Drawing.Color.FromArgb(220, 230, 241).ToArgb();
                        }

                        row = 1;
                    }

                    //데이터타입별 스타일링
                    for (int j = 0; j < saveDt.Columns.Count; j++)
                    {
                        // Formats are set on whole columns before the data is written, so
                        // non-numeric columns get "@" and values such as 007 stay text.
                        var colABC = txt.getColumnABC(j + 1);
                        if (saveDt.Columns[j].DataType == typeof(System.DateTime))
                        {
                            ws.Columns[$"{colABC}:{colABC}"].NumberFormat = "yyyy-mm-dd";
                        }
                        else if (엑셀데이터타입정의.숫자데이터타입.Contains(saveDt.Columns[j].DataType))
                        {
                            ws.Columns[$"{colABC}:{colABC}"].HorizontalAlignment = XlHAlign.xlHAlignRight;
                        }
                        else
                        {
                            //숫자형식이 아닌 형식은 문자로 출력
                            ws.Columns[$"{colABC}:{colABC}"].NumberFormat = "@";
                        }
                    }

                    // Each table gets an equal share of 0 to 80 in integer steps: with two tables,
                    // table 0 reports 13, 26 and 40, and table 1 reports 53, 66 and 80.
                    if (진행상황갱신 != null) 진행상황갱신?.Invoke(80 * i / tables.Length + 80 / tables.Length / 3, "데이터 처리중..", false);
                    //데이터를 배열에 넣어서 한번에 적용시킨다
                    object[,] dataArr = new object[saveDt.Rows.Count, saveDt.Columns.Count];
                    for (int r = 0; r < saveDt.Rows.Count; r++)
                    {
                        for (int c = 0; c < saveDt.Columns.Count; c++)
                        {
                            var val = saveDt.Rows[r][c];
                            // Image values are skipped and leave their cell empty.
                            if (val is Image)
                            {
                                continue;
                            }
                            //DateTime 형식은 엑셀문서상에서 서식을 yyyy-mm-dd로 지정했을때만 적용된다
                            dataArr[r, c] = val;

                        }
                    }
                    if (진행상황갱신 != null) 진행상황갱신?.Invoke(80 * i / tables.Length + 80 / tables.Length * 2 / 3, "데이터 처리중..", false);

                    // With captions and a table of 5 rows by 3 columns, the block runs from A2 to
                    // C6.
                    Range r1 = ws.Cells[row + 1, 1];
                    // A table with no columns still gets a one-column range, and one with no rows a
                    // one-row range, so both corners are valid cells.
                    Range r2 = ws.Cells[row + (saveDt.Rows.Count != 0 ? saveDt.Rows.Count : 1), saveDt.Columns.Count != 0 ? saveDt.Columns.Count : 1];
                    Range wsRange = ws.Range(r1, r2);

                    if (진행상황갱신 != null) 진행상황갱신?.Invoke(80 * i / tables.Length + 80 / tables.Length * 3 / 3, "데이터 처리중..", false);
                    // One Value2 assignment writes the whole block instead of one COM call per
                    // cell. A table with no rows has no block to write.
                    if (saveDt.Rows.Count > 0) wsRange.Value2 = dataArr;
                }

                // ws is the last sheet written, so only that sheet is auto-fitted and widened.
                Range usedRange = ws.UsedRange;
                usedRange.Columns.AutoFit();
                foreach (Range column in usedRange.Columns)
                {
                    // Auto-fit widths get 1 of padding and are capped at 30: 12 becomes 13, 29.5
                    // becomes 30.5 and then 30, and 45 becomes 30.
                    if ((double)column.ColumnWidth < 30) column.ColumnWidth = (double)column.ColumnWidth + 1;
                    if ((double)column.ColumnWidth > 30) column.ColumnWidth = 30;
                }
                if (진행상황갱신 != null) 진행상황갱신?.Invoke(80, "저장 중..", false);
                // An existing file is deleted first so that SaveAs never meets a file in the way;
                // a failed delete goes to the catch below.
                if (File.Exists(파일경로))
                {
                    File.Delete(파일경로);
                }
                // These two settings stop Excel from prompting about conversion or compatibility,
                // for example when saving in the older .xls format.
                wb.DoNotPromptForConvert = true;
                wb.CheckCompatibility = false;
                wb.SaveAs(파일경로, File_Type_Selected, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange);

                if (진행상황갱신 != null) 진행상황갱신?.Invoke(100, "엑셀저장 완료", true);
            }
            catch (Exception ex)
            {
                // On failure the callback gets percent 0, the exception text and the final flag
                // before the exception is rethrown.
                if (진행상황갱신 != null) 진행상황갱신?.Invoke(0, ex.Message, true);
                throw ex;
            }
            finally
            {
                // The workbook is closed unsaved on success and failure alike, while the Excel
                // application keeps running.
                if (wb != null) wb.Close(false);
                wb = null;
            }
        }

        /// <summary>
        /// Opens the file for editing and inserts a row at 행번호 on the first sheet, pushing existing
        /// rows down. It writes the text in 20-point bold into column A and saves in place, and the
        /// finally block closes the workbook either way.
        /// </summary>
        public void insertExcelRow(string 파일경로, int 행번호, string 문자열값)
        {
            try
            {
                xls.Visible = false;
                wb = xls.Workbooks.Open(파일경로);
                ws = (NetOffice.ExcelApi.Worksheet)wb.Worksheets[1];
                ws.Rows[행번호].Insert();
                ws.Rows[행번호].Font.Size = 20;
                ws.Rows[행번호].Font.Bold = true;
                ws.Cells[행번호, 1].Value = 문자열값;
                wb.Save();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (wb != null) wb.Close(false);
                wb = null;
            }
        }

        /// <summary>
        /// Raised by saveDataTable only: 100 with the final flag on success, and 0 with the
        /// exception message on failure.
        /// </summary>
        public event 엑셀진행상황갱신Handler 진행상황갱신;


    }

}
