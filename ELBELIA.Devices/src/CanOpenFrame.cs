/*
 * Encodes and decodes CANopen frames carried inside the byte framing that CanFrame provides.
 * Parsing reads the identifier from the escaped packet and splits it into a function code and a
 * node id. The function code picks the packet type and decides whether the node id is the sender
 * or the receiver. ToCanOpenFrame goes the other way: it builds the identifier from the packet
 * type and an address, writes the payload padded to eight bytes with a CRC, and then parses its
 * own bytes through the constructor. ToCanData turns a parsed frame back into CanData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELVEREN.Common;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Most ELBELIA Devices use a CanOpen protocol with devices positively acknowledging all 
    /// messages.
    /// 
    /// This protocol frame seems to be able to use node addressing which isn't supported by the 
    /// other module types
    /// </summary>
    public class CanOpenFrame : CanFrame
    {
        //Service Classes
        public const int Tpdo1Base = 0x180;
        /// <summary>
        /// Like Tpdo1Base above, each base is a frame identifier with the node id bits cleared, so
        /// adding a node id from 0x01 to 0x7F gives the full identifier. For example, Tpdo2Base + 5
        /// = 0x285. The constructor recovers the base by masking with 0xff80.
        /// </summary>
        public const int Tpdo2Base = 0x280;
        public const int Tpdo3Base = 0x380;
        public const int Tpdo4Base = 0x480;
        public const int ErrorPdoBase = 0x080;
        public const int Rpdo1Base = 0x200;
        public const int Rpdo2Base = 0x300;
        public const int Rpdo3Base = 0x400;
        public const int Rpdo4Base = 0x500;
        public const int SdoRequestBase = 0x600;
        public const int SdoResponseBase = 0x580;
        public const int NmtMessageBase = 0x700;
        public const int NorvatecEmptyData = 0;

        /// <summary>
        /// Which of _sender and _receiver comes from the node id depends on the function code, and
        /// explicit constructor arguments can replace either one. A side that is neither derived
        /// nor supplied keeps the default of 0.
        /// </summary>
        private readonly byte _sender;
        private readonly byte _receiver;
        private readonly byte _nodeId;

        /// <summary>
        /// Passing 0xFF for both addresses means both are taken only from the identifier, as the
        /// checks at the end of the main constructor treat 0xFF as "not given".
        /// </summary>
        public CanOpenFrame(byte[] rawPacket) : this(rawPacket, 0xFF, 0xFF){}

        public CanOpenFrame(byte[] rawPacket, byte sender, byte receiver) : base(rawPacket)
        {
            // The identifier is stored shifted left by three inside two little-endian bytes. For
            // example, id 0x601 is written as 0x3008, bytes 08 30, and reading 0x3008 >> 3 gives
            // back 0x601.
            Id = EndianAwareBitConverter.ToUInt16(EscapedPacket, 2, Endianness.Little) >> 3;
            // The frame-format byte follows the two identifier bytes, and only its RTR bit is read
            // here.
            var extendedFrameFormat = EscapedPacket[4];
            IsRemoteTransmissionRequest = (extendedFrameFormat & RTR) != 0;

            // Masking with 0xff80 keeps everything above the low seven bits. For example, Id 0x185
            // gives FunctionCode 0x180 and node id 0x05, and Id 0x601 gives 0x600 and 0x01.
            FunctionCode = Id & 0xff80;
            _nodeId = (byte)(Id - FunctionCode);
            // Types that a node transmits (NMT, SDO response, TPDOs, error PDO) treat the node id
            // as the sender. SDO requests and RPDOs are addressed to the node, so there the node
            // id is the receiver.
            switch (FunctionCode)
            {
                case NmtMessageBase:
                    PacketType = PacketType.Nmt;
                    _sender = _nodeId;
                    break;
                case SdoRequestBase:
                    PacketType = PacketType.SdoRequest;
                    _receiver = _nodeId;
                    break;
                case SdoResponseBase:
                    PacketType = PacketType.SdoResponse;
                    _sender = _nodeId;
                    break;
                case Tpdo1Base:
                    PacketType = PacketType.Tpdo1;
                    _sender = _nodeId;
                    break;
                case Tpdo2Base:
                    PacketType = PacketType.Tpdo2;
                    _sender = _nodeId;
                    break;
                case Tpdo3Base:
                    PacketType = PacketType.Tpdo3;
                    _sender = _nodeId;
                    break;
                case Tpdo4Base:
                    PacketType = PacketType.Tpdo4;
                    _sender = _nodeId;
                    break;
                case Rpdo1Base:
                    PacketType = PacketType.Rpdo1;
                    _receiver = _nodeId;
                    break;
                case Rpdo2Base:
                    PacketType = PacketType.Rpdo2;
                    _receiver = _nodeId;
                    break;
                case Rpdo3Base:
                    PacketType = PacketType.Rpdo3;
                    _receiver = _nodeId;
                    break;
                case Rpdo4Base:
                    PacketType = PacketType.Rpdo4;
                    _receiver = _nodeId;
                    break;
                case ErrorPdoBase:
                    PacketType = PacketType.ErrorPdo;
                    _sender = _nodeId;
                    break;
                // For an unrecognised function code neither address is set from the node id, so
                // both stay 0 unless the caller supplies them.
                default:
                    PacketType = PacketType.UnknownCanOpen;
                    break;
            }
            // Caller-supplied addresses take precedence over those derived from the identifier.
            // ToCanOpenFrame relies on this to keep the sender and receiver from its CanData.
            if (sender != 0xFF)
            {
                _sender = sender;
            }
            if (receiver != 0xFF)
            {
                _receiver = receiver;
            }
        }

        /// <summary>
        /// Rejects non-CANopen data, then always returns a single-element array, since
        /// ToCanOpenFrame never splits data across frames.
        /// </summary>
        public static CanFrame[] CreateCanOpenFrames(CanData data)
        {
            if (!data.IsCanOpen)
            {
                throw new InvalidOperationException("CanData must be CANOpen data");
            }
            var frame = ToCanOpenFrame(data);
            return new CanFrame[] { frame };
        }

        public static CanOpenFrame ToCanOpenFrame(CanData data)
        {
            // Data longer than the per-type limit throws instead of being split. Null Data skips
            // this check and sends no payload bytes beyond any SDO header.
            var maxLength = CanOpen.GetPacketDataLength(data.PacketType);
            if (data.Data != null && data.Data.Length > maxLength)
            {
                throw new NotSupportedException("CAN open block transfers are not yet supported");
            }

            int frameId;
            byte messageLength;
            switch (data.PacketType)
            {
                case PacketType.Nmt:
                    // NMT uses the sender as the node id unless the sender is 0, in which case it
                    // falls back to the receiver.
                    frameId = NmtMessageBase + (data.Sender == 0 ? data.Receiver : data.Sender);
                    // NMT declares a length of 1 when there is no data, although no data byte is
                    // written and the payload is zero-padded.
                    messageLength = (byte)((data.Data != null) ? data.Data.Length : 1);
                    break;
                case PacketType.SdoRequest:
                    frameId = SdoRequestBase + data.Receiver;
                    // SDO frames always declare 8 bytes, matching the header plus data padded to
                    // eight below.
                    messageLength = 8;
                    break;
                case PacketType.SdoResponse:
                    frameId = SdoResponseBase + data.Sender;
                    messageLength = 8;
                    break;
                case PacketType.Tpdo1:
                case PacketType.Tpdo2:
                case PacketType.Tpdo3:
                case PacketType.Tpdo4:
                    // Transmit PDOs are keyed by the sending node and receive PDOs by the
                    // receiving node, mirroring the split the constructor uses when parsing.
                    frameId = GetPdoIdBase(data.PacketType) + data.Sender;
                    messageLength = (byte)(data.Data?.Length ?? 0);
                    break;
                case PacketType.Rpdo1:
                case PacketType.Rpdo2:
                case PacketType.Rpdo3:
                case PacketType.Rpdo4:
                    frameId = GetPdoIdBase(data.PacketType) + data.Receiver;
                    messageLength = (byte)(data.Data?.Length ?? 0);
                    break;
                // Any other type, ErrorPdo included, throws here even though GetPdoIdBase has a
                // base for it.
                default:
                    throw new InvalidOperationException("Invalid CANOpen packet type");
            }

            // Worked example: an SDO request to node 1 gives frameId 0x601. Shifted left three,
            // that is 0x3008, which is written little-endian as 08 30 and then escaped.
            var escapedIdentifier = EndianAwareBitConverter.GetBytes((short)((ushort)frameId << 3), Endianness.Little);
            // The frame starts with Stx and two zero bytes ahead of the identifier.
            var bytes = new List<byte> { Stx, 0, 0 };
            bytes.AddRange(EscapeData(escapedIdentifier));

            // The frame-format byte carries the RTR flag, which the constructor reads back from
            // the same position.
            var remoteTransmit = (byte)FrameFormat;
            if (data.IsRemoteTransmissionRequest)
            {
                remoteTransmit |= RTR;
            }
            bytes.Add(remoteTransmit);
            bytes.Add(messageLength);

            var actualPayloadLength = 0;
            // SDO payloads begin with a four-byte header: the command specifier, then the index
            // big-endian, then the subindex. ToCanData reads the header back at offsets 0, 1–2 and
            // 3.
            if (CanOpen.IsSdoPacketType(data.PacketType))
            {
                bytes.AddRange(EscapeDataByte((byte)data.CommandSpecifier));
                foreach (var @byte in EndianAwareBitConverter.GetBytes(data.Index, Endianness.Big))
                {
                    bytes.AddRange(EscapeDataByte(@byte));
                }
                bytes.AddRange(EscapeDataByte(data.SubIndex));
                actualPayloadLength += 4;
            }
            if (data.Data != null)
            {
                bytes.AddRange(EscapeData(data.Data));
                actualPayloadLength += data.Data.Length;
            }

            // Zero padding brings the payload to eight bytes. For example, an SDO with 2 data
            // bytes has 4 + 2 = 6, so 2 zeros are added. A total above eight makes
            // Enumerable.Repeat throw ArgumentOutOfRangeException.
            bytes.AddRange(Enumerable.Repeat((byte)0, 8 - actualPayloadLength));
            // The CRC is generated over every byte collected so far, starting with Stx, and only
            // Etx follows it.
            bytes.AddRange(GenerateCrc(bytes));
            bytes.Add(Etx);
            // The built bytes are parsed again so that Id, FunctionCode and PacketType come from
            // the same code path as received frames. The explicit sender and receiver then replace
            // the addresses derived from the identifier.
            return new CanOpenFrame(bytes.ToArray(), data.Sender, data.Receiver) { IsRemoteTransmissionRequest = data.IsRemoteTransmissionRequest };
        }

        /// <summary>
        /// Parsed frames take this from the RTR bit. Frames from ToCanOpenFrame also get it from
        /// the object initializer.
        /// </summary>
        public bool IsRemoteTransmissionRequest { get; private set; }

        public override byte Receiver
        {
            get { return _receiver; }
        }

        public override byte Sender
        {
            get { return _sender; }
        }

        public override PacketType PacketType { get; }

        public override CanData ToCanData()
        {
            // SDO payloads are split into the command specifier (Data[0]), a big-endian index
            // (Data[1..2]), the subindex (Data[3]) and the remaining bytes. Each branch stamps the
            // timestamp as now minus Elapsed.
            if (PacketType == PacketType.SdoRequest || PacketType == PacketType.SdoResponse)
            {
                var canData = new CanData((CanOpenSdoCommandSpecifiers)Data[0],
                    EndianAwareBitConverter.ToInt16(Data, 1, Endianness.Big), Data[3], Sender, Receiver,
                    Data.SubArray(4, Data.Length - 4), PacketType);
                canData.Timestamp = DateTime.Now.Subtract(Elapsed);
                return canData;
            }
            // NMT and TPDO1 frames pass 0 as the leading CanData argument and the whole payload as
            // data.
            if (PacketType == PacketType.Nmt || PacketType == PacketType.Tpdo1)
            {
                var canData = new CanData(0, Sender, Receiver, Data, PacketType);
                canData.Timestamp = DateTime.Now.Subtract(Elapsed);
                return canData;
            }
            // Only this empty-payload branch copies the RTR flag onto the CanData.
            if (Data.Length == 0)
            {
                var canData = new CanData(0, Sender, Receiver, Data, PacketType);
                canData.IsRemoteTransmissionRequest = IsRemoteTransmissionRequest;
                canData.Timestamp = DateTime.Now.Subtract(Elapsed);
                return canData;
            }

            {
                // Any other frame passes its first payload byte as the leading CanData argument
                // and still passes the whole payload as data.
                var canData = new CanData(Data[0], Sender, Receiver, Data, PacketType);
                canData.Timestamp = DateTime.Now.Subtract(Elapsed);
                return canData;
            }
        }

        public int FunctionCode { get; }

        /// <summary>
        /// This is the low seven bits of Id, taken whether or not the function code is recognised.
        /// </summary>
        public int NodeId => _nodeId;

        public int Id { get; }

        /// <summary>
        /// Prints Id as three hex digits and both addresses as two, and appends the age only when
        /// Elapsed exceeds 1 ms.
        /// </summary>
        public override string ToString()
        {
            var result = $"({BitConverter.ToString(Data)}) ID:{Id:X3} TX:{Sender:X2} RX:{Receiver:X2} [{StringPacket}]";
            if (Elapsed.TotalMilliseconds > 1)
            {
                result += $" Age: {Elapsed.TotalMilliseconds:N0} ms";
            }
            return result;
        }

        /// <summary>
        /// Maps each PDO packet type to its identifier base and throws ArgumentOutOfRangeException
        /// for every other type.
        /// </summary>
        private static int GetPdoIdBase(PacketType packetType)
        {
            switch (packetType)
            {
                case PacketType.Tpdo1:
                    return Tpdo1Base;
                case PacketType.Tpdo2:
                    return Tpdo2Base;
                case PacketType.Tpdo3:
                    return Tpdo3Base;
                case PacketType.Tpdo4:
                    return Tpdo4Base;
                case PacketType.Rpdo1:
                    return Rpdo1Base;
                case PacketType.Rpdo2:
                    return Rpdo2Base;
                case PacketType.Rpdo3:
                    return Rpdo3Base;
                case PacketType.Rpdo4:
                    return Rpdo4Base;
                case PacketType.ErrorPdo:
                    return ErrorPdoBase;
                default:
                    throw new ArgumentOutOfRangeException(nameof(packetType), packetType, null);
            }
        }
    }
}
