/*
 * Holds one CSV row as a list of field strings, plus LineText, which CsvFileWriter.WriteRow sets
 * to the text it wrote.
 */
using System.Collections.Generic;

namespace Common.CsvFile
{
    public class CsvRow : List<string>
    {
        public string LineText { get; set; }

        public CsvRow()
        { }

        public CsvRow(int capacity) : base(capacity) { }
    }
}
