/*
 * Tests 엑셀객체생성기 and its two engines, built-in NPOI and the one reporting itself as Microsoft
 * Excel, through the same interface: engine choice from the settings file and the registered I사용자,
 * saving DataTables as xlsx, xls, csv, html and XML and reading them back with open and
 * ToDataTable, row insertion, sheet selection, numbered duplicate headers, error, boolean and
 * formula cells, and HTML and CSV parsing. The constructor deletes the settings file and registers
 * a non-server user so every test starts on the default engine.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Talrafen.Contracts.Excel;
using Talrafen.Util.Excel;
using Xunit;
using static Talrafen.Util.Tests.테스트환경;

namespace Talrafen.Util.Tests
{
	public class 엑셀Tests : IDisposable
	{
		public 엑셀Tests()
		{
			설정(null);
			사용자등록(false);
		}

		public void Dispose() => 설정(null);

		/// <summary>
		/// The memo holds a comma, quotes and a newline, and the second row has a null date, so CSV
		/// quoting and empty cells get exercised.
		/// </summary>
		static DataTable 주문표(string 이름 = "주문")
		{
			var 표 = new DataTable(이름);
			표.Columns.Add("이름");
			표.Columns.Add("수량", typeof(int));
			표.Columns.Add("메모");
			표.Columns.Add("주문일", typeof(DateTime));
			표.Rows.Add("사과", 3, "빨간, \"맛있는\"", new DateTime(2026, 12, 1));
			표.Rows.Add("배", 10, "경비실\n맡겨주세요", null);
			return 표;
		}

		static string[] 열이름(DataTable 표) => 표.Columns.Cast<DataColumn>().Select(열 => 열.ColumnName).ToArray();

		/// <summary>
		/// The built-in engine is the default; the MicrosoftExcel setting is honoured only when the
		/// user is not running at the server.
		/// </summary>
		[Theory]
		[InlineData(null, false, "내장엑셀 NPOI")]
		[InlineData("엑셀엔진=MicrosoftExcel", false, "Microsoft Excel")]
		[InlineData("엑셀엔진=MicrosoftExcel", true, "내장엑셀 NPOI")]
		public void createExcel_설정과_사용자로_엔진을_고른다(string 설정내용, bool 서버에서실행, string 제품명)
		{
			설정(설정내용);
			사용자등록(서버에서실행);

			Assert.Equal(제품명, new 엑셀객체생성기().createExcel().getProductName());
		}

		[Fact]
		public void createExcel_엔진을_직접_고른다()
		{
			var 생성기 = new 엑셀객체생성기();
			var 엑셀 = 생성기.createExcel(엑셀엔진.MicrosoftExcel);

			Assert.Equal("Microsoft Excel", 엑셀.getProductName());
			Assert.Equal("2016", 엑셀.getVersion());
			Assert.Equal("내장엑셀 NPOI", 생성기.createExcel(엑셀엔진.내장엑셀).getProductName());
		}

		[Theory]
		[InlineData(엑셀엔진.내장엑셀, ".xlsx")]
		[InlineData(엑셀엔진.내장엑셀, ".xls")]
		[InlineData(엑셀엔진.내장엑셀, ".csv")]
		[InlineData(엑셀엔진.내장엑셀, ".html")]
		[InlineData(엑셀엔진.MicrosoftExcel, ".xlsx")]
		[InlineData(엑셀엔진.MicrosoftExcel, ".xls")]
		[InlineData(엑셀엔진.MicrosoftExcel, ".csv")]
		[InlineData(엑셀엔진.MicrosoftExcel, ".html")]
		public void saveDataTable_저장한_표를_open으로_다시_읽는다(엑셀엔진 엔진, string 확장자)
		{
			var 엑셀 = new 엑셀객체생성기().createExcel(엔진);
			var 진행 = new List<int>();
			bool 끝 = false;
			// Progress is expected to start at 10 and end at 100 with the done flag set.
			엑셀.진행상황갱신 += (진행률, 메시지, 완료여부) => { 진행.Add(진행률); 끝 = 완료여부; };
			string 경로 = 임시파일(확장자);

			엑셀.saveDataTable(주문표(), 경로, true);
			엑셀.open(경로, 1, 1);
			var 표 = 엑셀.ToDataTable();
			엑셀.close();

			Assert.Equal(10, 진행.First());
			Assert.Equal(100, 진행.Last());
			Assert.True(끝);
			Assert.Equal(new[] { "이름", "수량", "메모", "주문일" }, 열이름(표));
			Assert.Equal(new object[] { "사과", "3", "빨간, \"맛있는\"" }, 표.Rows[0].ItemArray.Take(3));
			// The date comes back as text whose format depends on the file type, so it is parsed
			// before comparing.
			Assert.Equal(new DateTime(2026, 12, 1), DateTime.Parse((string)표.Rows[0][3]));
			// CsvFileReader joins the lines of a quoted field with \r\n; .xlsx keeps \n.
			Assert.Equal(new[] { "배", "10", "경비실\n맡겨주세요" }, 표.Rows[1].ItemArray.Take(3).Select(값 => ((string)값).Replace("\r\n", "\n")));
			// The null date must not drop or shorten the second row.
			Assert.Equal(2, 표.Rows.Count);
		}

		[Fact]
		public void MicrosoftExcel_XML_스프레드시트로_저장한다()
		{
			var 엑셀 = new 엑셀객체생성기().createExcel(엑셀엔진.MicrosoftExcel);
			string 경로 = 임시파일(".xml");

			엑셀.saveDataTable(주문표(), 경로, true);

			XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
			var 시트 = XDocument.Load(경로).Root.Element(ss + "Worksheet");
			var 행 = 시트.Element(ss + "Table").Elements(ss + "Row").ToList();
			// Row 0 is the header, so row 1, cell 1 is the first quantity, written with the Number
			// type.
			var 수량 = 행[1].Elements(ss + "Cell").ElementAt(1).Element(ss + "Data");
			Assert.Equal("주문", (string)시트.Attribute(ss + "Name"));
			Assert.Equal(3, 행.Count);
			Assert.Equal("Number", (string)수량.Attribute(ss + "Type"));
			Assert.Equal("3", 수량.Value);
		}

		[Theory]
		[InlineData(엑셀엔진.내장엑셀)]
		[InlineData(엑셀엔진.MicrosoftExcel)]
		public void saveDataTable_지원되지_않는_확장자를_거부한다(엑셀엔진 엔진)
		{
			var 엑셀 = new 엑셀객체생성기().createExcel(엔진);
			var 진행 = new List<string>();
			엑셀.진행상황갱신 += (진행률, 메시지, 완료여부) => 진행.Add($"{진행률} {메시지} {완료여부}");

			// ThrowsAny accepts any exception type; before throwing, progress is reported at 0
			// with the same message and done set to true.
			var 오류 = Assert.ThrowsAny<Exception>(() => 엑셀.saveDataTable(주문표(), 임시파일(".txt"), true));

			Assert.Equal(".txt는 지원되지 않는 파일형식입니다.", 오류.Message);
			Assert.Equal("0 .txt는 지원되지 않는 파일형식입니다. True", 진행.Last());
		}

		[Theory]
		[InlineData(엑셀엔진.내장엑셀, ".xlsx")]
		[InlineData(엑셀엔진.MicrosoftExcel, ".xls")]
		public void insertExcelRow_행을_끼우고_아래를_민다(엑셀엔진 엔진, string 확장자)
		{
			var 엑셀 = new 엑셀객체생성기().createExcel(엔진);
			string 경로 = 임시파일(확장자);
			엑셀.saveDataTable(주문표(), 경로, true);

			// Row 2 sits between the header and the first data row, so the inserted text becomes
			// the first data row and the old rows move down.
			엑셀.insertExcelRow(경로, 2, "중간 제목");
			엑셀.open(경로, 1, 1);
			var 표 = 엑셀.ToDataTable();

			Assert.Equal("이름", 열이름(표)[0]);
			Assert.Equal(new[] { "중간 제목", "사과", "배" }, 표.Rows.Cast<DataRow>().Select(행 => 행[0]));
		}

		[Fact]
		public void open_시트를_이름과_번호로_고른다()
		{
			var 엑셀 = new 엑셀객체생성기().createExcel(엑셀엔진.내장엑셀);
			string 경로 = 임시파일(".xlsx");
			var 둘째 = 주문표("둘째");
			둘째.Rows[0][0] = "포도";
			// Each table becomes a sheet named after it; with false no header row is written, so
			// row 1 holds the data.
			엑셀.saveDataTable(new[] { 주문표("첫째"), 둘째 }, 경로, false);

			엑셀.open(경로, "둘째", 1);
			Assert.Equal(new[] { "첫째", "둘째" }, 엑셀.worksheetNames);
			// 값배열 is indexed [row, column] from 1, and numbers come back as double.
			Assert.Equal("포도", 엑셀.값배열[1, 1]);
			Assert.Equal(3d, 엑셀.값배열[1, 2]);

			엑셀.open(경로, 2, 1);
			Assert.Equal("포도", 엑셀.ToDataTable().Columns[0].ColumnName);

			엑셀.open(경로, "없는시트", 1);
			// An unknown sheet name falls back to the first sheet, whose first cell is "사과".
			Assert.Equal("사과", 엑셀.값배열[1, 1]);
		}

		[Fact]
		public void MicrosoftExcel_스트림에서_읽고_중복_제목에_번호를_붙인다()
		{
			var 엑셀 = new 엑셀객체생성기().createExcel(엑셀엔진.MicrosoftExcel);
			var 원본 = 주문표();
			// Headers are written from Caption, so two columns read back as "이름", and the second
			// is numbered "이름(1)".
			원본.Columns["메모"].Caption = "이름";
			string 경로 = 임시파일(".xlsx");
			엑셀.saveDataTable(원본, 경로, true);

			using (var 스트림 = new MemoryStream(File.ReadAllBytes(경로)))
				엑셀.open(스트림, "주문", 1);
			var 표 = 엑셀.ToDataTable();

			Assert.Equal(new[] { "이름", "수량", "이름(1)", "주문일" }, 열이름(표));
			Assert.Equal("사과", 표.Rows[0][0]);
		}

		[Theory]
		[InlineData(엑셀엔진.내장엑셀)]
		[InlineData(엑셀엔진.MicrosoftExcel)]
		public void open_오류_셀은_NA로_논리와_수식_결과는_값으로_읽는다(엑셀엔진 엔진)
		{
			string 경로 = 임시파일(".xlsx");
			// The sheet is built with NPOI directly to get an #N/A error, a boolean and a formula
			// cell.
			var 통합문서 = new XSSFWorkbook();
			var 행 = 통합문서.CreateSheet("Sheet1").CreateRow(0);
			행.CreateCell(0).SetCellValue("값");
			행.CreateCell(1).SetCellErrorValue(FormulaError.NA.Code);
			행.CreateCell(2).SetCellValue(true);
			행.CreateCell(3).SetCellFormula("SUM(3,1000)");
			// Evaluating stores the formula result 1003 in the file, so a reader can return it
			// without evaluating.
			통합문서.GetCreationHelper().CreateFormulaEvaluator().EvaluateAll();
			using (var 파일 = File.Create(경로))
				통합문서.Write(파일);

			var 엑셀 = new 엑셀객체생성기().createExcel(엔진);
			엑셀.open(경로, 1, 1);

			// The error cell reads as the text "#N/A", the boolean stays bool, and the formula
			// gives its cached double.
			Assert.Equal(new object[] { "#N/A", true, 1003d }, new[] { 엑셀.값배열[1, 2], 엑셀.값배열[1, 3], 엑셀.값배열[1, 4] });
		}

		[Fact]
		public void MicrosoftExcel_행_없는_표를_저장하고_한_칸_시트를_읽는다()
		{
			var 엑셀 = new 엑셀객체생성기().createExcel(엑셀엔진.MicrosoftExcel);
			var 빈표 = new DataTable("주문");
			빈표.Columns.Add("이름");
			string 경로 = 임시파일(".xlsx");

			// A table with no rows, saved with and without a header, must not throw; with a header
			// the sheet is one cell.
			엑셀.saveDataTable(빈표, 임시파일(".xlsx"), false);
			엑셀.saveDataTable(빈표, 경로, true);
			엑셀.open(경로, 1, 1);
			var 표 = 엑셀.ToDataTable();

			Assert.Equal("이름", 엑셀.값배열[1, 1]);
			Assert.Equal(new[] { "이름" }, 열이름(표));
			Assert.Empty(표.Rows);
		}

		[Theory]
		[InlineData("", 1)]
		[InlineData("<p>◎생성시각 2026-12-13</p>", 7)]
		public void open_HTML_표를_읽는다(string 머리말, int 제목행)
		{
			string 경로 = 임시파일(".html");
			File.WriteAllText(경로, "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\"></head><body>" + 머리말
				+ "<table><thead><tr><th>이름</th><th>이름</th></tr></thead>"
				+ "<tbody><tr><td>사과<br>빨강</td><td>3</td><td>넘침</td></tr><tr><td>배</td></tr></tbody></table></body></html>", Encoding.UTF8);
			var 엑셀 = new 엑셀객체생성기().createExcel(엑셀엔진.내장엑셀);

			엑셀.open(경로, 1, 제목행);
			var 표 = 엑셀.ToDataTable();

			// Repeated th headers are numbered, <br> becomes \r\n, an overflow cell is dropped and
			// a short row is padded with "".
			Assert.Equal(new[] { "이름", "이름(1)" }, 열이름(표));
			Assert.Equal(new object[] { "사과\r\n빨강", "3" }, 표.Rows[0].ItemArray);
			Assert.Equal(new object[] { "배", "" }, 표.Rows[1].ItemArray);
		}

		[Fact]
		public void open_CSV_구분자를_찾고_따옴표와_줄바꿈을_읽는다()
		{
			// The semicolon is found as delimiter; a quoted field keeps its newline and doubled
			// quotes, a quoted ';' stays in the value and ";;" yields an empty field.
			var 내용 = "이름;메모;수량\n사과;\"첫줄\n둘째 \"\"줄\"\"\";3\n\"배;큰\";;10\n";
			var 엑셀 = new 엑셀객체생성기().createExcel(엑셀엔진.내장엑셀);

			using (var 스트림 = new MemoryStream(Encoding.UTF8.GetBytes(내용)))
				엑셀.open(스트림, 1, 1);
			var 표 = 엑셀.ToDataTable();

			Assert.Equal(new[] { "이름", "메모", "수량" }, 열이름(표));
			// The quoted line break comes back as \r\n and each doubled quote as one quote.
			Assert.Equal(new object[] { "사과", "첫줄\r\n둘째 \"줄\"", "3" }, 표.Rows[0].ItemArray);
			Assert.Equal(new object[] { "배;큰", "", "10" }, 표.Rows[1].ItemArray);

			// A quote left open at the end of the file keeps the rest of the line.
			using (var 스트림 = new MemoryStream(Encoding.UTF8.GetBytes("이름,메모\n배,\"경비실에")))
				엑셀.open(스트림, 1, 1);

			Assert.Equal(new object[] { "배", "경비실에" }, 엑셀.ToDataTable().Rows[0].ItemArray);
		}

		[Fact]
		public void open_읽을_수_없는_파일과_제목행_없는_변환을_거부한다()
		{
			string 경로 = 임시파일(".txt");
			File.WriteAllText(경로, "한 줄\n둘째 줄\n");
			var 엑셀 = new 엑셀객체생성기().createExcel(엑셀엔진.내장엑셀);

			// Text that is no supported format cannot be opened.
			Assert.Equal("엑셀 파일을 열 수 없습니다!", Assert.Throws<ApplicationException>(() => 엑셀.open(경로)).Message);

			File.WriteAllText(경로, "a,b\n1,2\n");
			// The same file as comma text opens, but without sheet and header arguments the header
			// row is 0, which ToDataTable rejects.
			엑셀.open(경로);
			Assert.Equal("제목행이 올바르게 지정되지 않았습니다. (제목행:0)", Assert.Throws<ApplicationException>(() => 엑셀.ToDataTable()).Message);
		}
	}
}
