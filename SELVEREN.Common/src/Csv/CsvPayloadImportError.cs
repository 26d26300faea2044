/*
 * Describes a problem found while an IPayloadImportable consumer imported one row of a CsvPayload.
 * It holds the row and header as read-only views, the index of the failing column, a message and
 * the FatalForRow flag set by the importer.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace SELVEREN.Common.Csv
{
    /// <summary>
    /// Represents an error import using a payload.
    /// </summary>
    public class CsvPayloadImportError
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvPayloadImportError" /> class.
        /// </summary>
        /// <param name="csvRow">The csv row.</param>
        /// <param name="header">The header.</param>
        /// <param name="columnWithError">The column with error.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="fatalForRow">if set to <see langword="true" /> [fatal for row].</param>
        public CsvPayloadImportError(IList<string> csvRow, IList<string> header, int columnWithError, string errorMessage, bool fatalForRow)
        {
            // The row and header are wrapped, not copied, so the error sees later changes to the
            // caller's lists. A null list makes the ReadOnlyCollection constructor throw
            // ArgumentNullException.
            CsvRow = new ReadOnlyCollection<string>(csvRow);
            CsvHeader = new ReadOnlyCollection<string>(header);
            // The column index is stored as given; nothing checks it against the row or header
            // length.
            ColumnWithError = columnWithError;
            ErrorMessage = errorMessage;
            FatalForRow = fatalForRow;
        }

        /// <summary>
        /// Gets a value indicating whether [fatal for row].
        /// </summary>
        /// <value><see langword="true" /> if [fatal for row]; otherwise, <see langword="false" />.</value>
        public bool FatalForRow { get; private set; }
        /// <summary>
        /// Gets the csv row.
        /// </summary>
        /// <value>The csv row.</value>
        public ReadOnlyCollection<string> CsvRow { get; private set; }

        /// <summary>
        /// Gets the csv header.
        /// </summary>
        /// <value>The csv header.</value>
        public ReadOnlyCollection<string> CsvHeader { get; private set; }

        /// <summary>
        /// Gets the column with error.
        /// </summary>
        /// <value>The column with error.</value>
        public int ColumnWithError { get; private set; }
        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("Row With Error: ");
            // CsvRow is never null after construction, so only an empty row skips this block and
            // prints just the label. Cells are joined with tabs, so a, b, c renders as a, tab, b,
            // tab, c followed by two spaces. The header and FatalForRow are not included in the
            // text.
            if (CsvRow != null && CsvRow.Count > 0)
            {
                for (int i = 0; i < CsvRow.Count - 1; i++)
                {
                    builder.Append(CsvRow[i] + "\t");
                }
                builder.Append(CsvRow[CsvRow.Count - 1] + "  ");
            }

            builder.AppendFormat("Column With Error: {0}  ", ColumnWithError);
            builder.AppendFormat("Message: {0}  ", ErrorMessage);
            return builder.ToString();
        }
    }
}
