using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SELVEREN.Common;

namespace ELBELIA.Devices
{
    /// <summary>
    ///   Represents a CAN frame, the serial packet that is used to send CAN data over the physical lines between a host and devices.
    /// </summary>
    public abstract class CanFrame : IEquatable<CanFrame>
    {
        private readonly Stopwatch _timer = Stopwatch.StartNew();

        /// <summary>
        ///   Initializes a new instance of the <see cref="CanFrame" /> class.
        /// </summary>
        /// <param name="rawPacket">The raw packet.</param>
        protected CanFrame(byte[] rawPacket)
        {
            RawPacket = rawPacket;
            if (RawPacket == null)
            {
                IsValid = false;
            }
            else if (RawPacket.Length < 14)
            {
                IsValid = false;
            }
            else if (RawPacket[0] != Stx)
            {
                IsValid = false;
            }
            else
            {
                IsValid = ValidatePacket();
            }
        }

        private string _stringPacket;

        /// <summary>
        ///   Gets the raw packet.
        /// </summary>
        /// <value>
        ///   The raw packet.
        /// </value>
        protected byte[] RawPacket
        {
            get; private set;
        }

        /// <summary>
        ///   The platform may sleep well within the receiving of the CAN data.
        ///   This could lead to an invalid Elapsed measurement being returned by :see:<see cref="Elapsed" />.
        ///   Assign this value to include the sleep time accumulated between when the CanData
        ///   was first created by the platform and when control is finally handed over to this
        ///   library.
        /// </summary>
        private TimeSpan? _timeOffset;

        /// <summary>
        ///   Gets the time that has elapsed since this instance was created.
        /// </summary>
        /// <value>
        ///   The elapsed time.
        /// </value>
        public TimeSpan Elapsed
        {
            get { return _timer.Elapsed + (_timeOffset ?? TimeSpan.Zero); }
        }


        /// <summary>
        ///   This is a value to use when there is no data in an outgoing CAN open frame.
        /// </summary>
        public const int EmptyData = 0xFF;

        /// <summary>
        ///   The host address.
        /// </summary>
        public const int HostAddress = 0x00;

        /// <summary>
        ///   The remote transmission request flag.
        /// </summary>
        public const int RTR = 0x40;

        /// <summary>
        ///   The frame format flag.
        /// </summary>
        public const int FrameFormat = 0x80;

        /// <summary>
        ///   Gets the escaped packet.
        /// </summary>
        /// <value>
        ///   The escaped packet.
        /// </value>
        protected byte[] EscapedPacket
        {
            get; private set;
        }

        /// <summary>
        ///   The length of the data
        /// </summary>
        public const int SinglePacketDataSize = 8;

        /// <summary>
        /// The ESC flag byte,
        /// </summary>
        public const int EscFlag = 0x1B;

        /// <summary>
        ///   The length of the crc
        /// </summary>
        public const int CrcLength = 2;

        /// <summary>
        ///   The start of text flag byte.
        /// </summary>
        public const int Stx = 0x1E;

        /// <summary>
        ///   The end of text flag byte.
        /// </summary>
        public const int Etx = 0x1E;

        /// <summary>
        ///   The maximum length of an escaped frame
        /// </summary>
        public const int EscapedFrameSize = 16;

        /// <summary>
        ///   Gets the length of the data.
        /// </summary>
        /// <value>
        ///   The length of the data.
        /// </value>
        public int DataLength
        {
            get
            {
                if (EscapedPacket == null || EscapedPacket.Length < 6)
                {
                    return 0;
                }
                byte count = EscapedPacket[5];
                return Math.Min(count > SinglePacketDataSize ? SinglePacketDataSize : count, EscapedPacket.Length - 6);
            }
        }

        /// <summary>
        ///   Gets the data.
        /// </summary>
        /// <value>
        ///   The data.
        /// </value>
        public byte[] Data
        {
            get { return (EscapedPacket?.SubArray(6, DataLength)) ?? new byte[0]; }
        }

        /// <summary>
        ///   Gets the receiver.
        /// </summary>
        /// <value>
        ///   The receiver.
        /// </value>
        public abstract byte Receiver
        {
            get;
        }

        /// <summary>
        ///   Gets the sender.
        /// </summary>
        /// <value>
        ///   The sender.
        /// </value>
        public abstract byte Sender
        {
            get;
        }
       

        /// <summary>
        ///   Gets a value indicating whether this <see cref="CanFrame" /> is valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if valid; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsValid { get; }

        /// <summary>
        /// Gets the type of the packet.
        /// </summary>
        /// <value>
        /// The type of the packet.
        /// </value>
        public abstract PacketType PacketType
        {
            get;
        }

        /// <summary>
        ///   Gets the Cyclic Redundancy Check value.
        /// </summary>
        /// <value>
        ///   The CRC value.
        /// </value>
        public ushort CRC
        {
            get { return EscapedPacket == null ? (ushort)0 : EndianAwareBitConverter.ToUInt16(EscapedPacket, EscapedPacket.Length - CrcLength, Endianness.Little); }
        }

        /// <summary>
        ///   Gets the string packet.
        /// </summary>
        /// <value>
        ///   The string packet.
        /// </value>
        public string StringPacket
        {
            get { return _stringPacket ?? (_stringPacket = BitConverter.ToString(RawPacket)); }
        }

        private static ushort CalculateCRC(ushort crc, byte ch)
        {
            const uint polynom = 0x800500;
            uint t = (uint)((crc << 8) | (ch));
            for (int i = 0; i < 8; i++)
            {
                t = t << 1;
                if ((t & 0x1000000) != 0)
                {
                    t ^= polynom;
                }
            }
            return (ushort)(t >> 8);
        }


        /// <summary>
        ///   Determines whether the specified <see cref="CanFrame" /> is equal to another instance.
        /// </summary>
        /// <param name="other">The <see cref="CanFrame" /> to compare with the current instance.</param>
        /// <returns>
        ///   <c>true</c> if equal; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(CanFrame other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (other.RawPacket.Length != RawPacket.Length)
            {
                return false;
            }

            for (int i = 0; i < RawPacket.Length; i++)
            {
                if (RawPacket[i] != other.RawPacket[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        ///   Determines whether the specified <see cref="System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if equal; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((CanFrame) obj);
        }

        /// <summary>
        ///   Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        ///   A hash code for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            if (RawPacket == null)
            {
                return 0;
            }

            unchecked
            {
                int hash = 17;
                foreach (byte b in RawPacket)
                {
                    hash = (hash * 31) + b;
                }
                return hash;
            }
        }

        /// <summary>
        /// Calculates the CRC for a CAN open frame packet.
        /// </summary>
        /// <param name="packet">The packet.</param>
        /// <returns>The CRC.</returns>
        protected static IEnumerable<byte> GenerateCrc(IList<byte> packet)
        {
            ushort crc = 0;
            
            int start = 0;
            // if we were provided a comm packet, then it starts and ends with 0x1E.
            if (packet[0] == Stx)
            {
                start = 1;
            }
            int end = packet.Count;

            //Strip off terminating packet 
            if (packet[end - 1] == Etx && packet[end - 2] != EscFlag)
                end -= 3;
            for (int i = start; i < end; i++)
            {
                crc = CalculateCRC(crc, packet[i]);
            }
            crc = CalculateCRC(crc, 0);
            crc = CalculateCRC(crc, 0);

            byte[] crcBytes = EndianAwareBitConverter.GetBytes(crc, Endianness.Little);
            var escapedCrc = new List<byte>();
            foreach (byte b in crcBytes)
            {
                escapedCrc.AddRange(EscapeDataByte(b));
            }


            return escapedCrc.ToArray();
        }


        /// <summary>
        /// Gets the packet containing this CAN data.
        /// </summary>
        /// <returns></returns>
        public byte[] ToPacket()
        {
            return RawPacket;
        }

        /// <summary>
        ///   Converts the CAN data to a <see cref="CanData" /> instance.
        /// </summary>
        /// <returns>
        ///   The <see cref="CanData" /> instance.
        /// </returns>
        public abstract CanData ToCanData();

        /// <summary>
        ///   Validates the packet by checking stx, etx, escape byte, and performing CRC check.
        /// </summary>
        /// <returns></returns>
        protected bool ValidatePacket()
        {
            bool hasStx = false;
            bool hasEtx = false;
            bool IsEscapeByte = false;
            var escapedPacket = new List<byte>();

            ushort crc = 0;
            int size = 0;

            for (int i = 0; i < RawPacket.Length; i++)
            {
                var b = RawPacket[i];

                // we should always calculate CRC on the bytes
                if (i > 0 && size < 14 /*don't count frame data*/)
                {
                    crc = CalculateCRC(crc, b);
                }

                if (IsEscapeByte && b != Stx && b != EscFlag)
                {
                    return false;
                }
                if (IsEscapeByte)
                {
                    if (b == Stx || b == EscFlag)
                    {
                        IsEscapeByte = false;
                        escapedPacket.Add(b);
                        size ++;    // count the real data bytes here

                        continue;
                    }
                }
                if (!IsEscapeByte && b == Stx)
                {
                    if (!hasStx)
                    {
                        hasStx = true;
                    }
                    else if (!hasEtx)
                    {
                        hasEtx = true;
                    }
                }
                else if (!IsEscapeByte && b == EscFlag)
                {
                    IsEscapeByte = true;
                }
                else
                {
                    escapedPacket.Add(b);
                    size ++;        // count the real data bytes here.
                }
            }
            crc = CalculateCRC(crc, 0);
            crc = CalculateCRC(crc, 0);

            EscapedPacket = escapedPacket.ToArray();
            ushort actualCrc = EndianAwareBitConverter.ToUInt16(EscapedPacket, EscapedPacket.Length - CrcLength, Endianness.Little);
            if (crc == actualCrc)
            {
                return true;
            }

            actualCrc = EndianAwareBitConverter.ToUInt16(EscapedPacket, EscapedPacket.Length - CrcLength, Endianness.Big);
            return crc == actualCrc;
        }


        /// <summary>
        ///   Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        ///   A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            string toString = string.Format("[{0}] ({1}) TX:{2:X2} RX:{3:X2}", StringPacket, BitConverter.ToString(Data), Sender, Receiver);
            if (Elapsed.TotalMilliseconds > 1.0)
            {
                toString += $" Age: {Elapsed.TotalMilliseconds:N0} ms";
            }
            return toString;
        }

        /// <summary>
        ///   Creates a <see cref="CanFrame" /> instance from the specified packet.
        /// </summary>
        /// <param name="canPacket">The CAN packet array.</param>
        /// <param name="offset">accumulated time offset from platform lag before receiving.</param>
        /// <returns>A <see cref="CanFrame" /> instance.</returns>
        public static CanFrame Create(byte[] canPacket, TimeSpan? offset = null)
        {
            if (IsCanOpenPacket(canPacket))
            {
                return new CanOpenFrame(canPacket) { _timeOffset = offset };
            }
            return new IsoCanFrame(canPacket) { _timeOffset = offset };
        }

        /// <summary>
        ///   Gets a value indicating whether this <see cref="CanFrame" /> is a can open packet.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the packet is a can open packet; otherwise, <c>false</c>.
        /// </value>
        public bool IsCanOpen
        {
            get { return IsCanOpenPacket(EscapedPacket ?? RawPacket); }
        }


        /// <summary>
        ///   Determines whether the specified CAN packet is a can open packet.
        /// </summary>
        /// <param name="canPacket">The can packet.  This can include escape sequences.</param>
        /// <returns>
        ///   <c>true</c> if the specified can packet is can open packet; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsCanOpenPacket(byte[] canPacket)
        {
            if (canPacket.Length >= 16 && canPacket[1] == 0 &&
                EndianAwareBitConverter.ToUInt16(canPacket, 3, Endianness.Little) >> 3 > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates the data frames.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static CanFrame[] CreateDataFrames(CanData data)
        {
            if (!data.IsCanOpen)
            {
                return IsoCanFrame.CreateIsoDataFrames(data);
            }

            return CanOpenFrame.CreateCanOpenFrames(data);
        }

        /// <summary>
        /// Performs an equality check.
        /// </summary>
        /// <param name="left">The left object.</param>
        /// <param name="right">The right object.</param>
        /// <returns></returns>
        public static bool operator ==(CanFrame left, CanFrame right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// Performs an inequality check.
        /// </summary>
        /// <param name="left">The left object.</param>
        /// <param name="right">The right object.</param>
        /// <returns></returns>
        public static bool operator !=(CanFrame left, CanFrame right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Escapes a data byte.
        /// </summary>
        /// <param name="dataByte">The byte.</param>
        /// <returns>The escaped data.</returns>
        protected static IEnumerable<byte> EscapeDataByte(byte dataByte)
        {
            if (EscFlag == dataByte || dataByte == Stx || dataByte == Etx)
            {
                return new[] {(byte)EscFlag, dataByte};
            }
            return new[] {dataByte};
        }

        /// <summary>
        /// Escapes data by providing an escape byte.
        /// </summary>
        /// <param name="dataBytes">The data bytes.</param>
        /// <returns></returns>
        protected static IEnumerable<byte> EscapeData(IEnumerable<byte> dataBytes)
        {
            return dataBytes.SelectMany(EscapeDataByte);
        }
    }
}
