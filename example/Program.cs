/*
 * Console entry point. It registers the two services a caller must supply through Dependency, then
 * reads a sheet of INPUT into a DataTable and prints its columns and rows. It then saves the table
 * to OUTPUT, adds a title row for workbook outputs, and writes a completion log to a file and to
 * the registered log store.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Talrafen.Contracts.Data.DataManagers;
using Talrafen.Contracts.Security;
using Talrafen.Util.Excel;

namespace Talrafen.Util.Example
{
	/// <summary>
	/// 라이브러리의 시작 예제: 호출측이 할 일(현재 사용자, 로그 저장소 등록)을 하고, INPUT을 읽어 OUTPUT으로 저장한다.
	/// </summary>
	static class Program
	{
		class 사용자 : I사용자
		{
			public bool IsRunningAtServer { get { return false; } }
		}

		class 콘솔로그저장소 : I로그저장소
		{
			public void insert로그(string 화면경로, string 내용, string 추가정보1, string 추가정보2, string 추가정보3)
			{
				Console.WriteLine($"로그저장소: [{화면경로}] {내용} / {추가정보1} / {추가정보2} / {추가정보3}");
			}
		}

		static int Main(string[] args)
		{
			// Exit codes are 2 for missing arguments, 1 for any exception inside the try, and 0 on
			// success.
			if (args.Length < 2)
			{
				Console.WriteLine("사용법: Example.exe INPUT OUTPUT   (INPUT: xls, xlsx, HTML 표, CSV / OUTPUT: xlsx, xls, csv, html)");
				return 2;
			}
			// Dependency.Resolve throws ApplicationException for a type with no registration, so
			// both registrations happen before any library call; 사용자 reports that it is not
			// running at a server.
			Dependency.Register<I사용자>(() => new 사용자());
			Dependency.Register<I로그저장소>(() => new 콘솔로그저장소());
			try
			{
				var 엑셀 = new 엑셀객체생성기().createExcel();
				Console.WriteLine($"엔진: {엑셀.getProductName()} {엑셀.getVersion()}");

				엑셀.open(args[0], 1, 1);
				Console.WriteLine("시트: " + string.Join(", ", 엑셀.worksheetNames));
				DataTable 표 = 엑셀.ToDataTable();
				// The DataTable is taken before close; the same 엑셀 object is then reused for
				// saving and for inserting the row.
				엑셀.close();
				Console.WriteLine("열: " + string.Join(" | ", 표.Columns.Cast<DataColumn>().Select(열 => 열.ColumnName)));
				foreach (DataRow 행 in 표.Rows)
					Console.WriteLine("행: " + string.Join(" | ", 행.ItemArray));

				// Subscribed only after reading, so any progress raised by open or ToDataTable is
				// not printed.
				엑셀.진행상황갱신 += (진행률, 메시지, 완료여부) => Console.WriteLine($"진행: {진행률}% {메시지}{(완료여부 ? " (끝)" : "")}");
				엑셀.saveDataTable(표, args[1], true);

				// ToLower makes the check case-insensitive, so "OUT.XLSX" also gets the inserted
				// row; csv and html outputs skip it.
				string 확장자 = Path.GetExtension(args[1]).ToLower();
				if (확장자 == ".xls" || 확장자 == ".xlsx")
				{
					엑셀.insertExcelRow(args[1], 1, "Talrafen.Util 예제: " + Path.GetFileName(args[0]));
					Console.WriteLine("제목행 삽입: " + args[1]);
				}

				logWriter.writeLogToFile("Example.Main", "변환 완료", args[0], args[1], null);
				logWriter.writeLogToDB("Example.Main", "변환 완료", args[0], args[1], null);
				return 0;
			}
			catch (Exception ex)
			{
				Console.WriteLine("오류: " + ex.Message);
				return 1;
			}
		}
	}
}
