using Talrafen.Contracts.Data.DataManagers;
using System;
using System.IO;

namespace Talrafen.Util
{
	public static class logWriter
	{
		/// <summary>
		/// 화면경로, 로그내용, 추가정보1, 추가정보2, 추가정보3 형태로 로그를 파일로 텍스트를 남김.
		/// 화면경로 : 어떤 폼, 컨트롤에서 발생한 작업인지. (예 1 : Excel.텍스트변경 , 예 2 : 송장조회.조회())
		/// 내용 : 일어난 일 내용 (텍스트)
		/// 추가정보 : 동적 SQL일 경우 해당 SQL 텍스트
		/// </summary>
		/// <param name="화면경로"></param>
		/// <param name="내용"></param>
		/// <param name="추가정보1"></param>
		/// <param name="추가정보2"></param>
		/// <param name="추가정보3"></param>
		public static void writeLogToFile(string 화면경로, string 내용, string 추가정보1, string 추가정보2, string 추가정보3)
		{
			// Logging must never throw into the caller, so all failures are swallowed and the line
			// is lost.
			try
			{
				using (StreamWriter stream = getLogFileStream())
				{
					// Extra fields are written on indented lines only when they hold non-blank
					// text.
					stream.WriteLine("[{0}] [{1}] {2}", DateTime.Now, 화면경로, 내용);
					if (!string.IsNullOrWhiteSpace(추가정보1)) stream.WriteLine("	추가정보1 : " + 추가정보1);
					if (!string.IsNullOrWhiteSpace(추가정보2)) stream.WriteLine("	추가정보2 : " + 추가정보2);
					if (!string.IsNullOrWhiteSpace(추가정보3)) stream.WriteLine("	추가정보3 : " + 추가정보3);
				}
			}
			catch { }
		}

		/// <summary>
		/// 화면경로, 로그내용, 추가정보1, 추가정보2, 추가정보3 형태로 로그를 DB에 남김.
		/// 화면경로 : 어떤 폼, 컨트롤에서 발생한 작업인지. (예 1 : Excel.텍스트변경 , 예 2 : 송장조회.조회())
		/// 내용 : 일어난 일 내용 (텍스트)
		/// </summary>
		/// <param name="화면경로"></param>
		/// <param name="내용"></param>
		/// <param name="추가정보1"></param>
		/// <param name="추가정보2"></param>
		/// <param name="추가정보3"></param>
		public static void writeLogToDB(string 화면경로, string 내용, string 추가정보1, string 추가정보2, string 추가정보3)
		{
			// Resolution or insert failures are swallowed, so a missing log store makes this a
			// no-op.
			try
			{
				I로그저장소 로그저장소 = Dependency.Resolve<I로그저장소>();
				로그저장소.insert로그(화면경로, 내용, 추가정보1, 추가정보2, 추가정보3);
			}
			catch { }
		}

		private static StreamWriter getLogFileStream()
		{
			string 로그폴더 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
			Directory.CreateDirectory(로그폴더);

			// One file per process name per day, for example "App.exe_20240131.txt" under Logs
			// next to the executable.
			string 로그파일경로 = 로그폴더 + "\\" + AppDomain.CurrentDomain.FriendlyName + "_" + DateTime.Today.ToString("yyyyMMdd") + ".txt";

			if (File.Exists(로그파일경로))
				return File.AppendText(로그파일경로);
			else
				return File.CreateText(로그파일경로);
		}
	}
}
