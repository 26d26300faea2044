namespace ELBELIA.Devices
{
    /// <summary>
    /// Represents a enumeration of data types supported by the grain gage.
    /// </summary>
    public enum GrainGageDataType
    {
        /// <summary>
        /// The weight per plot or weight per sub cycle cannot be determined from the data type merely the type plot weight.
        /// </summary>
        Plot = 0,

        /// <summary>
        /// The data is the cycle weight.
        /// </summary>
        Cycle = 1,

        /// <summary>
        /// The data is the sub cycle weight.
        /// </summary>
        SubCycle = 2
    }
}
