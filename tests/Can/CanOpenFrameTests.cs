using System;
using ELBELIA.Devices;
using Xunit;

namespace Tests.Can
{
    public class CanOpenFrameTests
    {
        private class Tpdo3RemoteRequest : CanData
        {
            public Tpdo3RemoteRequest(byte node) : base(0, node, 0, null, PacketType.Tpdo3) { IsRemoteTransmissionRequest = true; }
        }

        [Fact]
        public void CanOpenFramesRoundTripIndexSubindexAndRemoteRequest()
        {
            // Decoded as SerialCanPort decodes received bytes; index and subindex hold the bytes that need escaping.
            var sdo = (CanOpenFrame)CanFrame.Create(CanOpenFrame.ToCanOpenFrame(CanData.CreateSdoRequest(true, 0x1B1E, 0x1E, 0x32, new byte[] { 1 })).ToPacket());
            var request = sdo.ToCanData();
            Assert.Equal((PacketType.SdoRequest, CanOpenSdoCommandSpecifiers.WriteRequest, (short)0x1B1E, (byte)0x1E, (byte)0x32),
                (request.PacketType, request.CommandSpecifier, request.Index, request.SubIndex, request.Receiver));
            Assert.False(sdo.IsRemoteTransmissionRequest);

            var remote = (CanOpenFrame)CanFrame.Create(CanOpenFrame.ToCanOpenFrame(CanData.CreateTdpo4RTRData(null, 0x32)).ToPacket());
            Assert.Equal((PacketType.Tpdo4, (byte)0x32), (remote.PacketType, remote.Sender));
            Assert.True(remote.IsRemoteTransmissionRequest);
            Assert.True(remote.ToCanData().IsRemoteTransmissionRequest);

            // COB-ID 0x3C5 puts 0x1E in the high id byte, which is escaped on the wire.
            var escaped = (CanOpenFrame)CanFrame.Create(CanOpenFrame.ToCanOpenFrame(new Tpdo3RemoteRequest(0x45)).ToPacket());
            Assert.Equal((PacketType.Tpdo3, (byte)0x45, true), (escaped.PacketType, escaped.Sender, escaped.IsRemoteTransmissionRequest));
        }

        [Fact]
        public void CorruptedFrameLogsAndEachFrameKeepsItsOwnAge()
        {
            // As read from the wire: DLC 8, but only three (escaped) data bytes before the end byte.
            var corrupted = CanFrame.Create(Convert.FromHexString("1EC778018080081B1B1B1B1B1B1E"), TimeSpan.FromHours(1));
            Assert.False(corrupted.IsValid);
            Assert.Contains("(1B-1B-1B)", corrupted.ToString());

            CanFrame.Create(corrupted.ToPacket());
            Assert.True(corrupted.Elapsed >= TimeSpan.FromHours(1));
        }
    }
}
