namespace SELVEREN.Common.Csv
{
    /// <summary>
    /// Defines an interface for reading CSV payloads from an object
    /// </summary>
    public interface IPayloadable
    {
        /// <summary>
        /// consturct a csv payload for the object and returns it
        /// </summary>
        CsvPayload GetCsvPayload();
    }
}
