using System;
using System.IO;
using System.Text;

namespace Common.CsvFile
{
    //!
    //! \brief Class read csv file
    //!
    public class CsvFileReader : StreamReader
    {
        //!
        //! \brief Instanciates a reader object for the csv file
        //! CsvFileReader(Stream stream)
        //!
        public CsvFileReader(Stream stream)
            : base(stream)
        {
        }

        //!
        //! \brief Instanciates a reader object for the csv file
        //! CsvFileReader(string filename)
        //!
        public CsvFileReader(string filename)
            : base(filename)
        {
        }

        //!
        //! \brief Instanciates a reader object for the csv file
        //! CsvFileReader(string filename, Encoding code)
        //!
        public CsvFileReader(string filename, Encoding code)
            : base(filename, code)
        {
        }

        //!
        //! \brief Read one line of the csv file specified earlier in the constructor.
        //!
        //! ReadRow(CsvRow row)
        //!
        //! \return bool
        //!
        //! Remembered that reading is per line. If the file is longer than 
        //! one line you should use the 'while' statement to repeately call the method.
        //! Eg: while (csvReader.ReadRow(row))
        //!     {
        //!        foreach (string s in row)
        //!        {
        //!            Trace.Write(s);
        //!            Trace.Write(" ");
        //!        }
        //!        Trace.WriteLine("");
        //!     }
        //! 
        //!
        public bool ReadRow(CsvRow row)
        {
            // ReadLine returns null at end of stream; an empty line is a row of one empty field.
            row.LineText = ReadLine();

            if (row.LineText == null)
                return false;


            int pos = 0;

            // Counts fields written this call; the row is reused, so slots below this index are
            // overwritten rather than re-added.
            int columns = 0;


            while (pos <= row.LineText.Length)
            {
                string value;

                // Special handling for quoted field
                if (pos < row.LineText.Length && row.LineText[pos] == '"')
                {
                    // Skip initial quote
                    pos++;


                    // Parse quoted value

                    int start = pos;

                    // A lone closing quote ends the field; a doubled quote is stepped over whole
                    // so it stays in the value. A missing closing quote takes the value to the end
                    // of the line.
                    while (pos < row.LineText.Length)
                    {
                        // Test for quote character
                        if (row.LineText[pos] == '"')
                        {
                            // Found one
                            pos++;

                            // If two quotes together, keep one

                            // Otherwise, indicates end of value

                            if (pos >= row.LineText.Length || row.LineText[pos] != '"')

                            {
                                // Step back onto the closing quote so the substring excludes it;
                                // the comma-eating loop below moves past it.
                                pos--;

                                break;

                            }
                        }

                        pos++;
                    }

                    value = row.LineText.Substring(start, pos - start);

                    // Collapse escaped quotes: the raw text a""b becomes a"b.
                    value = value.Replace("\"\"", "\"");

                }
                else
                {

                    // Parse unquoted value


                    int start = pos;



                    while (pos < row.LineText.Length &&

                          row.LineText[pos] != ',')

                        pos++;

                    // An empty field between two commas gives an empty string here, so "a,,b"
                    // yields three fields.
                    value = row.LineText.Substring(start, pos - start);

                }



                // Add field to list

                if (columns < row.Count)

                    row[columns] = value;

                else

                    row.Add(value);

                columns++;



                // Eat up to and including next comma

                while (pos < row.LineText.Length && row.LineText[pos] != ',')

                    pos++;

                // Consume the comma itself. After a trailing comma one more, empty field is read,
                // so "a,b," gives three fields.
                if (pos < row.LineText.Length)

                    pos++;

                else

                    break;

            }

            // Delete any unused items

            while (row.Count > columns)

                row.RemoveAt(columns);



            // Return true if any columns read

            return (row.Count > 0);
      }
    }
}
