using System.Collections.Generic;
namespace SELVEREN.Common.Csv
{
    /// <summary>
    /// Defines an interface for importing a csv payload and extracting errors
    /// </summary>
    public interface IPayloadImportable
    {
        /// <summary>
        ///  imports the csv payload and returns a list of errors that occured during the import
        /// </summary>
        /// <param name="csvPayload">The csv payload.</param>
        /// <returns>A list of errors that ocurred during the import.</returns>
        IList<CsvPayloadImportError> ImportCsvPayload(CsvPayload csvPayload);
    }
}
