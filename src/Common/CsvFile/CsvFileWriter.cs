/*
 * Writes CSV rows. WriteRow joins fields with commas, quotes only fields containing a quote or
 * comma, and stores the joined text on the row before writing it as one line.
 */
using System.IO;
using System.Text;

namespace Common.CsvFile
{
    public class CsvFileWriter : StreamWriter
    {
        public CsvFileWriter(Stream stream) : base(stream) { }

        /// <summary>
        /// A call with only a file name binds to the one-argument constructor, which overwrites;
        /// pass append: true to append.
        /// </summary>
        public CsvFileWriter(string filename, bool append = true) : base(filename, append) { }

        public CsvFileWriter(string filename) : base(filename) { }
        
        /// <summary>
        /// 写一行CSV文件
        /// </summary>
        /// <param name="row">值</param>
        public void WriteRow(CsvRow row)
        {
            StringBuilder builder = new StringBuilder();

            bool firstColumn = true;
            for (int i = 0; i < row.Count; i++)
            {
                string value = row[i];
                if (!firstColumn)
                    builder.Append(',');

                // Inner quotes are doubled inside the added quotes: a"b is written as "a""b".
                if (value.IndexOfAny(new char[] {'"', ','}) != -1)
                    builder.AppendFormat("\"{0}\"", value.Replace("\"", "\"\""));
                else
                    builder.Append(value);

                firstColumn = false;
            }

            row.LineText = builder.ToString();
            WriteLine(row.LineText);
        }
    }
}
