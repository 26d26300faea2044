namespace ELBELIA.Devices
{
    /// <summary>
    /// The command type
    /// </summary>
    public enum CanCommandType
    {
        /// <summary>
        /// The normal command type.
        /// </summary>
        Normal,

        /// <summary>
        /// The no reply command type.
        /// </summary>
        NoReply,

        /// <summary>
        /// The no restreict command type.
        /// </summary>
        NoRestrict
    }
}
