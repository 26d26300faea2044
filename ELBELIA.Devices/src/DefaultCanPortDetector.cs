using System.Linq;

namespace ELBELIA.Devices
{
	/// <summary>
	///     Defines the default behavior for a CANPort detector.
	/// </summary>
	public class DefaultCanPortDetector : ICanPortDetector
	{
		/// <summary>
		///     Gets the required value of the node Id of the CAN device, or null if any node Id is valid.
		/// </summary>
		public byte? RequiredNodeId { get { return null; } }

		/// <summary>
		///     Gets a CAN packet to be sent to a device to elicit a response for initial device discovery.
		///     This packet is sent the the CANPort converter itself rather than a CAN device.
		/// </summary>
		public CanFrame CanConverterPingPacket
		{
			get { return IsoCanFrame.Create(IsoCanFrame.PROP_A_PDU_FORMAT, 0x10, new byte[] { 0x08, CheckConnectionSequenceNumber }); }
		}

		/// <summary>
		///     Gets a CAN packet to be sent to a specific device address for initial device discovery.
		/// </summary>
		public CanFrame BroadcastPingPacket
		{
			get
			{
				var canData = new CanData(0x09, CheckConnectionSequenceNumber, CanFrame.HostAddress, IsoCanFrame.BroadcastAllAddress, null);
				return CanFrame.CreateDataFrames(canData).First();
			}
		}

		/// <summary>
		///     Gets the sequence number value used to detect a successful response from a discovery ping packet.
		/// </summary>
		public byte CheckConnectionSequenceNumber { get { return 0; } }

		/// <summary>
		///     Determine whether a received CAN frame is a valid response to a device discovery ping.
		/// </summary>
		/// <param name="frame">The frame received from the CAN port.</param>
		/// <returns>A value indicating whether the CAN frame is a valid reply to a discovery ping.</returns>
		public bool ValidatePingPacket(CanFrame frame)
		{
			return frame != null && frame.IsValid && !frame.IsCanOpen;
		}
	}
}
