/*
 * Turns web data into program values: Unix-style timestamps to and from DateTime, JSON tokens to
 * ints, strings and dates, and HTML tables to DataTables. It also detects stream encodings, builds
 * image data URIs and tests text for JSON. The JToken helpers treat a null token as 0 or null, and
 * the timestamp methods share one epoch field so both directions agree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Text.RegularExpressions;
using System.Drawing;
using Newtonsoft.Json;

namespace Talrafen.Util
{
	public static class webtxt
	{

		/// <summary>
		/// The epoch is Unix time zero shifted nine hours ahead while its Kind stays Utc. Values
		/// converted either way are therefore read on a clock nine hours ahead of UTC.
		/// </summary>
		static DateTime unixEpoch = new DateTime(1970, 1, 1, 9, 0, 0, 0, DateTimeKind.Utc);


		/// <summary>
		/// Digits and dots are pulled out first, so wrappers such as "/Date(...)/" fall away. With
		/// 13 or more digits, the first 13 are read as milliseconds. With 10 to 12, the first 10
		/// are read as seconds. Fewer digits give the current local time.
		/// </summary>
		public static DateTime FromJsonDateTimeString(string strJsonDateTime)
		{
			strJsonDateTime = strJsonDateTime.ExtractDigits();

			DateTime result;
			if (strJsonDateTime.Length >= 13)
			{
				string milisecondString = strJsonDateTime.Substring(0, 13);
				result = unixEpoch.AddMilliseconds(Convert.ToDouble(milisecondString));
			}
			else if (strJsonDateTime.Length >= 10)
			{
				string secondString = strJsonDateTime.Substring(0, 10);
				result = unixEpoch.AddSeconds(Convert.ToDouble(secondString));
			}
			else
				result = DateTime.Now;

			return result;
		}

		public static string ToJsonDateTime10(this DateTime dt)
		{
			// Fractions of a second are cut off. ToJsonDateTime13 then appends the milliseconds as
			// three digits, so 5 ms becomes "005".
			return ((int)(dt - unixEpoch).TotalSeconds).ToString();
		}

		public static string ToJsonDateTime13(this DateTime dt)
		{
			return ToJsonDateTime10(dt) + dt.Millisecond.ToString("D3");
		}

		public static string ExtractDigits(this string str)
		{
			// Dots survive the split, so "12.5kg" gives "12.5". Null input throws.
			return string.Join("", Regex.Split(str, @"[^.\d]"));
		}

		public static string StripHTML(string inputString)
		{

			if (inputString == null) return null;

			// Removes tags only; entities such as &amp; stay as they are.
			return Regex.Replace(inputString, "<.*?>", string.Empty);
		}
		
		public static int tryGetInt(JToken jtoken)
		{
			int result = 0;
			if (jtoken != null)
			{
				double doubleResult;

				string str = jtoken.ToString();
				str = StripHTML(str);

				// Tags are stripped and a trailing ".0" removed, then digits are kept with any
				// leading minus sign. So "1,234원" gives 1234, "3.0" gives 3, and "12.5" is
				// truncated to 12 by the cast.
				if (str.EndsWith(".0"))
					str = str.Remove(str.Length - 2);

				// The digits keep a leading minus sign, so "-5" stays negative.
				str = (str.TrimStart().StartsWith("-") ? "-" : "") + str.ExtractDigits();

				if (double.TryParse(str, out doubleResult))
					result = (int)doubleResult;
			}

			return result;
		}

		public static DateTime? tryGetDateTime(JToken jtoken)
		{
			DateTime? result = null;
			DateTime dateTime;
			// Slashes become dashes before TryParse, which uses the current culture. Unparsable
			// text gives null.
			if (jtoken != null && DateTime.TryParse(jtoken.ToString().Replace('/', '-'), out dateTime))
				result = dateTime;

			return result;
		}

		public static DateTime? tryGetJsonDateTime(JToken jtoken)
		{
			DateTime? result = null;
			// Fewer than ten digits are no Unix time, and give null.
			if (jtoken != null && jtoken.ToString().ExtractDigits().Length >= 10)
				result = FromJsonDateTimeString(jtoken.ToString());
			return result;
		}
		
		public static DateTime? tryGetDateTime(string s)
		{
			DateTime? result = null;

			//'yyyyMMdd'형태 문자열
			if (s.Length == 8)
			{
				s = s.Insert(6, "-").Insert(4, "-");
				result = DateTime.Parse(s);
			}
			//'yyyyMMddhhmmss'형태 문자열
			else if (s.Length == 14)
			{
				s = s.Insert(12, ":").Insert(10, ":").Insert(8, " ").Insert(6, "-").Insert(4, "-");
				result = DateTime.Parse(s);
			}

			return result;
		}

		public static string tryGetString(JToken jtoken)
		{
			string result = null;
			if (jtoken != null)
				result = StripHTML(jtoken.ToString());
			return result;
		}

		/// <summary>
		/// Reads only the first table in the HTML into a DataTable of string columns. Names come
		/// from th cells under thead. Without them, the first row supplies the names and is not
		/// added as data.
		/// </summary>
		public static DataTable HtmlToTable(string bodyText)
		{
			DataTable retDt = new DataTable();

			HtmlDocument doc = new HtmlDocument();
			doc.LoadHtml(bodyText);

			// 테이블 정보 추출
			HtmlNode mainTableNode = doc.DocumentNode.SelectSingleNode("//table");

			if (mainTableNode != null)
			{
				// Column 정보 추출
				HtmlNodeCollection colNodes = mainTableNode.SelectSingleNode("./thead")?.SelectNodes(".//th");
				if (colNodes != null)
				{
					for (int i = 0; i < colNodes.Count; i++)
					{
						string colText = colNodes[i].InnerText.Trim();
						int deubBanNum = 1;

						// Repeated names get numbered suffixes, so a second "Qty" becomes "Qty(1)"
						// and a third becomes "Qty(2)".
						while (retDt.Columns.Contains(colText))
						{
							colText = colNodes[i].InnerText.Trim() + "(" + deubBanNum + ")";
							deubBanNum++;
						}

						// 중복되지 않게끔 판단 후에 Column 추가
						retDt.Columns.Add(colText, typeof(string));
					}
				}

				// Row 정보 추출
				// tbody 내부에 있을 수 있기에 먼저 참조하고 없으면 table 바로 아래 참조
				// Rows with neither td nor th cells are skipped.
				HtmlNodeCollection rowNodes = mainTableNode.SelectNodes("./tbody/tr[td or th]");
				if (rowNodes == null)
					rowNodes = mainTableNode.SelectNodes("./tr[td or th]");

				if (rowNodes != null)
				{
					for (int i = 0; i < rowNodes.Count; i++)
					{
						HtmlNodeCollection cellNodes = rowNodes[i].SelectNodes("./td");

						if (cellNodes == null) // td 없으면 th태그 찾아보기
							cellNodes = rowNodes[i].SelectNodes("./th");

						if (retDt.Columns.Count == 0 && i == 0)
						{
							for (int j = 0; j < cellNodes.Count; j++)
							{
								string colText = cellNodes[j].InnerText.Trim();
								int deubBanNum = 1;
								while (retDt.Columns.Contains(colText))
								{
									colText = cellNodes[j].InnerText.Trim() + "(" + deubBanNum + ")";
									deubBanNum++;
								}
								// 중복되지 않게끔 판단 후에 Column 추가
								retDt.Columns.Add(colText, typeof(string));
							}
						}
						else
						{

							// Cells beyond the column count are dropped and missing cells stay
							// null, so short and long rows both fit.
							object[] arrCell = new object[retDt.Columns.Count];
							for (int cellIndex = 0; cellIndex < cellNodes.Count && cellIndex < arrCell.Length; cellIndex++)
							{
								//<br /> 태그는 변환하기
								cellNodes[cellIndex].InnerHtml = Regex.Replace(cellNodes[cellIndex].InnerHtml, @"<br ?/?>", "\r\n", RegexOptions.IgnoreCase);

								arrCell[cellIndex] = cellNodes[cellIndex].InnerText.Trim();
							}

							// Row 정보 추가
							retDt.Rows.Add(arrCell);
						}
					}
				}
			}

			return retDt;
		}

		public static Encoding GetFileEncoding(string srcFile)
		{
			using (FileStream file = new FileStream(srcFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				return GetFileEncoding(file);
			}
		}

		/// <summary>
		/// Reads the first five bytes, then rewinds so the caller reads from the start. The stream
		/// must therefore be seekable.
		/// </summary>
		public static Encoding GetFileEncoding(Stream stream)
		{
			// *** Use Default of Encoding.Default (Ansi CodePage)
			Encoding enc = Encoding.Default;

			// Without a recognized byte order mark the result is Encoding.Default. A stream
			// shorter than five bytes leaves the rest of the buffer zero.
			byte[] bom = new byte[5];
			stream.Seek(0, SeekOrigin.Begin);
			stream.Read(bom, 0, 5);
			stream.Seek(0, SeekOrigin.Begin);

			// *** Detect byte order mark if any - otherwise assume default

			if (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf) enc = Encoding.UTF8;
			else if (bom[0] == 0xff && bom[1] == 0xfe) enc = Encoding.Unicode;
			else if (bom[0] == 0 && bom[1] == 0 && bom[2] == 0xfe && bom[3] == 0xff) enc = new UTF32Encoding(true, true);
			else if (bom[0] == 0x2b && bom[1] == 0x2f && bom[2] == 0x76) enc = Encoding.UTF7;
			else if (bom[0] == 0xFE && bom[1] == 0xFF) enc = Encoding.GetEncoding(1201);
			else if (bom[0] == 0xFF && bom[1] == 0xFE) enc = Encoding.GetEncoding(1200);

			return enc;
		}

		public static string get이미지태그(Bitmap 이미지)
		{
			if (이미지 == null) return string.Empty;

			ImageConverter converter = new ImageConverter();
			// ImageConverter returns the bitmap's encoded bytes, which are embedded as base64 in a
			// data URI labelled image/gif.
			string imgStr = Convert.ToBase64String((byte[])converter.ConvertTo(이미지, typeof(byte[])));
			return string.Format(@"<img src=""data:image/gif;base64,{0}"">", imgStr);
		}
		
		public static bool IsJson(this string strInput)
		{
			if (strInput == null) return false;
			strInput = strInput.Trim();
			// Only text wrapped in {} or [] is parsed, so a bare value such as "5" counts as not
			// JSON. Parse errors go to the console and return false.
			if ((strInput.StartsWith("{") && strInput.EndsWith("}")) ||
					(strInput.StartsWith("[") && strInput.EndsWith("]")))
			{
				try
				{
					JToken.Parse(strInput);
					return true;
				}
				catch (JsonReaderException jex)
				{
					Console.WriteLine(jex.Message);
					return false;
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.ToString());
					return false;
				}
			}
			else
				return false;
		}
	}
}
