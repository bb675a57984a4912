/*
 * Declares a spreadsheet reader and writer, and a factory that builds one either with its own
 * default engine or for a chosen 엑셀엔진. Long operations report progress through the 진행상황갱신 event,
 * whose handler gets a percentage from 0 to 100, a message, and a flag that is set on the last
 * call.
 */
using System.Data;
using System.IO;
using System.Text;

namespace Talrafen.Contracts.Excel
{
    public enum 엑셀엔진
    {
        MicrosoftExcel,
        내장엑셀,
    }

    /// <summary>
    /// 진행률(0~100), 상태 메시지, 마지막 호출 여부
    /// </summary>
    public delegate void 엑셀진행상황갱신Handler(int 진행률, string 메시지, bool 완료여부);

    public interface IExcel
    {
        string[] worksheetNames { get; }
        object[,] 값배열 { get; }
        Encoding HTML인코딩 { get; set; }

        event 엑셀진행상황갱신Handler 진행상황갱신;

        string getProductName();
        string getVersion();

        void open(string 파일이름);
        void open(string 파일이름, string 시트이름, int 제목행);
        void open(string 파일이름, int 시트인덱스, int 제목행);
        void open(Stream 파일스트림);
        void open(Stream 파일스트림, string 시트이름, int 제목행);
        void open(Stream 파일스트림, int 시트인덱스, int 제목행);
        void selectSheet(string 시트이름);
        void selectSheet(int sheetIndex);
        void close();

        DataTable ToDataTable();
        void saveDataTable(DataTable table, string 파일경로, bool 열제목사용여부);
        void saveDataTable(DataTable[] tables, string 파일경로, bool 열제목사용여부);
        void insertExcelRow(string 파일경로, int 행번호, string 문자열값);
    }

    public interface IExcel생성기
    {
        /// <summary>
        /// Without an argument, the implementation picks the engine.
        /// </summary>
        IExcel createExcel();
        IExcel createExcel(엑셀엔진 엑셀엔진);
    }
}
