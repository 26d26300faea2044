using System;
using System.Linq;
using System.Threading.Tasks;
using ELBELIA.Devices;
using Xunit;

namespace Tests.Can
{
    [Collection("Stand-ins")]
    public class SerialCanPortTests
    {
        /// <summary>
        /// One logger for every test; ProbedCanPort reaches it through the class name in its base
        /// constructor call.
        /// </summary>
        private static readonly IDeviceLogger Logger = new DeviceDebugLogger();

        [Fact]
        public async Task OpensByNameAndReadsDspFirmwareVersion()
        {
            using var device = CanStandIn.Start();
            using var port = new SerialCanPort(device.PortName, null, new DefaultCanPortDetector(), Logger);
            port.Open();

            // Command 9 to address 0x30 with no data; its answer is matched below by command id
            // 137, which is 0x89, the same value the preview handler looks for in the first raw
            // data byte.
            var request = new CanData(9, 0x30, null);
            var previews = 0;
            // The preview event carries the raw frame before it is decoded, so this counts raw
            // frames that carry this request's sequence number in their second byte.
            port.PreviewCanFrameReceived += (_, e) => { if (e.Frame.Data.Length > 1 && e.Frame.Data[0] == 0x89 && e.Frame.Data[1] == request.SequenceNumber) previews++; };
            var answer = await Exchange(port, request, data => data.CommandId == 137 && data.SequenceNumber == request.SequenceNumber);

            Assert.Equal(new byte[] { 0x00, 0x07 }, answer.Data);
            Assert.Equal(0x30, answer.Sender);
            // Exactly one preview shows the answer frame was previewed once, neither skipped nor
            // raised twice.
            Assert.Equal(1, previews);
        }

        [Fact]
        public void OpenFailsWithDeviceEnableExceptionWhenNoConverterAnswers()
        {
            using (var silent = CanStandIn.Silent())
            {
                using var port = new SerialCanPort(silent.PortName, null, new DefaultCanPortDetector(), Logger);
                Assert.Throws<DeviceEnableException>(port.Open);
            }
            using var missing = new SerialCanPort($"/tmp/ttyCAN-missing-{Guid.NewGuid():N}", null, new DefaultCanPortDetector(), Logger);
            Assert.Throws<DeviceEnableException>(missing.Open);
            // Auto-find: no converter on this machine, and the FTDI query (WMI) is not available off Windows.
            using var autoFind = new SerialCanPort(Logger);
            Assert.Throws<DeviceEnableException>(autoFind.Open);
        }

        [Fact]
        public async Task MultiPacketWriteCompletesThroughRequestToSendAndEndOfMessage()
        {
            using var device = CanStandIn.Start();
            // The subclass gives the test access to the protected packet processor, to look at its
            // queue.
            using var port = new ProbedCanPort(device.PortName);
            port.Open();
            // Nine bytes, 1 through 9; this test sends them as a multi-packet write.
            var payload = Enumerable.Range(1, 9).Select(i => (byte)i).ToArray();

            // The DSP answers the reassembled command only after CTS, all data packets and its end-of-message acknowledgement.
            var first = new CanData(9, 0x30, payload);
            await Exchange(port, first, data => data.CommandId == 137 && data.SequenceNumber == first.SequenceNumber);
            // Completion frees the module's processor: a second multi-packet goes out at once instead of queuing behind the first.
            var second = new CanData(9, 0x30, payload);
            // Not awaited yet: Exchange writes before its first await, so the next line sees the
            // port's state just after the second write was issued.
            var answer = Exchange(port, second, data => data.CommandId == 137 && data.SequenceNumber == second.SequenceNumber);
            // Zero pending sends for module 0x30 means the second multi-packet write was not
            // queued behind the first.
            Assert.Equal(0, port.PendingMultiPacketSends(0x30));
            await answer;
        }

        [Fact]
        public async Task DspAnswersScioPresenceSdoRequest()
        {
            using var device = CanStandIn.Start();
            using var port = new SerialCanPort(device.PortName, null, new DefaultCanPortDetector(), Logger);
            port.Open();

            // Built as MainViewModel.ConnectDsp builds it.
            var request = new CanData(CanOpenSdoCommandSpecifiers.ReadRequest, 0x2010, 0, 0, 50, null, PacketType.SdoRequest);
            // The first CANopen frame is taken as the answer; the asserts below then check that it
            // is the matching SDO read response.
            var answer = await Exchange(port, request, data => data.IsCanOpen);

            // The response must echo index 0x2010 and subindex 0 and come from node 50, the node
            // the request was sent to.
            Assert.Equal((PacketType.SdoResponse, CanOpenSdoCommandSpecifiers.ReadResponse, (short)0x2010, (byte)0, (byte)50),
                (answer.PacketType, answer.CommandSpecifier, answer.Index, answer.SubIndex, answer.Sender));
            Assert.Equal(2, answer.Data[0]);
        }

        [Fact]
        public async Task LostConverterRaisesCanError()
        {
            using var device = CanStandIn.Start();
            using var port = new SerialCanPort(device.PortName, null, new DefaultCanPortDetector(), Logger);
            port.Open();
            Assert.True(port.CheckConnection());

            // Continuations run asynchronously so the test does not resume on the thread that
            // raises the port's event.
            var error = new TaskCompletionSource<CanErrorReceivedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            port.CanErrorReceived += (_, e) => error.TrySetResult(e);
            // Disposing kills socat and deletes the link, removing the pty from under the open
            // port.
            device.Dispose();

            var received = await error.Task.WaitAsync(TimeSpan.FromSeconds(10));
            // Either error kind is accepted; the test requires only that one is raised with an
            // exception attached.
            Assert.Contains(received.Error, new[] { CanError.PortError, CanError.SerialDisconnect });
            Assert.NotNull(received.Exception);
        }

        /// <summary>Writes the request and waits for its answer; the write happens before the first await.</summary>
        private static async Task<CanData> Exchange(SerialCanPort port, CanData request, Func<CanData, bool> isAnswer)
        {
            // Asynchronous continuations keep the rest of the test off the thread that raises
            // CanDataReceived.
            var answer = new TaskCompletionSource<CanData>(TaskCreationOptions.RunContinuationsAsynchronously);
            void Received(object sender, CanDataReceivedEventArgs e)
            {
                if (isAnswer(e.Data)) { answer.TrySetResult(e.Data); }
            }
            // Subscribing before the write means an answer that arrives quickly is not missed.
            port.CanDataReceived += Received;
            try
            {
                port.Write(request);
                // WaitAsync throws a TimeoutException if no matching answer comes within 10
                // seconds.
                return await answer.Task.WaitAsync(TimeSpan.FromSeconds(10));
            }
            finally
            {
                // Unsubscribing keeps this handler from seeing frames that belong to later
                // exchanges on the same port.
                port.CanDataReceived -= Received;
            }
        }

        /// <summary>Reaches the port's packet processor for a module (protected), to see whether multi-packet sends are queued.</summary>
        private sealed class ProbedCanPort : SerialCanPort
        {
            public ProbedCanPort(string portName) : base(portName, null, new DefaultCanPortDetector(), SerialCanPortTests.Logger) { }

            public int PendingMultiPacketSends(byte address) => GetPacketProcessor(address).PendingOperations;
        }
    }
}
