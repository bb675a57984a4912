/*
 * Helpers for files on disk: showing a path in Explorer, stripping characters not allowed in file
 * names, finding a file name not yet taken, and building a temp path in a temp folder under the
 * configured base folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Talrafen.Util
{
	public static class file
	{
		public static void 폴더열기(string 파일경로)
		{
			string directory = Path.GetDirectoryName(파일경로);

			// An existing file is shown selected in its folder. An existing folder alone is
			// opened. Otherwise the call throws.
			if (File.Exists(파일경로)) // 파일 있으면 우선 폴더 선택
			{
				string argument = string.Format(@"/select, ""{0}""", 파일경로);
				Process.Start("explorer.exe", argument);
			}
			else if (Directory.Exists(directory))
			{
				Process.Start(directory);
			}
			else
			{
				throw new Exception("'" + directory + "' 폴더가 존재하지 않습니다.");
			}
		}

		public static string MakeValidFileName(string name)
		{
			string invalidChars = Regex.Escape(new string(Path.GetInvalidFileNameChars())) + @"\[\]";
			// The first group drops a trailing run of dots together with invalid characters just
			// before it. The second group drops every other invalid character, square brackets
			// included. For example, "a[1]?.txt." becomes "a1.txt".
			string invalidRegStr = string.Format(@"([{0}]*\.+$)|([{0}]+)", invalidChars);
			return Regex.Replace(name, invalidRegStr, "");
		}

		// name 같으면, name(1), name(2) 만들어 전달
		public static string GetUniqueFileName(string fullPath)
		{
			int count = 1;

			string fileNameOnly = Path.GetFileNameWithoutExtension(fullPath);
			string extension = Path.GetExtension(fullPath);
			string path = Path.GetDirectoryName(fullPath);
			string newFullPath = fullPath;

			// The counter restarts at 1 on each call. With report.xlsx and report(1).xlsx present,
			// the result is report(2).xlsx.
			while (File.Exists(newFullPath))
			{
				string tempFileName = string.Format("{0}({1})", fileNameOnly, count++);
				newFullPath = Path.Combine(path, tempFileName + extension);
			}
			return newFullPath;
		}

		public static string GetTempFileName(string extention = ".tmp")
		{
			// The folder is created when missing. Only a path is returned, and no file is made.
			string path = Path.Combine(new 프로그램환경설정().업체기본폴더, "temp");
			Directory.CreateDirectory(path);
			return Path.Combine(path, Guid.NewGuid().ToString() + extention);
		}

	}
}
