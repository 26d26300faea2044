using System.Diagnostics.CodeAnalysis;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Represents a identifier uniquely identifying the command.
    /// </summary>
    public struct CanCommandKey
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CanCommandKey"/> class.
        /// </summary>
        /// <param name="canAddress">The CAN Address.</param>
        /// <param name="commandId">The command ID (index).</param>
        /// <param name="control">The control byte.</param>
        public CanCommandKey(byte canAddress, short commandId, byte control)
            : this()
        {
            CanAddress = canAddress;
            CommandId = commandId;
            Control = control;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CanCommandKey" /> class.
        /// </summary>
        /// <param name="canAddress">The can address.</param>
        /// <param name="commandId">The command id.</param>
        public CanCommandKey(byte canAddress, short commandId)
            : this(canAddress, commandId, 0x00)
        {
            CanAddress = canAddress;
            CommandId = commandId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CanCommandKey" /> class.
        /// </summary>
        /// <param name="canAddress">The can address.</param>
        /// <param name="commandId">The command id.</param>
        public CanCommandKey(byte canAddress, byte commandId)
            : this(canAddress, commandId, 0x00)
        {
            CanAddress = canAddress;
            CommandId = commandId;
        }

        /// <summary>
        /// Gets the CAN Address.
        /// </summary>
        public byte CanAddress
        {
            get; private set;
        }

        /// <summary>
        /// Gets the command ID (index).
        /// </summary>
        public short CommandId
        {
            get; private set;
        }

        /// <summary>
        /// Gets the control byte.
        /// </summary>
        public byte Control
        {
            get; private set;
        }

        /// <summary>
        /// Determines whether the specified <see cref="CanCommandKey"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="CanCommandKey"/> to compare with this instance.</param>
        public bool Equals(CanCommandKey other)
        {
            return CanAddress == other.CanAddress && CommandId == other.CommandId && Control == other.Control;
        }

        /// <summary>
        /// Determines whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with this instance.</param>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            return obj is CanCommandKey && Equals((CanCommandKey) obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = CanAddress.GetHashCode();
                hashCode = (hashCode*397) ^ CommandId.GetHashCode();
                hashCode = (hashCode*397) ^ Control.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        public override string ToString()
        {
            return string.Format("CANAddress: {0:X2}, CommandId: {1:X2}, Control: {2:X2}", CanAddress, CommandId, Control);
        }
    }
}
