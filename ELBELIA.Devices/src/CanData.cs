using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using ELBELIA.Devices.Properties;
using SELVEREN.Common;

namespace ELBELIA.Devices
{
    /// <summary>
    ///   Represents CAN messages.
    /// </summary>
    public class CanData
    {
        /// <summary>
        ///   Gets or sets the host node id to use for determining CAN addresses. This should only be used in environments where multiple host nodes may send messages.
        /// </summary>
        /// <value>
        ///   The host node id.
        /// </value>
        public static byte? HostNodeId
        {
            get;
            set;
        }

        /// <summary>
        ///   Creates a Rpdo CAN data packet using the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="index">The index of the Rpdo command.</param>
        /// <param name="receiver">The receiver.</param>
        /// <returns>The instance of <see cref="CanData" /> containing the Rpdo data.</returns>
        public static CanData CreateRpdoData(byte[] data, byte index, byte receiver)
        {
            return new CanData(index, 0, receiver, data, CanOpen.GetRpdoPacketTypeFromIndex(index));
        }


        /// <summary>
        ///   Creates the RPDO 1 data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="receiver">The receiver.</param>
        /// <returns></returns>
        public static CanData CreateRpdo1Data(byte[] data, byte receiver)
        {
            return CreateRpdoData(data, 1, receiver);
        }

        /// <summary>
        ///   Creates the RPDO 2 data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="receiver">The receiver.</param>
        /// <returns></returns>
        public static CanData CreateRpdo2Data(byte[] data, byte receiver)
        {
            return CreateRpdoData(data, 2, receiver);
        }

        /// <summary>
        ///   Creates the RPDO 3 data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="receiver">The receiver.</param>
        /// <returns></returns>
        public static CanData CreateRpdo3Data(byte[] data, byte receiver)
        {
            return CreateRpdoData(data, 3, receiver);
        }


        /// <summary>
        ///   Creates the RPDO 4 data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="receiver">The receiver.</param>
        /// <returns></returns>
        public static CanData CreateRpdo4Data(byte[] data, byte receiver)
        {
            return CreateRpdoData(data, 4, receiver);
        }

        /// <summary>
        ///   Creates a Tpdo CAN data packet using the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="index">The index of the Tpdo command.</param>
        /// <param name="sender">The sender.</param>
        /// <returns>The instance of <see cref="CanData" /> containing the Tpdo data.</returns>
        public static CanData CreateTpdoData(byte[] data, byte index, byte sender)
        {
            return new CanData(ObjectExtensions.NullableFlatMap(data, d => (byte?) d[0]) ?? 0, sender, 0, data, CanOpen.GetTpdoPacketTypeFromIndex(index));
        }


        /// <summary>
        ///   Creates the TPDO 1 data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="sender">The sender.</param>
        /// <returns></returns>
        public static CanData CreateTpdo1Data(byte[] data, byte sender)
        {
            return CreateTpdoData(data, 1, sender);
        }

        /// <summary>
        ///   Creates the TPDO 2 data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="sender">The sender.</param>
        /// <returns></returns>
        public static CanData CreateTpdo2Data(byte[] data, byte sender)
        {
            return CreateTpdoData(data, 2, sender);
        }

        /// <summary>
        ///   Creates the TPDO 3 data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="sender">The sender.</param>
        /// <returns></returns>
        public static CanData CreateTpdo3Data(byte[] data, byte sender)
        {
            return CreateTpdoData(data, 3, sender);
        }

        /// <summary>
        ///   Creates the TPDO 4 data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="sender">The sender.</param>
        /// <returns></returns>
        public static CanData CreateTpdo4Data(byte[] data, byte sender)
        {
            return CreateTpdoData(data, 4, sender);
        }

        /// <summary>
        /// Creates the TDPO 4 RTR request data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="receiver">The receiver.</param>
        /// <returns></returns>
        public static CanData CreateTdpo4RTRData(byte[] data, byte receiver)
        {
            var canData = CreateTpdo4Data(data, receiver);
            canData.IsRemoteTransmissionRequest = true;
            return canData;
        }

        /// <summary>
        ///   Creates a CAN data packet containing error information using the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="sender">The sender.</param>
        /// <returns>The instance of <see cref="CanData" /> containing the error data contained in <paramref name="data" />.</returns>
        public static CanData CreateErrorData(byte[] data, byte sender)
        {
            return new CanData(0, sender, 0, data, PacketType.ErrorPdo);
        }

        /// <summary>
        /// Creates the SDO request.
        /// </summary>
        /// <param name="isWriteRequest">if set to <c>true</c> [is write request].</param>
        /// <param name="index">The SDO index.</param>
        /// <param name="subIndex">The sub index.</param>
        /// <param name="receiver">The receiver.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static CanData CreateSdoRequest(bool isWriteRequest, short index, byte subIndex, byte receiver, byte[] data = null)
        {
            return new CanData(isWriteRequest ? CanOpenSdoCommandSpecifiers.WriteRequest : CanOpenSdoCommandSpecifiers.ReadRequest, index, subIndex, receiver, receiver, data, PacketType.SdoRequest);
        }

        /// <summary>
        /// Creates the SDO request.
        /// </summary>
        /// <param name="isWriteRequest">if set to <c>true</c> [is write request].</param>
        /// <param name="sdoIndex">Index of the SDO.</param>
        /// <param name="subIndex">The sub index.</param>
        /// <param name="data">The data.</param>
        /// <param name="receiver">The receiver.</param>
        /// <returns></returns>
        public static CanData CreateSdoRequest(bool isWriteRequest, short sdoIndex, byte subIndex, byte[] data, byte receiver)
        {
            return CreateSdoRequest(isWriteRequest, sdoIndex, subIndex, receiver, data);
        }

        /// <summary>
        /// Creates the SDO response.
        /// </summary>
        /// <param name="commandSpecifier">The command specifier.</param>
        /// <param name="index">The SDO index.</param>
        /// <param name="subIndex">The sub index.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="receiver">The receiver.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static CanData CreateSdoResponse(CanOpenSdoCommandSpecifiers commandSpecifier, short index, byte subIndex, byte sender, byte receiver, byte[] data = null)
        {
            return new CanData(commandSpecifier, index, subIndex, sender, receiver, data, PacketType.SdoResponse);
        }


        /// <summary>
        /// Creates the NMT.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="sender">The sender.</param>
        /// <returns></returns>
        public static CanData CreateNmtData(byte[] data, byte sender)
        {
            return new CanData(0, sender, 0, data, PacketType.Nmt);
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="CanData" /> class.
        /// </summary>
        /// <param name="commandId">The Command ID.</param>
        /// <param name="sequenceNumber">The Sequence Number.</param>
        /// <param name="sender">The Sender.</param>
        /// <param name="receiver">The Receiver.</param>
        /// <param name="data">Any additional Data.</param>
        public CanData(byte commandId, byte sequenceNumber, byte sender, byte receiver, byte[] data)
        {
            Data = data;
            Receiver = receiver;
            Sender = sender;
            SequenceNumber = sequenceNumber;
            CommandId = commandId;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="CanData"/> class.
        /// </summary>
        /// <param name="commandSpecifier">The command specifier.</param>
        /// <param name="index">The index.</param>
        /// <param name="subIndex">The sub index.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="receiver">The receiver.</param>
        /// <param name="data">The data.</param>
        /// <param name="packetType">Type of the packet.</param>
        public CanData(CanOpenSdoCommandSpecifiers commandSpecifier, short index, byte subIndex, byte sender, byte receiver, byte[] data, PacketType packetType)
        {
            Data = data;
            Receiver = receiver;
            Sender = sender;
            CommandSpecifier = commandSpecifier;
            Index = index;
            SubIndex = subIndex;
            IsCanOpen = true;
            PacketType = packetType;
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="CanData" /> class.
        /// </summary>
        /// <param name="commandId">The Command ID.</param>
        /// <param name="receiver">The Receiver.</param>
        /// <param name="data">Any additional Data.</param>
        public CanData(byte commandId, byte receiver, byte[] data)
            : this(commandId, 0, 0, receiver, data)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CanData"/> class.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="receiver">The receiver.</param>
        /// <param name="data">The data.</param>
        /// <param name="packetType">Type of the packet.</param>
        public CanData(byte index, byte sender, byte receiver, byte[] data, PacketType packetType)
            : this(0, index, 0, sender, receiver, data, packetType)
        {
            if (packetType == PacketType.SdoRequest || packetType == PacketType.SdoResponse)
            {
                throw new InvalidOperationException(
                    "Use the other constructor for SDO CAN open packets so command specifier can be specified");
            }
        }


        /// <summary>
        ///   Gets the command id.
        /// </summary>
        /// <value>
        ///   The command id.
        /// </value>
        public byte CommandId
        {
            get; private set;
        }

        /// <summary>
        ///   Gets or sets the data.
        /// </summary>
        /// <value>
        ///   The data.
        /// </value>
        public byte[] Data
        {
            get;            
            internal set;
        }

        /// <summary>
        ///   Gets the receiver.
        /// </summary>
        /// <value>
        ///   The receiver.
        /// </value>
        public byte Receiver
        {
            get; private set;
        }

        /// <summary>
        ///   Gets the sender.
        /// </summary>
        /// <value>
        ///   The sender.
        /// </value>
        public byte Sender
        {
            get; private set;
        }

        /// <summary>
        ///   Gets the sequence number.
        /// </summary>
        /// <value>
        ///   The sequence number.
        /// </value>
        public byte SequenceNumber
        {
            get; internal set;
        }

        /// <summary>
        /// Gets the command specifier.
        /// </summary>
        /// <value>
        /// The command specifier.
        /// </value>
        public CanOpenSdoCommandSpecifiers CommandSpecifier
        {
            get; private set;
        }

        /// <summary>
        /// Gets the index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public Int16 Index
        {
            get; private set;
        }

        /// <summary>
        /// Gets the sub index.
        /// </summary>
        /// <value>
        /// The sub index.
        /// </value>
        public byte SubIndex
        {
            get; private set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is can open.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is can open; otherwise, <c>false</c>.
        /// </value>
        public bool IsCanOpen
        {
            get; private set;
        }

        /// <summary>
        /// Gets the type of the packet.
        /// </summary>
        /// <value>
        /// The type of the packet.
        /// </value>
        public PacketType PacketType
        {
            get; private set;
        }

        /// <summary>
        ///   Gets the time at which this instance was received.
        /// </summary>
        /// <value>
        ///   The time at which this instance was received.
        /// </value>
        public DateTime? Timestamp
        {
            get; protected internal set;
        }

        /// <summary>
        /// Gets a value indicating whether this CAN data packet is a remote transmission request.
        /// </summary>
        /// <value>
        /// <c>true</c> if this packet is a remote transmission request; otherwise, <c>false</c>.
        /// </value>
        public bool IsRemoteTransmissionRequest
        {
            get; protected internal set;
        }

        /// <summary>
        /// Gets the universal command identifier. This is a unique number used to identify a CAN data packet by command type.
        /// </summary>
        /// <returns>The command identifier.</returns>
        public short GetUniversalCommandId()
        {
            if (!IsCanOpen)
            {
                return CommandId;
            }

            return GetCommandId(PacketType, Sender, Index);
        }


        /// <summary>
        ///   Converts to Can Open Format.
        /// </summary>
        /// <returns>A Can Open Frame Data struct.</returns>
        public CanOpenFrame ToCanOpenFrame()
        {
            return CanOpenFrame.ToCanOpenFrame(this);
        }

        /// <summary>
        /// Gets the command identifier based on the packet type and the node id.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="nodeId">The node id.</param>
        /// <param name="index">The index; used for RPDO, TPDO, and SDO.</param>
        /// <returns>The command identifier.</returns>
        public static short GetCommandId(PacketType type, byte nodeId, short index = 0)
        {
            switch (type)
            {
                case PacketType.SdoResponse:
                    return index;

                case PacketType.SdoRequest:
                    return index;

                case PacketType.Nmt:
                    return (short)(CanOpenFrame.NmtMessageBase + nodeId);

                case PacketType.Tpdo1:
                    return (short)(CanOpenFrame.Tpdo1Base + nodeId);

                case PacketType.Tpdo2:
                    return (short)(CanOpenFrame.Tpdo2Base + nodeId + index);

                case PacketType.Tpdo3:
                    return (short)(CanOpenFrame.Tpdo3Base + nodeId + index);

                case PacketType.Tpdo4:
                    return (short)(CanOpenFrame.Tpdo4Base + nodeId + index);

                case PacketType.Rpdo1:
                    return (short)(CanOpenFrame.Rpdo1Base + nodeId);

                case PacketType.Rpdo2:
                    return (short)(CanOpenFrame.Rpdo2Base + nodeId + index);

                case PacketType.Rpdo3:
                    return (short)(CanOpenFrame.Rpdo3Base + nodeId + index);

                case PacketType.Rpdo4:
                    return (short)(CanOpenFrame.Rpdo4Base + nodeId + index);

                case PacketType.ErrorPdo:
                    return (short)(CanOpenFrame.ErrorPdoBase + nodeId + index);

                default:
                    throw new ArgumentException("Unknown packet type.");
            }
        }

        /// <summary>
        /// Gets the slave take address.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException"></exception>
        public byte GetSlaveCanAddress()
        {
            if (IsCanOpen)
            {
                if (Sender == 0)
                {
                    return Receiver;
                }

                if(Receiver == 0)
                {
                    return Sender;
                }

                if (Sender == HostNodeId)
                {
                    return Receiver;
                }
                if (Receiver == HostNodeId)
                {
                    return Sender;
                }
            }

            if (Sender != 0)
            {
                return Sender;
            }
            if (Receiver != 0)
            {
                return Receiver;
            }

            if (Sender == 0)
            {
                return Receiver;
            }
            if (Receiver == 0 || Receiver == 0xFF)
            {
                return Sender;
            }

            throw new InvalidOperationException(string.Format(Resource.CanData_GetSlaveCanAddress_Could_not_determine_CAN_Address_from_can_data_with_sender__0_X2__and_receiver__1_X2_, Sender, Receiver));
        }

        /// <summary>
        ///   Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        ///   A <see cref="System.String" /> that represents this instance.
        /// </returns>
        [Localizable(false)]
        public override string ToString()
        {
            if (IsCanOpen)
            {
                return string.Format("{0} TX: {1:X2} T: {2:HH:mm:ss.fff} ({3})", PacketType, Sender, Timestamp, BitConverter.ToString(Data ?? new byte[0]));
            }

            return string.Format("ID: {0:X2}, RX: {1:X2}, TX: {2:X2}, T: {3:HH:mm:ss.fff} ({4})", GetUniversalCommandId(), Receiver, Sender, Timestamp, BitConverter.ToString(Data ?? new byte[0]));
        }
    }
}
