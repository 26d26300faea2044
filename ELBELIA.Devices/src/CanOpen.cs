using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace ELBELIA.Devices
{
    internal static class CanOpen
    {
        /// <summary>
        /// Gets the length of data that can be carried in this packet type.
        /// </summary>
        /// <returns></returns>
        public static int GetPacketDataLength(PacketType type)
        {
            switch (type)
            {
                case PacketType.SdoResponse:
                case PacketType.SdoRequest:
                    return 4;

                case PacketType.Nmt:
                case PacketType.Tpdo1:
                case PacketType.Tpdo2:
                case PacketType.Tpdo3:
                case PacketType.Tpdo4:
                case PacketType.Rpdo1:
                case PacketType.Rpdo2:
                case PacketType.Rpdo3:
                case PacketType.Rpdo4:
                case PacketType.ErrorPdo:
                    return 8;

                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        public static PacketType GetRpdoPacketTypeFromIndex(byte index)
        {
            switch (index)
            {
                case 1:
                    return PacketType.Rpdo1;

                case 2:
                    return PacketType.Rpdo2;

                case 3:
                    return PacketType.Rpdo3;

                case 4:
                    return PacketType.Rpdo4;
            }
            throw new ArgumentOutOfRangeException("index");
        }

        public static PacketType GetTpdoPacketTypeFromIndex(byte index)
        {
            switch (index)
            {
                case 1:
                    return PacketType.Tpdo1;

                case 2:
                    return PacketType.Tpdo2;

                case 3:
                    return PacketType.Tpdo3;

                case 4:
                    return PacketType.Tpdo4;
                default:
                    throw new ArgumentOutOfRangeException("index");
            }
        }


        [Localizable(false)]
        public static string GetPacketTypeName(PacketType type)
        {
            switch (type)
            {
                case PacketType.Nmt:
                    return "Nmt";

                case PacketType.SdoResponse:
                    return "SdoResponse";

                case PacketType.SdoRequest:
                    return "SdoRequest";

                case PacketType.Tpdo1:
                    return "Pdo1";

                case PacketType.Tpdo2:
                    return "Pdo2";

                case PacketType.Tpdo3:
                    return "Pdo3";

                case PacketType.Tpdo4:
                    return "Pdo4";

                case PacketType.Rpdo1:
                    return "Rpdo1";

                case PacketType.Rpdo2:
                    return "Rpdo2";

                case PacketType.Rpdo3:
                    return "Rpdo3";

                case PacketType.Rpdo4:
                    return "Rpdo4";
                
                case PacketType.ErrorPdo:
                    return "Error";

                default:
                    throw new ArgumentException("Unknown packet type.");
            }
        }

        /// <summary>
        /// Determines if a packet has a response command (and should be expecting one).
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns><c>true</c> if the <see cref="PacketType"/> has an expected response; otherwise, <c>false</c>.</returns>
        public static bool PacketTypeHasReply(PacketType type)
        {
            return type == PacketType.SdoRequest;
        }

        /// <summary>
        /// Checks if the specified PacketType type is unsolicited. Being unsolicited means that it be spontaneously sent
        /// and is not expecting or requiring a reply message.
        /// </summary>
        /// <param name="type">The type of packet.</param>
        /// <returns>True if the packet is unsolicited; false if the packet is solicited.</returns>
        public static bool IsPacketTypeUnsolicited(PacketType type)
        {
            // all types except for 'SdoResponse' are unsolicited.
            return type != PacketType.SdoResponse;
        }

        /// <summary>
        /// Checks if the packet is part of the SDO set (i.e. Request or Response)
        /// </summary>
        /// <param name="type">Type of the packet</param>
        /// <returns>True if the packet is part of the SDO set; false if not.</returns>
        public static bool IsSdoPacketType(PacketType type)
        {
            return type == PacketType.SdoRequest || type == PacketType.SdoResponse;
        }
    }
}
