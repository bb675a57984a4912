/*
 * Converts between display text and values: comma-grouped numbers, amounts and counts with Korean
 * unit suffixes, padded date strings, spreadsheet column letters and key=value settings text. The
 * parsing helpers catch their own exceptions and return 0, so unreadable input looks the same as a
 * real zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Talrafen.Util
{
	public static class txt
	{
		public static string get콤마숫자(long 숫자)
		{
			try
			{
				// The format always keeps one digit, so 0 gives "0" and 1234567 gives "1,234,567"
				// under a culture that groups with commas.
				return string.Format("{0:###,##0}", 숫자);
			}
			catch
			{
				return "0";
			}
		}

		public static int get숫자(string 콤마숫자)
		{
			try
			{
				// Null input throws here and so also gives 0, as does a value outside the int
				// range.
				if (콤마숫자.Trim() == string.Empty) return 0;

				return int.Parse(콤마숫자.Replace(",", ""));
			}
			catch
			{
				return 0;
			}
		}

		public static bool is숫자(string s)
		{
			float output;
			return float.TryParse(s, out output);
		}

		public static double get실수(string 실수string)
		{
			try
			{
				return double.Parse(실수string.Replace("원", "").Replace(",", ""));
			}
			catch
			{
				return 0d;
			}
		}

		public static int get금액(string 금액string)
		{
			try
			{
				// Math.Floor rounds toward negative infinity, so "1,234.9원" gives 1234 and "-1.5"
				// gives -2.
				return (int)Math.Floor(double.Parse(금액string.Replace("원", "").Replace(",", "")));
			}
			catch
			{
				return 0;
			}
		}

		public static int get수량(string 수량string)
		{
			try
			{
				return (int)Math.Floor(double.Parse(수량string.Replace("개", "").Replace(",", "")));
			}
			catch
			{
				return 0;
			}
		}

		public static string get00Format(int doubleDigit)
		{
			// Only 0 to 9 are padded, while negatives and larger numbers come back unchanged.
			if (doubleDigit >= 0 && doubleDigit <= 9)
			{
				return "0" + doubleDigit.ToString();
			}
			else
			{
				return doubleDigit.ToString();
			}
		}

		public static string getDBformat(DateTime date)
		{
			return date.Year.ToString() + "-" + get00Format(date.Month) + "-" + get00Format(date.Day) + " " +
					get00Format(date.Hour) + ":" + get00Format(date.Minute) + ":" + get00Format(date.Second);
		}

		public static string getyyMMdd(DateTime date)
		{
			// Years count from 2000, so 2025 gives "25", and a year before 2000 gives a negative
			// field such as "-01".
			return String.Format("{0:00}", date.Year - 2000) + String.Format("{0:00}", date.Month) + String.Format("{0:00}", date.Day);
		}
		
		public static string getyyyyMMddhhmmss(DateTime date)
		{
			return String.Format("{0:0000}", date.Year) + String.Format("{0:00}", date.Month) + String.Format("{0:00}", date.Day)
				+ String.Format("{0:00}", date.Hour) + String.Format("{0:00}", date.Minute) + String.Format("{0:00}", date.Second);
		}

		/// <summary>
		/// 엑셀 열을 알파벳으로 보여주기 위함
		/// </summary>
		/// <param name="column"></param>
		/// <returns></returns>
		public static string getColumnABC(int column)
		{
			// Columns are numbered from 1 and turned into a zero-based index. Tracing 28: the
			// index is 27, and 27/26 = 1 gives "A" while 27%26+1 = 2 gives "B", so the result is
			// "AB". Likewise 27 gives "AA" and 703 gives "AAA". Zero or less returns the index as
			// text, so 0 gives "-1".
			column -= 1;

			if (column >= 0 && column < 26)
			{
				return ((char)(65 + column)).ToString();
			}
			else if (column > 25)
			{
				return getColumnABC((column / 26)) + getColumnABC((column % 26) + 1); ;
			}
			else
			{
				return column.ToString();
			}
		}

		public static Dictionary<string,string> parse설정문자열(string 설정문자열)
		{
			Dictionary<string, string> 설정옵션들 = new Dictionary<string, string>();
			
			if (!string.IsNullOrWhiteSpace(설정문자열))
			{
				char[] 행구분자 = new char[] { '\r', '\n' };
				// Each non-empty line is split at its first "=" only, so values may contain "=". A line
				// without "=" is skipped, and a repeated name keeps its last value.
				string[] lines = 설정문자열.Split(행구분자, StringSplitOptions.RemoveEmptyEntries);

				char[] 열구분자 = new char[] { '=' };

				설정옵션들 = lines
						.Where(line => !string.IsNullOrWhiteSpace(line))
						.Select(line => line.Split(열구분자, 2))
						.Where(parts => parts.Length == 2)
						.GroupBy(parts => parts[0])
						.ToDictionary(group => group.Key, group => group.Last()[1]);
			}

			return 설정옵션들;
		}


		/// <summary>
		/// 설문테스트1 -> 1
		/// 설ea문t2테1 -> 12
		/// 가나다1라 -> 1
		///  10 sdf4656    sdf345    33 ff-> 10465634533
		/// </summary>
		/// <param name="숫자문자섞인것"></param>
		/// <returns></returns>
		public static string get숫자만(string 숫자문자섞인것)
		{
			// The split drops every character that is neither a digit nor a dot, so "v1.2a3" gives
			// "1.23". Null input throws.
			return string.Join("", Regex.Split(숫자문자섞인것, @"[^.\d]")).Trim();
		}

		public static string 특수문자제거(string 문자열)
		{
			if (문자열 == null) return null;
			// Hangul syllables from 가 to 힣 are kept along with ASCII letters and digits, while
			// spaces and lone jamo are removed.
			return Regex.Replace(문자열, "[^0-9a-zA-Z가-힣]", "");
		}

		public static string get전화번호형식검사(string 번호)
		{
			// Only digits, spaces, tabs and + - ( ) may appear. Anything else, or empty input,
			// gives "".
			if (!string.IsNullOrEmpty(번호) && Regex.IsMatch(번호, @"^[\-\+\(\)\d\t ]+$"))
				return 번호;

			return "";
		}

		/// <summary>
		/// Keeps the longest prefix whose UTF-8 size fits the limit. For example, "가나다" with 7
		/// bytes gives "가나", since each syllable takes 3 bytes. Each prefix is re-measured from the
		/// start.
		/// </summary>
		public static string truncateByByteLength(this string 문자열, int 최대바이트수)
		{
			return new string(
				문자열.TakeWhile((char c, int i) =>
					Encoding.UTF8.GetByteCount(문자열.Substring(0, i + 1)) <= 최대바이트수).ToArray());
		}
	}
}
