/*
 * Tests the Util helpers: logWriter writing to a per-day file under Logs and to a registered
 * I로그저장소, script compiling and calling a configured method, file naming and temp paths under the
 * 업체기본폴더 setting, timelog, txt number, date and setting-string parsing, webtxt JSON, HTML table,
 * encoding and image helpers, DataTableToList, and the NameValueCollection extensions. Settings go
 * to the program settings file through 설정, and Dispose deletes it after each test.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Talrafen.Contracts.Data.DataManagers;
using Xunit;
using static Talrafen.Util.Tests.테스트환경;

namespace Talrafen.Util.Tests
{
	public class UtilTests : IDisposable
	{
		/// <summary>
		/// xUnit builds and disposes one instance per test, so a settings file written by a test
		/// such as the file naming one is removed before the next.
		/// </summary>
		public void Dispose() => 설정(null);

		class 기록저장소 : I로그저장소
		{
			/// <summary>
			/// Static because the Dependency factory makes a new store on each resolve; the test
			/// reads the last entry.
			/// </summary>
			public static readonly List<string> 기록 = new List<string>();
			public void insert로그(string 화면경로, string 내용, string 추가정보1, string 추가정보2, string 추가정보3)
				=> 기록.Add(string.Join("|", 화면경로, 내용, 추가정보1, 추가정보2, 추가정보3));
		}

		[Fact]
		public void logWriter_Logs_폴더의_하루_파일과_저장소에_남긴다()
		{
			string 내용 = "로그 " + Guid.NewGuid();
			// Expected path: BaseDirectory\Logs\<FriendlyName>_<yyyyMMdd>.txt, one file per day.
			string 로그파일 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs",
				AppDomain.CurrentDomain.FriendlyName + "_" + DateTime.Today.ToString("yyyyMMdd") + ".txt");
			Dependency.Register<I로그저장소>(() => new 기록저장소());

			// Extra infos " " and null are passed to check that blank or missing values add no
			// line.
			logWriter.writeLogToFile("Tests.log", 내용, "SELECT 1", " ", null);
			logWriter.writeLogToDB("Tests.log", 내용, "a", "b", "c");

			// The day file is shared by every run, so the GUID in the content locates this run's
			// entry before the following lines are checked.
			var 줄들 = File.ReadAllLines(로그파일).SkipWhile(줄 => !줄.EndsWith("[Tests.log] " + 내용)).ToArray();
			Assert.Equal(new[] { "	추가정보1 : SELECT 1" }, 줄들.Skip(1).Take(1));
			// After the one 추가정보1 line, the entry either ends the file or the next line is not
			// another extra info line.
			Assert.True(줄들.Length == 2 || !줄들[2].StartsWith("	추가정보"));
			Assert.Equal("Tests.log|" + 내용 + "|a|b|c", 기록저장소.기록.Last());
		}

		[Theory]
		[InlineData("스크립트테스트.실행기", "실행")]
		[InlineData("없는클래스", "없는메소드")]
		public void script_run_설정된_클래스의_메소드를_실행한다(string 클래스명, string 메인메소드)
		{
			// Clears the flag so a value left by the other case cannot satisfy the assertion.
			AppDomain.CurrentDomain.SetData("스크립트", null);
			var 스크립트 = new 프로그램환경설정.스크립트
			{
				코드 = "namespace 스크립트테스트 { public class 실행기 { public void 실행() { System.AppDomain.CurrentDomain.SetData(\"스크립트\", \"실행됨\"); } } }",
				클래스명 = 클래스명,
				메인메소드 = 메인메소드,
			};

			// The script code sets the AppDomain flag when its 실행 runs; both data rows expect the
			// flag to be set afterwards.
			script.run(스크립트);

			Assert.Equal("실행됨", AppDomain.CurrentDomain.GetData("스크립트"));
		}

		[Fact]
		public void file_이름_규칙과_임시파일()
		{
			string 폴더 = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(폴더);
			File.WriteAllText(Path.Combine(폴더, "a.txt"), "");
			File.WriteAllText(Path.Combine(폴더, "a(1).txt"), "");
			설정("업체기본폴더=" + 폴더);

			// "a/b\0[c].." loses the slash, NUL, brackets and trailing dots, leaving "abc".
			Assert.Equal("abc", file.MakeValidFileName("a/b\0[c].."));
			// a.txt and a(1).txt exist, so the next free name is a(2).txt; a name not yet taken
			// comes back unchanged.
			Assert.Equal(Path.Combine(폴더, "a(2).txt"), file.GetUniqueFileName(Path.Combine(폴더, "a.txt")));
			Assert.Equal(Path.Combine(폴더, "b.txt"), file.GetUniqueFileName(Path.Combine(폴더, "b.txt")));
			// Temp files go to a temp folder under 업체기본폴더, which is created, and keep the
			// requested extension.
			string 임시 = file.GetTempFileName(".xlsx");
			Assert.Equal(Path.Combine(폴더, "temp"), Path.GetDirectoryName(임시));
			Assert.True(Directory.Exists(Path.GetDirectoryName(임시)));
			Assert.EndsWith(".xlsx", 임시);
		}

		[Fact]
		public void file_폴더열기_없는_폴더를_거부한다()
		{
			string 폴더 = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

			// The parent folder of the given file does not exist, so a plain Exception quoting
			// that folder is expected.
			var 오류 = Assert.Throws<Exception>(() => file.폴더열기(Path.Combine(폴더, "a.xlsx")));

			Assert.Equal("'" + 폴더 + "' 폴더가 존재하지 않습니다.", 오류.Message);
		}

		[Fact]
		public void timelog_시작과_마지막_로깅을_표시한다()
		{
			var 이전 = DateTime.Now;
			var 로그 = new timelog();
			// Both times start equal; after the 20 ms sleep, log must move only the last-logged
			// time past the start.
			Assert.Equal(로그.측정시작일시, 로그.최종로깅일시);
			System.Threading.Thread.Sleep(20);

			로그.log();

			Assert.True(로그.측정시작일시 >= 이전);
			Assert.True(로그.최종로깅일시 > 로그.측정시작일시);
		}

		[Fact]
		public void txt_숫자와_금액_규칙()
		{
			Assert.Equal(new[] { "1,234,567", "0" }, new[] { txt.get콤마숫자(1234567), txt.get콤마숫자(0) });
			// get숫자 strips commas, and yields 0 for blank, decimal text like "1.5" and null.
			Assert.Equal(new[] { 1234, 0, 0, 0 }, new[] { txt.get숫자("1,234"), txt.get숫자(" "), txt.get숫자("1.5"), txt.get숫자(null) });
			// get금액 drops the fraction, "1,500.7원" → 1500, and gives 0 when no number is present.
			Assert.Equal(new[] { 1500, 0 }, new[] { txt.get금액("1,500.7원"), txt.get금액("무료") });
			Assert.Equal(3, txt.get수량("3개"));
			Assert.Equal(1234.5, txt.get실수("1,234.5원"));
			Assert.True(txt.is숫자("1.5"));
			Assert.False(txt.is숫자("일"));
			Assert.Equal("1.5", txt.get숫자만("1.5kg"));
			Assert.Equal("가a1", txt.특수문자제거("가-a 1!"));
			// A string of digits, spaces, +, parentheses and dashes comes back as is; one with a
			// letter gives "".
			Assert.Equal(new[] { "+82 (10) 1234-5678", "" }, new[] { txt.get전화번호형식검사("+82 (10) 1234-5678"), txt.get전화번호형식검사("010-12a") });
			// A 10-byte limit keeps three characters, as with 3 bytes each (9 bytes); a fourth
			// would make 12.
			Assert.Equal("가나다", "가나다라".truncateByByteLength(10));
		}

		[Fact]
		public void txt_날짜와_열_문자_규칙()
		{
			var 일시 = new DateTime(2024, 1, 31, 9, 5, 7);
			Assert.Equal("2024-01-31 09:05:07", txt.getDBformat(일시));
			Assert.Equal("240131", txt.getyyMMdd(일시));
			Assert.Equal("20240131090507", txt.getyyyyMMddhhmmss(일시));
			Assert.Equal(new[] { "07", "12" }, new[] { txt.get00Format(7), txt.get00Format(12) });
			// Bijective base-26: 27 → AA, 52 → AZ, 702 → ZZ, 703 → AAA; 0 has no letter form and
			// gives "-1".
			Assert.Equal(new[] { "A", "Z", "AA", "AZ", "BA", "ZZ", "AAA", "-1" },
				new[] { 1, 26, 27, 52, 53, 702, 703, 0 }.Select(txt.getColumnABC));
		}

		[Fact]
		public void txt_parse설정문자열_첫_등호에서_나눈다()
		{
			// Each line splits at its first '=' only, so "연결=a=b" keeps "a=b"; blank lines are
			// skipped.
			var 설정들 = txt.parse설정문자열("엑셀엔진=MicrosoftExcel\r\n\r\n연결=a=b\n");

			Assert.Equal(new Dictionary<string, string> { { "엑셀엔진", "MicrosoftExcel" }, { "연결", "a=b" } }, 설정들);
			Assert.Empty(txt.parse설정문자열(" "));
			// '#' lines are ignored and a repeated key keeps its last value.
			Assert.Equal(new Dictionary<string, string> { { "엑셀엔진", "내장엑셀" } }, txt.parse설정문자열("# 주석\n엑셀엔진=MicrosoftExcel\n엑셀엔진=내장엑셀"));
		}

		[Fact]
		public void webtxt_JSON_날짜와_값_읽기()
		{
			var 기준 = new DateTime(2020, 9, 13, 21, 26, 40, DateTimeKind.Utc);
			// The /Date(...)/ form is read as milliseconds with the offset not shifting the
			// result, matching the 10-digit seconds form; ToJsonDateTime10 and 13 write seconds
			// and milliseconds.
			Assert.Equal(기준, webtxt.FromJsonDateTimeString("/Date(1600000000000+0900)/"));
			Assert.Equal(기준, webtxt.FromJsonDateTimeString("1600000000"));
			Assert.Equal("1600000000", 기준.ToJsonDateTime10());
			Assert.Equal("1600000000000", 기준.ToJsonDateTime13());

			// "12.0" → 12, tags and commas are removed before parsing, null → 0, and negatives are
			// kept.
			Assert.Equal(new[] { 12, 1234, 0, -5 }, new[] { webtxt.tryGetInt(JToken.FromObject("12.0")), webtxt.tryGetInt(JToken.FromObject("<b>1,234</b>")), webtxt.tryGetInt(null), webtxt.tryGetInt(JToken.FromObject(-5)) });
			Assert.Equal(new DateTime(2020, 1, 2), webtxt.tryGetDateTime(JToken.FromObject("2020/01/02")));
			Assert.Null(webtxt.tryGetDateTime(JToken.FromObject("언젠가")));
			Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), webtxt.tryGetDateTime("20200102030405"));
			Assert.Equal(new DateTime(2020, 1, 2), webtxt.tryGetDateTime("20200102"));
			Assert.Equal(기준, webtxt.tryGetJsonDateTime(JToken.FromObject("1600000000000")));
			// Tags are stripped but HTML entities such as &amp; are left as they are.
			Assert.Equal("굵게 &amp;", webtxt.tryGetString(JToken.FromObject("<b>굵게</b> &amp;")));
			Assert.Equal("12.5", "가12.5원".ExtractDigits());
		}

		[Fact]
		public void webtxt_HtmlToTable_제목과_행을_읽는다()
		{
			// Empty rows are skipped, the first filled row gives headers with a repeat numbered
			// "a(1)", <br/> becomes \r\n, cells past the header count are dropped and short rows
			// are padded with DBNull.
			var 표 = webtxt.HtmlToTable("<table><tr></tr><tr><th>a</th><th>a</th></tr><tr><td>1<br/>2</td><td>3</td><td>넘침</td></tr><tr></tr><tr><td>4</td></tr></table>");

			Assert.Equal(new[] { "a", "a(1)" }, 표.Columns.Cast<DataColumn>().Select(열 => 열.ColumnName));
			Assert.Equal(new object[] { "1\r\n2", "3" }, 표.Rows[0].ItemArray);
			Assert.Equal(new object[] { "4", DBNull.Value }, 표.Rows[1].ItemArray);
			Assert.Empty(webtxt.HtmlToTable("<p>표 없음</p>").Columns);
		}

		[Fact]
		public void webtxt_인코딩_JSON_판별과_이미지태그()
		{
			// A UTF-8 BOM gives UTF8, FF FE gives Unicode (UTF-16LE), and no BOM falls back to
			// Encoding.Default.
			Assert.Equal(Encoding.UTF8, webtxt.GetFileEncoding(new MemoryStream(new byte[] { 0xef, 0xbb, 0xbf, 0x41 })));
			Assert.Equal(Encoding.Unicode, webtxt.GetFileEncoding(new MemoryStream(new byte[] { 0xff, 0xfe, 0x41, 0 })));
			Assert.Equal(Encoding.Default, webtxt.GetFileEncoding(new MemoryStream(new byte[] { 0x41 })));
			string 경로 = 임시파일(".csv");
			File.WriteAllBytes(경로, new byte[] { 0xef, 0xbb, 0xbf, 0x41 });
			// Another read handle is open with FileShare.Read, so the path overload succeeds only
			// if it opens the file for reading alone.
			using (File.Open(경로, FileMode.Open, FileAccess.Read, FileShare.Read))
				Assert.Equal(Encoding.UTF8, webtxt.GetFileEncoding(경로));
			// Only trimmed text that parses as an object or array counts; broken JSON, key=value
			// text and null do not.
			Assert.Equal(new[] { true, true, false, false, false }, new[] { "{\"a\":1}", " [1] ", "{a:", "a=1", null }.Select(webtxt.IsJson));
			Assert.Equal("", webtxt.get이미지태그(null));
			using (var 이미지 = new Bitmap(1, 1))
				Assert.StartsWith("<img src=\"data:image/gif;base64,", webtxt.get이미지태그(이미지));
		}

		public class 주문행
		{
			public string 이름 { get; set; }
			public int 수량 { get; set; }
			public int? 할인 { get; set; }
			public DateTime 일시 { get; set; }
		}

		[Fact]
		public void datatable_같은_이름의_열을_속성에_옮긴다()
		{
			var 표 = new DataTable();
			표.Columns.Add("이름");
			표.Columns.Add("수량");
			표.Columns.Add("할인");
			표.Columns.Add("일시");
			표.Rows.Add("사과", "3", "", "언젠가");
			표.Rows.Add("배", "2", "5", "2024-01-31");

			// Columns map to properties of the same name: unparseable "언젠가" leaves
			// default(DateTime), and "" gives null for the int? property.
			var 목록 = 표.DataTableToList<주문행>();

			Assert.Equal(("사과", 3, (int?)null, default(DateTime)), (목록[0].이름, 목록[0].수량, 목록[0].할인, 목록[0].일시));
			Assert.Equal(("배", 2, (int?)5, new DateTime(2024, 1, 31)), (목록[1].이름, 목록[1].수량, 목록[1].할인, 목록[1].일시));
		}

		[Fact]
		public void HttpUtilityExtention_값만_인코딩하고_빈_값은_뺀다()
		{
			// Properties with null or empty string values are left out; the rest keep declaration
			// order.
			var 모음 = new { 이름 = "한 글", 빈값 = "", 없음 = (string)null, 수 = 3 }.ToNameValueCollection();

			Assert.Equal(new[] { "이름", "수" }, 모음.AllKeys);
			// Only values are encoded, with lowercase hex and '+' for the space; keys stay as
			// written.
			Assert.Equal("이름=%ed%95%9c+%ea%b8%80&수=3", 모음.ToUrlEncodedString());
		}
	}
}
