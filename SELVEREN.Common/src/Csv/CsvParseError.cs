/*
 * Holds one unreadable record as CsvImporter reports it: the file line numbers it spanned, its raw
 * text and a message. ToString gives a summary for logs.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SELVEREN.Common.Csv
{
    /// <summary>
    /// An error associated with a row that could not be parsed
    /// </summary>
    public class CsvParseError
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvParseError"/> class.
        /// </summary>
        /// <param name="lineNumbers">The line numbers.</param>
        /// <param name="data">The data.</param>
        /// <param name="message">The message.</param>
        public CsvParseError(IList<int> lineNumbers, string data, string message)
        {
            // The list is stored by reference, not copied, so later changes made by the caller
            // show through LineNumbers.
            LineNumbers = lineNumbers;
            Data = data;
            Message = message;
        }


        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public string Data { get; set; }

        /// <summary>
        /// Gets or sets the line number.
        /// </summary>
        /// <value>The line number.</value>
        public IList<int> LineNumbers { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public string Message { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("Line Number(s): ");
            // Line numbers are joined with commas and followed by two spaces, so [4,5,6] renders
            // as Line Number(s): 4,5,6. A null or empty list leaves the label with nothing after
            // it.
            if (LineNumbers != null && LineNumbers.Count >= 1)
            {
                for (int i = 0; i < LineNumbers.Count - 1; i++)
                {
                    builder.Append(LineNumbers[i] + ",");
                }
                builder.Append(LineNumbers[LineNumbers.Count - 1] + "  ");
            }

            // Data built from joined lines contains line breaks, so the text is not always a
            // single line.
            builder.AppendFormat("Data: {0}  ", Data); ;
            builder.AppendFormat("Message: {0}  ", Message);
            return builder.ToString();
        }
    }
}
