namespace SELVEREN.Common
{
    /// <summary>
    /// Represents the endianness of a CSN
    /// </summary>
    public enum Endianness
    {
        /// <summary>
        /// Indicates a big-endian CSN (MSB first)
        /// </summary>
        Big = 0,

        /// <summary>
        /// Indicates a little-endian CSN (LSB first)
        /// </summary>
        Little = 1
    }
}
