/*
 * Reads delimited text one record at a time into CsvRow lists. The constructors choose the
 * reader's encoding through webtxt.GetFileEncoding. They either take a separator or detect one by
 * counting candidate characters outside quotes over the first ten lines. ReadRow takes a physical
 * line, splits it on Separator and unwraps quoted fields, reading further lines while a quoted
 * field is still open. One CsvRow can be reused across calls, because its slots are overwritten
 * and trimmed to the new field count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Talrafen.Util.Excel
{
    class CsvFileReader : StreamReader
    {
        /// <summary>
        /// When detection finds no candidate this is '\0', so an unquoted line is not split and
        /// becomes a single field.
        /// </summary>
        public char Separator { get; set; }

        /// <summary>
        /// DetectSeparator copies BaseStream from its current position into memory and then seeks
        /// the original back to 0, so the stream must be seekable.
        /// </summary>
        public CsvFileReader(Stream stream) : base(stream, webtxt.GetFileEncoding(stream)) { Separator = DetectSeparator(10, new char[] { ',', ';', '\t', '|' }); }
        /// <summary>
        /// 구분자는 자동으로 감지된다
        /// </summary>
        public CsvFileReader(string filename) : base(filename, webtxt.GetFileEncoding(filename)) { Separator = DetectSeparator(10, new char[] { ',', ';', '\t', '|' }); }

        /// <summary>
        /// An explicit separator skips detection, so the stream is neither copied nor rewound.
        /// </summary>
        public CsvFileReader(Stream stream, char separator) : base(stream, webtxt.GetFileEncoding(stream)) { Separator = separator; }
        public CsvFileReader(string filename, char separator) : base(filename,webtxt.GetFileEncoding(filename)) { Separator = separator; }

        /// <summary>
        /// 다음 Line을 row 에 읽어들인다
        /// </summary>
        /// <returns>true=성공적으로 Line을 추출함, false=stream의 마지막까지 읽었음</returns>
        public bool ReadRow(CsvRow row)
        {
            // ReadLine drops the line terminator and returns null at end of stream. Both null and
            // an empty line end reading at the check below, so a blank line in the middle of a
            // file also makes ReadRow return false.
            row.LineText = ReadLine();
            if (!string.IsNullOrEmpty(row.LineText)&&row.LineText[0]==65279) //65279(0xFEFF) BOM이 파일 맨 앞에 붙어 있다면 삭제한다
            {
                row.LineText = row.LineText.Remove(0, 1);
            }
            if (String.IsNullOrEmpty(row.LineText))
                return false;
            int pos = 0; int rows = 0;

            // do the splitting
            while (pos < row.LineText.Length)
            {
                string value = "";
                if (row.LineText[pos] == '"')
                {
                    // quoted value
                    pos++;

                    int start = pos;
                    var doContinue = true;
                    while (doContinue)
                    {
                        // A quote followed by another quote is an escaped quote, and scanning goes
                        // on. A lone quote ends the field, and pos is stepped back onto it so the
                        // substring excludes it. For the line "a""b",c the loop stops on the quote
                        // before the comma, giving a""b, which the Replace below turns into a"b.
                        if (pos < row.LineText.Length && row.LineText[pos] == '"')
                        {
                            pos++;
                            if (pos >= row.LineText.Length || row.LineText[pos] != '"')
                            {
                                doContinue = false;
                                pos--;
                                break;
                            }
                        }
                        pos++;
                        // The line ended inside quotes, so the text so far plus "\r\n" is kept and
                        // the record continues on the next physical line, which LineText then
                        // holds. If the stream ends there, the field keeps the rest of the line.
                        if (pos >= row.LineText.Length)
                        {
                            // pos passes the end by one when the opening quote is the line's last
                            // character or a continued line is empty; clamping keeps Substring in
                            // range.
                            if (pos > row.LineText.Length)
                            {
                                pos = row.LineText.Length;
                            }
                            if (EndOfStream) break;
                            value = $"{value}{row.LineText.Substring(start, pos - start)}\r\n";
                            // LineText is replaced, so after a multi-line record it holds only the
                            // last physical line.
                            row.LineText = ReadLine();   // 줄바꿈이 있을경우 다음줄 읽음
                            pos = 0;
                            start = 0;
                        }
                    }
                    value += row.LineText.Substring(start, pos - start);
                    value = value.Replace("\"\"", "\"");
                }
                else
                {
                    // non-quoted value
                    int start = pos;
                    while (pos < row.LineText.Length && row.LineText[pos] != Separator)
                        pos++;
                    value = row.LineText.Substring(start, pos - start);
                }

                if (rows < row.Count) row[rows] = value;
                else row.Add(value);
                rows++;

                // After a quoted field, pos is on the closing quote, so any characters between it
                // and the next separator are skipped. After an unquoted field, pos is already on
                // the separator.
                while (pos < row.LineText.Length && row.LineText[pos] != Separator)
                    pos++;
                // When the separator was the last character, stepping past it ends the loop, so
                // a,b, yields two fields, not three.
                if (pos < row.LineText.Length)
                    pos++;
            }
            while (row.Count > rows)
                row.RemoveAt(rows);

            return row.Count > 0;
        }

        /// <summary>
        /// Separator를 자동으로 감지한다. 최대 rowCount줄만큼 읽어서 구분자를 감지한다.
        /// </summary>
        private char DetectSeparator(int rowCount, IList<char> separators)
        {
            IList<int> separatorCounts = new int[separators.Count];

            int character;
            int row = 0;
            bool quoted = false;
            bool firstChar = true;

            // The copy is decoded with StreamReader's default UTF-8 rather than with the reader's
            // encoding; every candidate is an ASCII character.
            using (var baseStreamCopy = new MemoryStream())
            {
                BaseStream.CopyTo(baseStreamCopy);
                BaseStream.Seek(0, SeekOrigin.Begin);
                baseStreamCopy.Seek(0, SeekOrigin.Begin);
                using (StreamReader reader = new StreamReader(baseStreamCopy))
                {
                    while (row < rowCount && !reader.EndOfStream)
                    {
                        character = reader.Read();
                        if (character == -1) // EOF Reached
                        {
                            row = rowCount;
                            break;
                        }
                        if (character == '\n') // EOL Reached
                        {
                            if (quoted) continue; ; // Skip going to the next line only if reading column text.
                            row++;
                            firstChar = true;
                            continue;
                        }

                        // A quote opens a quoted column only as the column's first character.
                        // Inside quotes, a doubled quote is consumed as an escape and a single one
                        // closes the column; quotes in the middle of an unquoted column are
                        // ignored.
                        if (character == '"')
                        {
                            if (quoted)
                            {
                                if (reader.Peek() != '"') quoted = false;
                                else reader.Read();
                            }
                            else if (firstChar)
                            {
                                quoted = true;
                            }
                        }
                        else if (!quoted)
                        {
                            var index = separators.IndexOf((char)character);
                            if (index != -1)
                            {
                                ++separatorCounts[index];
                                firstChar = true;
                                continue;
                            }
                        }

                        if (firstChar)
                            firstChar = false; // At least one character has been read for this column.
                    }
                }
                // The largest count wins, and ties go to the earlier candidate because IndexOf
                // finds the first maximum: equal numbers of commas and semicolons give ','. No
                // candidate at all gives '\0'.
                var maxCount = separatorCounts.Max();
                return maxCount != 0 ? separators[separatorCounts.IndexOf(maxCount)] : '\0';
            }
        }

    }
}
