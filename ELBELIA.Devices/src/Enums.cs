/*
 * Holds shared constants and enums for moisture requirements, packet send states, observer
 * numbers, packet types, severities, test weight types and warning codes.
 */
using ELBELIA.Devices.Actuators;

namespace ELBELIA.Devices
{
    public enum MoistureRequirementType
    {
        Required,
        Optional,
        None
    }

    /// <summary>
    /// This enum has no access modifier, so it is internal to this assembly.
    /// </summary>
    enum MultiPacketSendState
    {
        NotStarted,
        AwaitingClearToSend,
        AwaitingEndOfMessageAcknowledgement,
        Completed
    }               

    public static class Observer
    {
        /// <summary>
        /// Classic, Single and Left all equal 1, and Right is 2.
        /// </summary>
        public const int Classic = 1;
        public const int Single = 1;

        public const int Left = 1;
        public const int Right = 2;
    }

    public enum PacketType
    {
        /// <summary>
        /// Values 0 to 6 form one group and the CANopen kinds another from 100 to 111, with
        /// UnknownCanOpen set apart at 150.
        /// </summary>
        Unknown = 0,
        Single = 1,
        RequestToSend = 2,
        ClearToSend = 3,
        EndOfMessage = 4,
        AbortTransmission = 5,
        MultiPacketData = 6,

        Nmt = 100,
        SdoResponse = 101,
        SdoRequest = 102,
        Tpdo1 = 103,
        Tpdo2 = 104,
        Tpdo3 = 105,
        Tpdo4 = 106,
        Rpdo1 = 107,
        Rpdo2 = 108,
        Rpdo3 = 109,
        Rpdo4 = 110,
        ErrorPdo = 111,
        UnknownCanOpen = 150
    }

    public enum Severity
    {
        Warning,
        Error,
        Informational
    }

    public enum TestWeightType
    {
        Volume,
        EM,
        None
    };

    public enum WarningCodes
    {
        /// <summary>
        /// Numbering starts at 1, so DataWarning is 6 and 0 is no named code.
        /// </summary>
        CommandFailed = 1,
        Overflow,
        LimitSwitchTimeout,
        EvacLocked,
        TareWarning,
        DataWarning
    }
}
