using System;
using System.Collections.Generic;

namespace ELBELIA.Devices
{
	/// <summary>
	///     CAN frame that uses the 29 bit extended ID scheme defined in ISO11783, a proprietary extension to
	///     the CAN spec used for serial communications applications in agricultural vehicles.
	/// </summary>
	public class IsoCanFrame : CanFrame
	{
		private const int ID1_PRIORITY_MASK = 0xE0; // Mask: 1110 0000
		private const int ID1_RESERVED_MASK = 0x10; // Mask: 0001 0000
		private const int ID1_DATA_PAGE_MASK = 0x8; // Mask: 0000 1000
		private const int ID1_PDU_FORMAT_MASK = 0x7; // Mask: 0000 0111
		private const int ID2_PDU_FORMAT_MASK = 0xF8; // Mask: 1111 1000
		private const int ID2_PDU_SPECIFIC_MASK = 0x7; // Mask: 0000 0111
		private const int ID3_PDU_SPECIFIC_MASK = 0xF8; // Mask: 1111 1000
		private const int ID3_SRC_ADDRESS_MASK = 0x7; // Mask: 0000 0111
		private const int ID4_SRC_ADDRESS_MASK = 0xF8; // Mask: 1111 1000
		private const int PRIORITY_ID1 = 5;
		public const int RESERVED_ID1 = 4;
		private const int DATA_PAGE_ID1 = 3;
		private const int PDU_FORMAT_ID1 = 5;
		private const int PDU_FORMAT_ID2 = 3;
		private const int PDU_SPECIFIC_ID2 = 5;
		private const int PDU_SPECIFIC_ID3 = 3;
		private const int SRC_ADDRESS_ID3 = 5;
		private const int SRC_ADDRESS_ID4 = 3;
		public const int PROP_A_PDU_FORMAT = 0xEF;
		public const int PGN1 = 254;
		public const int ISO11783_TP_DT = 235;
		public const int MultiPacketTransportProtocolPDU = 236;
		public const int MultiPacketRequestToSend = 16;
		public const int MultiPacketClearToSend = 17;
		public const int MultiPacketEndOfMessageAcknowledge = 19;
		public const int MultiPacketAbort = 255;
		public const int BroadcastAllAddress = 255;
		public const int MultiPacketPacketsToReceivePos = 3;
		public const int MultiPacketBytesToReceivePos = 1;

		private Iso11783ID? _id;
		private PacketType _packetType;

		/// <summary>
		///     Initializes a new instance of the IsoCanFrame class.
		/// </summary>
		/// <param name="rawPacket">The fully formed and escaped packet.</param>
		public IsoCanFrame(byte[] rawPacket) : base(rawPacket)
		{
		}

		/// <summary>
		///     Gets the 4 byte extended data identifier from the packet.
		///     See <see cref="Iso11783ID" /> for more detail.
		/// </summary>
		/// <returns>A <see cref="Iso11783ID" /> representing all the information in the identifier.</returns>
		private Iso11783ID Identifier
		{
			get
			{
				if (RawPacket.Length > 4)
				{
					return _id ?? (_id = new Iso11783ID
					{
						Priority = (byte)(RawPacket[1] >> PRIORITY_ID1),
						Reserved = (byte)((RawPacket[1] & ID1_RESERVED_MASK) >> RESERVED_ID1),
						DataPage = (byte)((RawPacket[1] & ID1_DATA_PAGE_MASK) >> DATA_PAGE_ID1),
						PduFormat = (byte)((RawPacket[1] << PDU_FORMAT_ID1) | (RawPacket[2] >> PDU_FORMAT_ID2)),
						PduSpec = (byte)((RawPacket[2] << PDU_SPECIFIC_ID2) | (RawPacket[3] >> PDU_SPECIFIC_ID3)),
						SrcAddr = (byte)((RawPacket[3] << SRC_ADDRESS_ID3) | (RawPacket[4] >> SRC_ADDRESS_ID4))
					}).Value;
				}
				return new Iso11783ID();
			}
		}

		/// <summary>
		///     Builds a byte array out of individual bytes formed from the bits of a
		///     <see cref="Iso11783ID" /> structure.
		/// </summary>
		/// <param name="identifier">An <see cref="Iso11783ID" /> to convert.</param>
		/// <returns>The converted identifier.</returns>
		public static byte[] IdentifierToByteArray(Iso11783ID identifier)
		{
			return new[]
			{
				(byte)((identifier.Priority << PRIORITY_ID1) | (identifier.Reserved << RESERVED_ID1) |
					   (identifier.DataPage << DATA_PAGE_ID1) | (identifier.PduFormat >> PDU_FORMAT_ID1)),
				(byte)((identifier.PduFormat << PDU_FORMAT_ID2) | (identifier.PduSpec >> PDU_SPECIFIC_ID2)),
				(byte)((identifier.PduSpec << PDU_SPECIFIC_ID3) | (identifier.SrcAddr >> SRC_ADDRESS_ID3)),
				(byte)(identifier.SrcAddr << SRC_ADDRESS_ID4)
			};
		}

		/// <summary>
		///     Gets the receiveing address of the frame.
		/// </summary>
		public override byte Receiver
		{
			get { return Identifier.PduSpec; }
		}

		/// <summary>
		///     Gets the sending address of the frame.
		/// </summary>
		public override byte Sender
		{
			get { return Identifier.SrcAddr; }
		}

		/// <summary>
		///     Gets the <see cref="PacketType" /> representing this packet.
		/// </summary>
		public override PacketType PacketType
		{
			get
			{
				if (Identifier.PduFormat == PROP_A_PDU_FORMAT)
				{
					return PacketType.Single;
				}
				if (Identifier.PduFormat == ISO11783_TP_DT)
				{
					return PacketType.MultiPacketData;
				}
				if (Identifier.PduFormat == MultiPacketTransportProtocolPDU) // Multipacket data start/end packet
				{
					switch (Data[0])
					{
						case MultiPacketClearToSend:
							return PacketType.ClearToSend;
						case MultiPacketEndOfMessageAcknowledge:
							return PacketType.EndOfMessage;
						case MultiPacketRequestToSend:
							return PacketType.RequestToSend;
						case MultiPacketAbort:
							return PacketType.AbortTransmission;
					}
				}
				return PacketType.Unknown;
			}
		}

		/// <summary>
		///     Converts the frame into a CanData object. Used to get unique packet IDs for retrieving
		///     processing responses. Returns null if the frame holds fewer than two data bytes.
		/// </summary>
		/// <returns>The Can data representing this frame.</returns>
		public override CanData ToCanData()
		{
			if (Data != null && Data.Length > 2)
			{
				return new CanData(Data[0], Data[1], Sender, Receiver, Data.SubArray(2, Data.Length - 2))
				{
					Timestamp = DateTime.Now.Subtract(Elapsed)
				};
			}
			if (Data != null && Data.Length > 1)
			{
				return new CanData(Data[0], Data[1], Sender, Receiver, null)
				{
					Timestamp = DateTime.Now.Subtract(Elapsed)
				};
			}
			return null;
		}

		/// <summary>
		///     Quickly creates a can frame from a given PDU format, destination address, and data block.
		/// </summary>
		/// <param name="pduFormat">The CANOpen PDU Format to create the frame for. This is ignored for multipacket frames.</param>
		/// <param name="receiverAddress">The destination address for the packet.</param>
		/// <param name="dataBytes">The data block to send with the packet.</param>
		/// <returns>A properly formatted CAN frame using the given parameters.</returns>
		public static CanFrame Create(byte pduFormat, byte receiverAddress, byte[] dataBytes)
		{
			return Create(pduFormat, receiverAddress, 0, dataBytes);
		}

		/// <summary>
		///     Gets an an array of CANFrames that fully represent the data contained in the data block. Provides guaranteed
		///     delivery if the data must be sent with multiple packets.
		/// </summary>
		/// <param name="data">
		///     A data block representing a 2 byte Can identifier,
		///     containing the values Protocol and PDU1 as in J1939, and some amount of data to send with the packet.
		///     PDU2 is ignored.
		/// </param>
		/// <returns>An array of Can Frames that can be directly sent across the CAN bus.</returns>
		public static CanFrame[] CreateIsoDataFrames(CanData data)
		{
			var identifier = new Iso11783ID
			{
				SrcAddr = data.Sender,
				DataPage = 0,
				Reserved = 0,
				PduSpec = data.Receiver,
				Priority = 0x6,
				PduFormat = (byte)(data.Data == null || data.Data.Length <= 6 ? PROP_A_PDU_FORMAT : ISO11783_TP_DT)
			};
			bool isSingle = identifier.PduFormat == PROP_A_PDU_FORMAT;
			byte[] identifierBytes = identifier.ToByteArray();
			var packet = new List<byte> { Stx };
			packet.AddRange(identifierBytes);
			packet.Add(FrameFormat);

			int dataLengthPosition = packet.Count;
			if (data.Data == null || data.Data.Length == 0)
			{
				packet.Add(2);
			}
			else if (data.Data.Length > 6)
			{
				packet.Add(8);
			}
			else
			{
				packet.Add((byte)(data.Data.Length + 2));
			}

			if (isSingle)
			{
				packet.AddRange(EscapeDataByte(data.CommandId));
				packet.AddRange(EscapeDataByte(data.SequenceNumber));
				byte singlePopulatedBytes = 8;
				for (int index = 0; index < 6; index++)
				{
					if (data.Data != null && index < data.Data.Length)
					{
						packet.AddRange(EscapeDataByte(data.Data[index]));
					}
					else
					{
						packet.Add(0xFF);
						--singlePopulatedBytes;
					}
				}
				if (singlePopulatedBytes > 0)
				{
					packet[dataLengthPosition] = singlePopulatedBytes;
				}
				packet.AddRange(GenerateCrc(packet));
				packet.Add(Etx);
				return new CanFrame[] { new IsoCanFrame(packet.ToArray()) };
			}

			var processedBytes = 2 + data.Data.Length;
			int numFrames = processedBytes / 7;
			if (processedBytes % 7 > 0) numFrames++;
			int totalPlacedBytes = 0;

			var framesToReturn = new CanFrame[numFrames];
			for (int count = 0; count < numFrames; count++)
			{
				byte numPopulatedBytes = 8;
				var currentFrame = new List<byte>(packet.ToArray());
				int processedBytesCount = 0;

				// The first sequence index is always 1
				var sequenceByte = EscapeDataByte((byte)(count + 1));
				currentFrame.AddRange(sequenceByte);
				processedBytesCount++;

				if (count == 0)
				{
					currentFrame.AddRange(EscapeDataByte(data.CommandId));
					processedBytesCount++;
					currentFrame.AddRange(EscapeDataByte(data.SequenceNumber));
					processedBytesCount++;
				}
				var dataBound = 8 - processedBytesCount;
				for (int i = 0; i < dataBound; i++)
				{
					if (totalPlacedBytes < data.Data.Length)
					{
						currentFrame.AddRange(EscapeDataByte(data.Data[totalPlacedBytes]));
					}
					else
					{
						--numPopulatedBytes;
						currentFrame.Add(0xFF);
					}
					++totalPlacedBytes;
				}
				if (numPopulatedBytes > 0)
				{
					currentFrame[dataLengthPosition] = numPopulatedBytes;
				}
				currentFrame.AddRange(GenerateCrc(currentFrame));
				currentFrame.Add(Etx);
				framesToReturn[count] = new IsoCanFrame(currentFrame.ToArray());
			}
			return framesToReturn;
		}

		/// <summary>
		///     Quickly creates a can frame from a given PDU format, destination address, optional source address, and data block.
		/// </summary>
		/// <param name="pduFormat">The CANOpen PDU Format to create the frame for. This is ignored for multipacket frames.</param>
		/// <param name="receiverAddress">The destination address for the packet.</param>
		/// <param name="source">The optional source address for the packet.</param>
		/// <param name="dataBytes">The data block to send with the packet.</param>
		/// <returns>A properly formatted CAN frame using the given parameters.</returns>
		internal static CanFrame Create(byte pduFormat, byte receiverAddress, byte source, byte[] dataBytes)
		{
			var identifier = new Iso11783ID
			{
				SrcAddr = source,
				DataPage = 0,
				Reserved = 0,
				PduSpec = receiverAddress,
				Priority = 0x6,
				PduFormat = pduFormat
			};
			byte[] identifierBytes = identifier.ToByteArray();
			var packet = new List<byte> { Stx };
			packet.AddRange(identifierBytes);
			packet.Add(FrameFormat);
			packet.Add(8);
			for (int count = 0; count < 8; count++)
			{
				if (dataBytes != null && count < dataBytes.Length)
				{
					packet.AddRange(EscapeDataByte(dataBytes[count]));
				}
				else
				{
					packet.Add(0xFF);
				}
			}
			packet.AddRange(GenerateCrc(packet));
			packet.Add(Etx);
			return new IsoCanFrame(packet.ToArray());
		}

		/// <summary>
		///     ISO-11783 packet ID data structure.
		/// </summary>
		public struct Iso11783ID
		{
			public byte DataPage;
			public byte PduFormat;
			public byte PduSpec;
			public byte Priority;
			public byte Reserved;
			public byte SrcAddr;

			public byte[] ToByteArray()
			{
				return IdentifierToByteArray(this);
			}
		}
	}
}
