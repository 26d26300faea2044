/*
 * Handles CAN traffic for one module address. Single-frame sends are written straight to the port.
 * Multi-frame sends are queued and started one at a time. Incoming replies are filtered by sender;
 * single and CANopen frames are converted and raised at once, while transport-protocol frames
 * drive a state machine with three states: Inactive, Receiving and Sending. On receive, a request
 * to send records the expected packet and byte counts, answers with clear-to-send and starts a
 * timeout. Data frames are then collected until the count is reached, reassembled, raised and
 * acknowledged. On send, clear-to-send, end-of-message and abort frames go to the current
 * MultiPacketSendOperation. Every reset returns to Inactive and starts the next queued send, with
 * shared state guarded by _multiPacketLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices.Properties;
using SELVEREN.Common;

namespace ELBELIA.Devices
{
    public class CanPacketProcessor : IDisposable
    {
        /// <summary>
        /// Timeout in milliseconds for the one-shot receive timer. The timer is restarted on every
        /// data frame, so it limits the gap between frames rather than the whole transfer.
        /// </summary>
        protected internal static int ReceiveTimeout = 2000; //2 sec

        protected internal MultiPacketState State { get; private set; }

        private readonly ICanPortControl _canPort;
        private readonly IDeviceLogger _logger;
        /// <summary>
        /// Replies whose sender differs from this address are ignored. The address is also written
        /// into every transport-protocol frame this class creates.
        /// </summary>
        private readonly byte _moduleAddress;

        /// <summary>
        /// Guards State, the pending queue, the received frames, the expected counts and
        /// _currentSendOperation. C# lock is reentrant, so methods that lock can call each other
        /// while already holding it.
        /// </summary>
        private readonly object _multiPacketLock = new object();
        /// <summary>
        /// Multi-frame sends wait here in FIFO order until the state is Inactive.
        /// </summary>
        private readonly Queue<MultiPacketSendOperation> _pendingOperations = new Queue<MultiPacketSendOperation>();
        /// <summary>
        /// Data frames of the transfer in progress, keyed by their first byte, which is the
        /// sequence number. Duplicates are rejected, and the list is sorted by that byte at
        /// reassembly.
        /// </summary>
        private readonly List<CanFrame> _receivedDataPackets = new List<CanFrame>();

        private MultiPacketSendOperation _currentSendOperation;
        /// <summary>
        /// Set from a request to send: the packet count from Data[3] and the total byte count from
        /// Data[1..2], little-endian.
        /// </summary>
        private int _packetsToReceive;
        private int _bytesToReceive;
        /// <summary>
        /// One-shot receive timer (period -1) that aborts the transfer when no data frame arrives
        /// in time.
        /// </summary>
        private Timer _receiveMultiPacketTimer;

        public CanPacketProcessor(ICanPortControl canPort, byte moduleAddress, IDeviceLogger logger)
        {
            if (canPort == null)
            {
                throw new ArgumentNullException(nameof(canPort));
            }
            _canPort = canPort;
            _moduleAddress = moduleAddress;
            _logger = logger;
        }

        public int PacketsToReceive => _packetsToReceive;

        public int PacketsReceived => _receivedDataPackets.Count;
        public int PendingOperations => _pendingOperations.Count;

        /// <summary>
        /// If CreateDataFrames returns null, nothing is sent. One frame is written at once without
        /// touching state. Several CANopen frames throw NotImplementedException. Other multi-frame
        /// data is queued behind any transfer in progress.
        /// </summary>
        public void ProcessSend(CanData canData)
        {
            var frames = CanFrame.CreateDataFrames(canData);
            if (frames == null)
            {
                return;
            }

            if (frames.Length == 1)
            {
                _canPort.Write(frames[0]);
                return;
            }

            if (canData.IsCanOpen)
            {
                throw new NotImplementedException();
            }

            lock (_multiPacketLock)
            {
                _pendingOperations.Enqueue(
                    new MultiPacketSendOperation(frames, OnSendOperationTimeout, _logger));

                // The early return only happens when debug logging is on. Otherwise
                // HandleQueuedMultiPacketOperations is reached, finds State not Inactive, logs a
                // warning and leaves the operation queued, so it waits either way.
                if (State != MultiPacketState.Inactive && _logger.IsDebugEnabled)
                {
                    _logger.DebugFormatted("{0} is already processing a multipacket. Queuing Command {1:X2} to {2:X2}", this, canData.CommandId, canData.Receiver);
                    return;
                }
            }
            // Called outside the lock; HandleQueuedMultiPacketOperations takes the lock itself and
            // writes the request to send after releasing it.
            HandleQueuedMultiPacketOperations();
        }

        /// <summary>
        /// Only a timeout from the operation currently being sent resets the processor and moves on
        /// to the queue. Timeouts from operations that have already been replaced are only logged.
        /// </summary>
        private void OnSendOperationTimeout(MultiPacketSendOperation operation)
        {
            if (ReferenceEquals(operation, _currentSendOperation))
            {
                _logger.WarnFormatted("Aborting send operation on [{0}]. Resetting Can Processor multi-packet state to inactive", this);
                lock (_multiPacketLock)
                {
                    State = MultiPacketState.Inactive;
                    _currentSendOperation = null;
                    HandleQueuedMultiPacketOperations();
                }
            }
            else
            {
                _logger.WarnFormatted("Received a send operation timeout for command {0:X2} on module {1:X2} but it was not the current send operation", operation.CommandId, operation.ModuleId);
            }
        }

        /*
         *  This method does a "best effort" delivery of replies in that it will return as soon as it can
         *  and delivers outgoing packets to the local port.
         *  
         *  Callers can throw away the results and know that packets will be delivered.  acquirers will still
         *  receive delivery from the asynchronous callback
         */
        public void ProcessReply(CanFrame canFrame, bool isSynchronous = false)
        {
            // Frames from other senders are dropped with a warning. The exception is a frame from
            // the host addressed to this module: that is an outgoing frame, and passing it in
            // throws.
            if (canFrame.Sender != _moduleAddress)
            {
                if (canFrame.Receiver == _moduleAddress && canFrame.Sender == CanFrame.HostAddress)
                {
                    throw new InvalidOperationException(
                        String.Format(Resource.CanPacketProcessor_ProcessReply_The_can_frame__0__appears_to_be_an_outgoing_frame___Process_Reply_only_handles_replies_,
                        canFrame));
                }
                _logger.WarnFormatted("Packet processor {0:X2} received a packet process request with sender {1:X2} and receiver {2:X2} which it ignored.", _moduleAddress, canFrame.Sender, canFrame.Receiver);
                return;
            }

            // Single and CANopen frames need no state. If conversion returns null, nothing is
            // raised.
            if (canFrame.PacketType == PacketType.Single || canFrame.IsCanOpen)
            {
                var data = canFrame.ToCanData();
                if (data != null)
                {
                    _canPort.RaiseCanDataReceived(new CanDataReceivedEventArgs(data));
                }
                return;
            }

            // Single threaded multi packet processing
            if (isSynchronous)
            {
                ProcessMultipacketReply(canFrame);
                return;
            }

            // Multi threaded multi packet processing
            // Move any protocol processing off the current thread into an async thread.
            var start = DateTime.Now;

            Task.Factory.StartNew(
                () => { ProcessMultipacketReply(canFrame); },
                CancellationToken.None,
                TaskCreationOptions.PreferFairness,
                TaskScheduler.Current ?? TaskScheduler.Default);
            // Only the time to queue the task is measured. Over 150 ms it logs the thread-pool
            // worker and async availability to help spot starvation.
            var elapsed = DateTime.Now - start;
            if (elapsed.TotalMilliseconds > 150)
            {
                int availableThreads, availableAsynchronousThreads, maxThreads, maxAsynchronousThreads;
                ThreadPool.GetAvailableThreads(out availableThreads, out availableAsynchronousThreads);
                ThreadPool.GetMaxThreads(out maxThreads, out maxAsynchronousThreads);
                _logger.WarnFormatted("Took longer than expected ({0} ms) to spin thread for multipacket reply.  Available Worker {1}/{3}.  Available Async {2}/{4}", elapsed.TotalMilliseconds, availableThreads, availableAsynchronousThreads, maxThreads, maxAsynchronousThreads);
            }
        }

        /// <summary>
        /// Dispatches transport-protocol frames by type. Single and CANopen frames never get here,
        /// because ProcessReply handles them first; any type not listed throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void ProcessMultipacketReply(CanFrame canFrame)
        {
            switch (canFrame.PacketType)
            {
                case PacketType.RequestToSend:
                    HandleRequestToSend(canFrame);
                    return;
                case PacketType.ClearToSend:
                    // _currentSendOperation is read once into a local so that a concurrent reset
                    // clearing the field cannot null it between the check and the call.
                    var clearToSendOperation = _currentSendOperation;
                    if (clearToSendOperation != null)
                    {
                        clearToSendOperation.ProcessClearToSend(_canPort);
                    }
                    else
                    {
                        _logger.WarnFormatted("Received a clear to send and we don't have a current send operation.  Packet: {0}", canFrame);
                    }
                    return;
                case PacketType.EndOfMessage:
                    var endOfMessageOperation = _currentSendOperation;
                    if (endOfMessageOperation != null)
                    {
                        endOfMessageOperation.ProcessEndOfMessageAcknowledgement(_canPort, canFrame);
                    }
                    else
                    {
                        _logger.WarnFormatted("Received an end of message and we don't have a current send operation.  Packet: {0}", canFrame);
                    }
                    // After an end of message the processor resets whether or not a send was
                    // active. The reset also starts the next queued send.
                    ResetMultiPacketProcessor();
                    return;
                case PacketType.AbortTransmission:
                    HandleMultiPacketAbort();
                    return;
                case PacketType.MultiPacketData:
                    ReceiveMultiPacketData(canFrame);
                    return;
                case PacketType.Unknown:
                    _logger.ErrorFormatted("Failed to process {0} on {1} because the id could not be determined", canFrame, this);
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Adds one data frame under the lock and, when the expected count is reached, converts and
        /// resets. The event and the end-of-message acknowledgement are sent after the lock is
        /// released.
        /// </summary>
        private void ReceiveMultiPacketData(CanFrame canFrame)
        {
            CanData canData = null;
            var shouldSendAcknowledgement = false;
            var receivedPacketCount = 0;
            CanFrame firstReceivedFrame = null;
            lock (_multiPacketLock)
            {
                if (State != MultiPacketState.Receiving)
                {
                    _logger.ErrorFormatted("Received multi packet data {0} but processor {1} is not in a receiving state", canFrame, this);
                    return;
                }

                foreach (var receivedData in _receivedDataPackets)
                {
                    // Two frames with the same sequence byte raise an InvalidPacket error and the
                    // new frame is dropped, since a repeated number points to more than one module
                    // using this address.
                    if (receivedData.Data[0] == canFrame.Data[0])
                    {
                        _logger.WarnFormatted("Received multiple data {0} packets. First received {1} then received {2}.  Are multiple modules connected?", receivedData.Data[0], receivedData, canFrame);
                        _canPort.RaiseCanErrorReceived(new CanErrorReceivedEventArgs(CanError.InvalidPacket, receivedData,
                            new InvalidOperationException(
                                string.Format(Resource.CanPacketProcessor_ReceiveMultiPacketData_Multiple_Modules_with_ID__0_X2__are_connected, _moduleAddress))));
                        return;
                    }
                }
                _receivedDataPackets.Add(canFrame);

                // This happens on connect sometimes producing null reference exception
                _receiveMultiPacketTimer?.Change(TimeSpan.FromMilliseconds(ReceiveTimeout), TimeSpan.FromMilliseconds(-1));

                if (_packetsToReceive == _receivedDataPackets.Count)
                {
                    _receiveMultiPacketTimer?.Dispose();
                    _receiveMultiPacketTimer = null;

                    State = MultiPacketState.Inactive;
                    canData = ConvertReceivedMultiPacketToCanData();
                    // The count and the first frame are captured before ResetMultiPacketProcessor
                    // clears the list. They are needed for the acknowledgement and for the failure
                    // log.
                    receivedPacketCount = _receivedDataPackets.Count;
                    firstReceivedFrame = _receivedDataPackets.FirstOrDefault();
                    ResetMultiPacketProcessor();
                    shouldSendAcknowledgement = true;
                }
            }

            if (canData != null)
            {
                _canPort.RaiseCanDataReceived(new CanDataReceivedEventArgs(canData));
                // The acknowledged length adds 2 back for the PGN and command id bytes that
                // conversion removed from Data. For example, 10 data bytes give 12, which is sent
                // little-endian as 0C 00.
                var dataPayloadLength = EndianAwareBitConverter.GetBytes((ushort)(canData.Data.Length + 2),
                    Endianness.Little);
                var frame = IsoCanFrame.Create(IsoCanFrame.MultiPacketTransportProtocolPDU, _moduleAddress,
                    new byte[]
                    {
                        IsoCanFrame.MultiPacketEndOfMessageAcknowledge, dataPayloadLength[0],
                        dataPayloadLength[1], (byte)receivedPacketCount, 0xFF,
                        0xFE, 0xEF,
                        0x00
                    });
                _canPort.Write(frame);
                return;
            }

            // Reaching the packet count with null data means conversion failed, so no data event
            // and no acknowledgement are sent; the failure is only logged.
            if (shouldSendAcknowledgement)
            {
                _logger.ErrorFormatted("Failed to convert Multi Packet CAN Frames into CAN Data. First frame: {0}",
                    firstReceivedFrame);
            }
        }

        /// <summary>
        /// Handles an abort by state. Inactive only logs. Receiving discards and logs the collected
        /// frames. Sending lets the current operation decide, and only a Completed status returns
        /// to Inactive. The final call outside the lock starts queued work if the state now allows
        /// it and does nothing otherwise.
        /// </summary>
        private void HandleMultiPacketAbort()
        {
            lock (_multiPacketLock)
            {
                switch (State)
                {
                    case MultiPacketState.Inactive:
                        _logger.Info("Received abort transmission but there was no multi packet operation to abort");
                        break;
                    case MultiPacketState.Receiving:
                        State = MultiPacketState.Inactive;
                        _receiveMultiPacketTimer?.Dispose();
                        _logger.ErrorFormatted("packet processor {0:X2} was in a receiving state and was aborted", _moduleAddress);

                        if (_receivedDataPackets.Count > 0)
                        {
                            _logger.ErrorFormatted("The following data was aborted:");
                            foreach (var packet in _receivedDataPackets)
                            {
                                _logger.ErrorFormatted("  {0}", packet);
                            }
                        }
                        _receivedDataPackets.Clear();
                        HandleQueuedMultiPacketOperations();
                        break;
                    case MultiPacketState.Sending:
                        if (_currentSendOperation != null)
                        {
                            var status = _currentSendOperation.ProcessAbort(_canPort);
                            if (status == MultiPacketSendState.Completed)
                            {
                                State = MultiPacketState.Inactive;
                                HandleQueuedMultiPacketOperations();
                            }
                        }
                        else
                        {
                            _logger.ErrorFormatted("Received an abort to send but we weren't sending anything...weird...");
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            HandleQueuedMultiPacketOperations();
        }

        /// <summary>
        /// A request to send while any transfer is active is ignored, and no clear-to-send is
        /// returned. Otherwise the state becomes Receiving before the expected counts are read.
        /// </summary>
        private void HandleRequestToSend(CanFrame canFrame)
        {
            CanFrame clearToSendFrame;
            lock (_multiPacketLock)
            {
                _logger.DebugFormatted("Received MP Request to send on module {0:X2}", _moduleAddress);

                if (State != MultiPacketState.Inactive)
                {
                    _logger.WarnFormatted("Received a multi-packet request from {0:X2} but was already processing a multi-packet", _moduleAddress);
                    return;
                }

                State = MultiPacketState.Receiving;

                _logger.Debug("Sending multi-packet clear to send");
                // Most significant byte is PGN, second byte is total message size (in LittleEndian), number of packets.
                _packetsToReceive = canFrame.Data[3];
                // For example, Data[1..2] = 14 00 and Data[3] = 03 expect 20 bytes in 3 packets.
                _bytesToReceive = EndianAwareBitConverter.ToUInt16(canFrame.Data, 1, Endianness.Little);
                clearToSendFrame = IsoCanFrame.Create(IsoCanFrame.MultiPacketTransportProtocolPDU, _moduleAddress, new byte[]
                    {
                        IsoCanFrame.MultiPacketClearToSend, (byte) _packetsToReceive, 0x01,
                        0xFF, 0xFF, 0xFE, 0xEF, 0x00
                    });
                // The timer receives the request frame as its state argument. The clear-to-send is
                // written after the lock is released, so port I/O never runs while the lock is
                // held.
                _receiveMultiPacketTimer = new Timer(WhenReceiveMultiPacketTimerExpires, canFrame, TimeSpan.FromMilliseconds(ReceiveTimeout), TimeSpan.FromMilliseconds(-1));
            }
            _canPort.Write(clearToSendFrame);
        }

        /// <summary>
        /// Clears all receive state and drops the current send operation, warning if that operation
        /// had not completed. It then starts the next queued send, so every path that ends a
        /// transfer also moves the queue along.
        /// </summary>
        private void ResetMultiPacketProcessor()
        {
            lock (_multiPacketLock)
            {
                State = MultiPacketState.Inactive;
                _receivedDataPackets.Clear();
                _packetsToReceive = 0;
                _receiveMultiPacketTimer?.Dispose();
                if (_currentSendOperation != null && _currentSendOperation.State != MultiPacketSendState.Completed)
                {
                    _logger.WarnFormatted("Resetting multi packet processor {0:X2} but the current send operation was not completed", _moduleAddress);
                }
                _currentSendOperation = null;
                HandleQueuedMultiPacketOperations();
            }
        }

        /// <summary>
        /// Runs on a thread-pool timer thread. It logs and discards the partial transfer, sends an
        /// abort frame carrying the expected packet count, then resets.
        /// </summary>
        private void WhenReceiveMultiPacketTimerExpires(object state)
        {
            lock (_multiPacketLock)
            {
                _logger.ErrorFormatted("{0} timed out waiting for multi packet to complete", this);
                foreach (var packet in _receivedDataPackets)
                {
                    _logger.WarnFormatted("Discarding packet {0} because multi packet timed out", packet);
                }

                _canPort.Write(IsoCanFrame.Create(IsoCanFrame.MultiPacketTransportProtocolPDU, _moduleAddress,
                    new byte[] { IsoCanFrame.MultiPacketAbort, (byte)_packetsToReceive }));

                ResetMultiPacketProcessor();
            }
        }

        /// <summary>
        /// Starts the oldest queued send only when something is queued and the state is Inactive.
        /// The dequeue, the current operation and State = Sending are all set under the lock. The
        /// request to send is written after the lock is released.
        /// </summary>
        private void HandleQueuedMultiPacketOperations()
        {
            MultiPacketSendOperation operation;
            lock (_multiPacketLock)
            {
                if (_pendingOperations.Count <= 0)
                {
                    return;
                }
                if (State != MultiPacketState.Inactive)
                {
                    _logger.WarnFormatted("Cannot yet process pending multi packet operations because processing state is {0}", State);
                    return;
                }
                operation = _pendingOperations.Dequeue();
                if (_currentSendOperation != null)
                {
                    _logger.InfoFormatted("Replacing {0} with {1}", _currentSendOperation, operation);
                }
                _currentSendOperation = operation;
                State = MultiPacketState.Sending;
            }
            operation.SendRequestToSend(_canPort);
        }

        /// <summary>
        /// Reassembles the payload. Frames are sorted by sequence byte, which must start at 1, and
        /// the bytes after each frame's sequence byte are concatenated. The padding past
        /// _bytesToReceive is trimmed. For example, 3 frames of 7 payload bytes give 21 bytes; with
        /// 20 expected, one is dropped. Byte 0 becomes the PGN, byte 1 the command id, and the rest
        /// the data. Sender and receiver are taken from the first frame.
        /// </summary>
        private CanData ConvertReceivedMultiPacketToCanData()
        {
            if (_receivedDataPackets.Count == 0)
            {
                _logger.Error("No data packets found to convert to multi packets");
                return null;
            }

            _receivedDataPackets.Sort((first, second) => first.Data[0].CompareTo(second.Data[0]));
            var combinedDataPayload = new List<byte>();

            var firstFrame = _receivedDataPackets.First();
            if (firstFrame.Data[0] != 1)
            {
                _logger.ErrorFormatted("{0} could not convert multi-packet to CanData because the first frame {1} was not a valid first packet", this, firstFrame);
                return null;
            }

            foreach (var dataFrame in _receivedDataPackets)
            {
                combinedDataPayload.AddRange(dataFrame.Data.SubArray(1, dataFrame.Data.Length - 1));
            }

            while (combinedDataPayload.Count > _bytesToReceive)
            {
                combinedDataPayload.RemoveAt(combinedDataPayload.Count - 1);
            }

            var pgn = combinedDataPayload[0];
            var commandId = combinedDataPayload[1];
            var sender = firstFrame.Sender;
            var receiver = firstFrame.Receiver;

            var data = combinedDataPayload.ToArray().SubArray(2, combinedDataPayload.Count - 2);

            return new CanData(pgn, commandId, sender, receiver, data);
        }

        public override string ToString()
        {
            return $"Processor: {_moduleAddress:X2}, PendingOperations: {_pendingOperations.Count}, ReceivedDataPackets: {_receivedDataPackets.Count}, State: {State}";
        }

        /// <summary>
        /// Resets under the lock, which stops the receive timer and drops the current operation.
        /// Pending operations stay queued, and the reset may start the next one.
        /// </summary>
        public void Dispose()
        {
            lock (_multiPacketLock)
            {
                ResetMultiPacketProcessor();
            }
        }

        /// <summary>
        /// Inactive is the only state in which a queued send may start or a request to send is
        /// accepted.
        /// </summary>
        protected internal enum MultiPacketState
        {
            Inactive,
            Receiving,
            Sending
        }
    }
}
