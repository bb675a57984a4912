/*
 * CsvRow is a list of field strings that also carries the text of its line: the reader fills it on
 * input and WriteRow sets it to the line it writes. CsvFileWriter joins a row's fields with
 * Separator, quotes the fields that need it, and writes each row as one line in Encoding.Default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Talrafen.Util.Excel
{
    class CsvRow : List<string>
    {
        public string LineText { get; set; }
    }

    class CsvFileWriter : StreamWriter
    {
        public char Separator { get; set; }        

        public CsvFileWriter(Stream stream) : base(stream, Encoding.Default) { Separator = ','; }
        public CsvFileWriter(Stream stream, char separator) : base(stream, Encoding.Default) { Separator = separator; }
        public CsvFileWriter(string filename) : base(filename, false, Encoding.Default) { Separator = ','; }
        public CsvFileWriter(string filename, char separator) : base(filename, false, Encoding.Default) { Separator = separator; }

        public void WriteRow(CsvRow row)
        {
            StringBuilder builder = new StringBuilder();
            bool firstColumn = true;
            foreach (string value in row)
            {
                if (!firstColumn) builder.Append(Separator);
                // Only fields containing a quote, the separator or a line break are quoted, with inner quotes
                // doubled: say "hi" is written as "say ""hi""".
                if (value.IndexOfAny(new char[] { '"', Separator, '\r', '\n' }) != -1) builder.AppendFormat("\"{0}\"", value.Replace("\"", "\"\""));
                else builder.Append(value);
                firstColumn = false;
            }
            // LineText is overwritten so the caller can see exactly the line that was written.
            row.LineText = builder.ToString();
            WriteLine(row.LineText);
        }
    }
}
