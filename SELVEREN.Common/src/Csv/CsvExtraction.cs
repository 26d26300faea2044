/*
 * Pairs the rows CsvImporter could parse with the errors for the lines it could not, so a caller
 * can use the good rows and report the rest from one result.
 */
using System.Collections.Generic;

namespace SELVEREN.Common.Csv
{
    /// <summary>
    /// A finished csv extraction that holds both the payload of succesfully imported data 
    /// and the errors that occured while attempting to read the csv
    /// </summary>
    public class CsvExtraction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvExtraction"/> class.
        /// </summary>
        /// <param name="payload">The payload.</param>
        /// <param name="errors">The errors.</param>
        public CsvExtraction(CsvPayload payload, IList<CsvParseError> errors)
        {
            // Both references are stored as given. CsvImporter always passes non-null values here,
            // and it returns null instead of an extraction when the file has no non-blank line.
            Errors = errors;
            Payload = payload;
        }

        /// <summary>
        /// Gets the payload.
        /// </summary>
        /// <value>The payload.</value>
        public CsvPayload Payload { get; private set; }

        /// <summary>
        /// Gets the errors.
        /// </summary>
        /// <value>The errors.</value>
        public IList<CsvParseError> Errors { get; private set; }
    }
}
