/*
 * Reads delimited text from a StreamReader into a header and rows, and collects the lines it
 * cannot parse as errors instead of throwing. ExtractCsvPayload first counts the lines with
 * GetLineCount, which reads the whole stream and then seeks back to the start, so the stream must
 * be seekable. Each line is split with a regex built from the list separator. A line whose last
 * quoted field is left open is buffered and joined to following lines that IsContinuation accepts,
 * and AllFieldsTerminate decides when the joined text is complete. ProgressChanged is raised on
 * the calling thread as lines are consumed.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System;
using SELVEREN.Common.Properties;
using System.Text.RegularExpressions;
using System.Globalization;


namespace SELVEREN.Common.Csv
{
    /// <summary>
    /// Used to import csv data
    /// </summary>
    public class CsvImporter
    {
        #region Constants

        /// <summary>
        /// splits a csv based on commas but ignores commas within double quotation marks
        /// </summary>
        private const string CSV_REGEX_FORMAT = "{0}(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))";

        /// <summary>
        /// A constant represented as a char of a double quote
        /// </summary>
        private const char DOUBLE_QUOTE = '"';

        /// <summary>
        /// A constant represented as as string of two double quotes
        /// </summary>
        private const string DOUBLE_DOUBLE_QUOTE = "\"\"";


        /// <summary>
        /// This is the string that closes a field if the field contains commas i.e.: Succeeded, Inc."
        /// </summary>
        private const string FIELD_CLOSER_FORMAT = "\"{0}";
        /// <summary>
        /// This is the string that opens a field if the field contains commas i.e.: "C.I.A. Affiliated
        /// </summary>
        private const string FIELD_OPENER_FORMAT = "{0}\"";

        #endregion



        #region Private Fields

        /// <summary>
        /// Represents the csv file and input to the import, nothing is written into this stream reader
        /// </summary>
        private readonly StreamReader _inputStreamReader;
        /// <summary>
        /// The regular expression used to split strings by commas, while ignoring commas in double quotations 
        /// </summary>
        private readonly Regex _splitterRegex;
        /// <summary>
        /// The string used to terminate a field that is continued across the next line
        /// </summary>
        private string _fieldCloser;
        /// <summary>
        /// The string used to start a field that has overflowed from the prior line
        /// </summary>
        private string _fieldOpener;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvImporter" /> class.
        /// </summary>
        /// <param name="inputStreamReader">The input stream reader.</param>
        public CsvImporter(StreamReader inputStreamReader) : this(inputStreamReader, CultureInfo.CurrentCulture.TextInfo.ListSeparator)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvImporter"/> class.
        /// </summary>
        /// <param name="inputStreamReader">The input stream reader.</param>
        /// <param name="listSeperator">The string used to differentiate columns.</param>
        public CsvImporter(StreamReader inputStreamReader, string listSeperator)
        {
            if (inputStreamReader == null)
            {
                throw new ArgumentNullException("inputStreamReader");
            }
            // The separator is required because it starts the splitting pattern and the field
            // opener and closer strings. It is escaped before it goes into the pattern text, so a
            // pipe or a dot is matched literally.
            if (string.IsNullOrEmpty(listSeperator))
            {
                throw new ArgumentException(Resource.CsvImporter_CsvImporter_The_list_seperator_cannot_be_an_empty_string_, "listSeperator");
            }

            this._inputStreamReader = inputStreamReader;
            // ListSeperator also supplies the single character compared in AllFieldsTerminate. The
            // one-argument constructor passes the current culture's list separator, such as a
            // comma or a semicolon depending on the culture.
            ListSeperator = listSeperator;
            // The pattern matches a separator only when an even number of double quotes follows it
            // up to the end of the line, so separators inside quoted fields are not split on. For
            // a,"b,c",d the first comma has two quotes after it and splits, while the comma
            // between b and c has one quote after it and does not, giving a, "b,c" and d.
            _splitterRegex = new Regex(string.Format(CSV_REGEX_FORMAT, Regex.Escape(ListSeperator)), RegexOptions.Compiled);
        }

        #endregion

        #region Events


        /// <summary>
        /// Occurs when the progress changed.
        /// </summary>
        public event EventHandler<ProgressEventArgs> ProgressChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the list seperator.
        /// </summary>
        /// <value>The list seperator.</value>
        public string ListSeperator { get; private set; }

        #endregion


        #region Methods

        /// <summary>
        /// Extracts the csv payload from the import instance
        /// </summary>
        public CsvExtraction ExtractCsvPayload()
        {
            // Counting first lets progress report rowsRead against a fixed total. Both numbers
            // include blank and header lines, and rowsRead advances once per physical line read,
            // so line numbers in errors are 1-based positions in the file.
            int totalRows = GetLineCount(_inputStreamReader);
            int rowsRead = 0;
            string dataRow;
            // find the first not empty line
            // GetLineCount's rewind makes a byte order mark read as \uFEFF, so it is trimmed here
            while (string.IsNullOrEmpty((dataRow = _inputStreamReader.ReadLine()?.TrimStart('\uFEFF'))))
            {
                // Leading blank lines are skipped but still counted, so later line numbers match
                // their positions in the file.
                rowsRead++;
                // all lines were empty or null.. return null
                if (_inputStreamReader.EndOfStream)
                {
                    // Only blank lines, or an empty stream whose first ReadLine gives null, end
                    // here: null is returned instead of an empty extraction, so callers must check
                    // for it.
                    return null;
                }
            }
            // The first non-blank line is the header. It is split with the same regex but, unlike
            // data rows, its fields keep their enclosing quotes and doubled quotes.
            rowsRead++;
            // split up the dataRow and create the header from it
            var headers = _splitterRegex.Split(dataRow).ToList();
            NotifyProgressChanged(rowsRead, totalRows);

            // create the csv payload
            var csvPayload = new CsvPayload(headers);
            // create the list of errors..
            var errors = new List<CsvParseError>();

            // create a string builder to hold onto data for lines that where separated by an new line character
            var overFlowData = new StringBuilder();
            // Collects the file line numbers of every line that went into the buffered record, so
            // one error can list all of them.
            var overflowRowNumber = new List<int>();
            // True while overFlowData holds a line whose last quoted field is still open and later
            // lines are being tested as its continuation.
            bool awaitingContinuation = false;
            // The loop ends at end of stream; a blank line is counted and skipped, so the lines
            // after it are still read.
            while (!_inputStreamReader.EndOfStream && (dataRow = _inputStreamReader.ReadLine()) != null)
            {
                rowsRead++;
                if (dataRow.Length == 0)
                {
                    continue;
                }

                string rowToCheck;
                // if we got here then all of the fields did not terminate column separator
                if (awaitingContinuation)
                {
                    // While a record is open, a line that closes the pending field is appended
                    // after a line break, which restores the newline that was inside the quoted
                    // value. The whole buffered text is then tested again.
                    if (IsContinuation(dataRow))
                    {
                        overFlowData.AppendLine();
                        overFlowData.Append(dataRow);
                        overflowRowNumber.Add(rowsRead);

                        rowToCheck = overFlowData.ToString();
                    }
                    else
                    {
                        // A line that does not continue the open record means the buffered text
                        // can never complete. It is reported with all its line numbers, the buffer
                        // is reset, and the current line is processed on its own.
                        errors.Add(new CsvParseError(overflowRowNumber, overFlowData.ToString(),
                            "The row is not a valid csv row"));
                        // this wasn't a continuation so we should just discard the old data set
                        overFlowData.Length = 0;
                        // A new list is needed because the error just created keeps a reference to
                        // the old one; clearing it would empty that error's LineNumbers.
                        overflowRowNumber = new List<int>();
                        awaitingContinuation = false;rowToCheck = dataRow;
                        NotifyProgressChanged(rowsRead, totalRows);
                    }
                }
                else
                {
                    rowToCheck = dataRow;
                }


                // check whether all fields of the row terminate
                if (AllFieldsTerminate(rowToCheck))
                {
                    // A complete row is split on unquoted separators. Its fields may still carry
                    // enclosing quotes and doubled inner quotes, which the loop below removes.
                    var tempData = _splitterRegex.Split(rowToCheck);
                    var data = new List<string>();
                    foreach (var item in tempData)
                    {
                        // Each field is unwrapped from one pair of enclosing quotes and then has
                        // every doubled quote collapsed to one, so "say ""hi""" becomes say "hi".
                        string fixedData;
                        // if item is in quotes trim them
                        if (item.Length > 1 && item[0] == DOUBLE_QUOTE
                            && item[item.Length - 1] == DOUBLE_QUOTE)
                        {
                            // Only a field that both starts and ends with a quote is unwrapped:
                            // "a,b" becomes a,b, while a"b is kept as is.
                            fixedData = item.Substring(1, item.Length - 2);
                        }
                        else
                        {
                            fixedData = item;
                        }
                        // replace double double quotes
                        fixedData = fixedData.Replace(DOUBLE_DOUBLE_QUOTE, DOUBLE_QUOTE.ToString());
                        data.Add(fixedData);
                    }
                    // Rows are added without comparing their field count with the header, so a row
                    // may hold more or fewer cells than Header.
                    csvPayload.AddData(data);
                    overFlowData.Length = 0;
                    overflowRowNumber.Clear();
                    awaitingContinuation = false;
                    NotifyProgressChanged(rowsRead, totalRows);
                }
                else if (!awaitingContinuation)
                {
                    // The first line found with an open quoted field starts a new buffered record.
                    // When a record is already open, joined text that is still unterminated stays
                    // in the buffer and grows with the next line.
                    overFlowData.Append(dataRow);
                    overflowRowNumber.Add(rowsRead);
                    awaitingContinuation = true;
                }
            }
            // if there was still over flow data on the last read throw an error
            if (awaitingContinuation)
            {
                // A record still open when reading stops never completed, so it is reported as an
                // error and its lines are absent from the payload.
                errors.Add(new CsvParseError(overflowRowNumber, overFlowData.ToString(),
                    "The row is not a valid csv row"));
                // this wasn't a continuation so we should just discard the old data set
                overFlowData.Length = 0;
            }
            // Parsed rows and errors are returned together; a file holding only a header yields an
            // empty payload and no errors.
            return new CsvExtraction(csvPayload, errors);
        }

        /// <summary>
        /// Notifies the progress changed.
        /// </summary>
        /// <param name="rowsRead">The rows read.</param>
        /// <param name="totalRows">The total rows.</param>
        private void NotifyProgressChanged(int rowsRead, int totalRows)
        {
            // Copying the delegate to a local means a handler removed on another thread after the
            // null check cannot make the call fail on null.
            var onProgressChanged = ProgressChanged;
            if (onProgressChanged != null)
            {
                onProgressChanged(this, new ProgressEventArgs(rowsRead, totalRows));
            }
        }

        /// <summary>
        /// Gets the line count.
        /// </summary>
        /// <param name="streamReader">The stream reader.</param>
        private int GetLineCount(StreamReader streamReader)
        {
            // Reading to the end is the only way to count the lines, so the base stream is rewound
            // before and after the count; this needs a stream that supports Seek.
            streamReader.BaseStream.Seek(0, SeekOrigin.Begin);
            int lines = 0;
            while (_inputStreamReader.EndOfStream == false)
            {
                _inputStreamReader.ReadLine();
                lines++;
            }
            streamReader.BaseStream.Seek(0, SeekOrigin.Begin);
            // The count is the number of ReadLine calls, so a last line without a trailing newline
            // is still counted and an empty stream gives 0.
            return lines;
        }

        /// <summary>
        /// Determine whether or not the row has fully terminated patterns
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>
        ///   <c>true</c> if the specified row is all terminated; otherwise, <c>false</c>.
        /// </returns>
        private bool AllFieldsTerminate(string row)
        {

            // find the last double quote
            int lastIndex = row.LastIndexOf(DOUBLE_QUOTE);

            // if it is -1 there were no double quotes (all terminate)
            if (lastIndex == -1)
            {
                // A row is judged only by its last double quote; a row with no quote cannot have
                // an open quoted field.
                return true;
            }

            // if last index is the last character it is all terminated
            if (lastIndex == row.Length - 1)
            {
                // A quote as the final character closes the last field, as in a,"b".
                return true;
            }
            // if the character after the last double quote is not the list separator it is not all terminated
            if (row.Length - 1 == lastIndex || row[lastIndex + 1].ToString() != ListSeperator)
            {
                // Otherwise the quote must be followed directly by the separator, as in "x",y, to
                // count as closing. In a,"b,c the last quote is followed by b, so the field is
                // still open. Only one character is compared, so a separator longer than one
                // character never matches here.
                return false;
            }
            // else the last index was a seperator and there were no excess double quotes - all terminated
            return true;
        }
        /// <summary>
        /// Determine whether the specified row is continuation from a previous row or not
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>
        ///   <c>true</c> if is cell of previous record otherwise, <c>false</c>.
        /// </returns>
        private bool IsContinuation(string row)
        {
            // The closer and opener strings are built on first use and kept for the life of the
            // importer. With a comma separator they are the two-character strings quote-comma and
            // comma-quote.
            if (string.IsNullOrEmpty(_fieldCloser))
            {
                _fieldCloser = string.Format(FIELD_CLOSER_FORMAT, ListSeperator);
            }
            int closerStringIndex = row.IndexOf(_fieldCloser);
            // A line whose only closing quote is its last character, such as Inc." closes the
            // pending field as the last field of the record.
            if (closerStringIndex == -1 && row.EndsWith(DOUBLE_QUOTE.ToString()))
            {
                closerStringIndex = row.Length - 1;
            }
            // if it doesn't contain the closing string this is not a continuation
            if (closerStringIndex == -1)
            {
                // A line with no closer never closes a field, so it is not taken as a
                // continuation.
                return false;
            }


            if (string.IsNullOrEmpty(_fieldOpener))
            {
                _fieldOpener = string.Format(FIELD_OPENER_FORMAT, ListSeperator);
            }
            int openerStringIndex = row.IndexOf(_fieldOpener);
            // if it doesn't contain the opening string this is a continuation
            if (openerStringIndex == -1)
            {
                // A closer with no opener anywhere, as in Inc.",42, means the line finishes the
                // pending field and then goes on with plain fields.
                return true;
            }
            // if the closing string is before the opening this is a continuation
            if (openerStringIndex > closerStringIndex)
            {
                // When the first closer comes before the first opener, the line begins by closing
                // the pending field: in b","c" the closer is at 1 and the opener at 2. In x,"y",z
                // the opener at 1 comes before the closer at 4, so the line opens its own quoted
                // field and is not a continuation.
                return true;
            }
          
            // it was not a continuation
            return false;
        }
        #endregion

    }
}
