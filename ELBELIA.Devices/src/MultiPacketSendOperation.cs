/*
 * Runs one multi-packet transfer of CAN frames to a single receiver as a small state machine.
 * SendRequestToSend announces the total length and frame count. The caller then passes the
 * receiver's clear to send, end-of-message acknowledgement or abort to the matching Process
 * method. While awaiting clear to send, a periodic retry timer re-sends an abort plus the request,
 * and a one-shot timer ends the wait, runs the timeout action and sends an abort. Clear to send
 * writes every queued frame and keeps copies, so an abort can requeue them in order and restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SELVEREN.Common;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Manages a single multi packet send across the can network
    /// </summary>
    internal class MultiPacketSendOperation
    {
        private readonly object _operationLock = new object();
        
        /// <summary>
        /// These are milliseconds, read each time a timer is armed. Changing them affects every
        /// instance from its next arming onward.
        /// </summary>
        internal static int AbortTimeout = 1500;
        internal static int RetryTimeout = 500;
        private readonly byte _commandId;
        /// <summary>
        /// Frames still to send, with the next one on top. The constructor loads them reversed so
        /// that Pop returns them in the caller's order.
        /// </summary>
        private readonly Stack<CanFrame> _dataPackets;
        private readonly IDeviceLogger _logger;

        private readonly byte _receiver;
        private readonly byte _sequence;
        /// <summary>
        /// Frames written since the last request, most recent on top. ProcessAbort moves them back
        /// onto _dataPackets for resending.
        /// </summary>
        private readonly Stack<CanFrame> _sentFrames = new Stack<CanFrame>();
        private readonly Action<MultiPacketSendOperation> _timeoutAction;
        /// <summary>
        /// The byte count announced in the request is each frame's DataLength minus one, summed.
        /// Example: frames of 8, 8 and 5 bytes give 7 + 7 + 4 = 18.
        /// </summary>
        private readonly int _totalLength;
        private readonly int _totalToSend;
        private Timer _abortTimer;
        /// <summary>
        /// Set by any abort and never cleared. It lets SetState move from awaiting the
        /// acknowledgement back to awaiting clear to send.
        /// </summary>
        private bool _aborted;
        private Timer _retryTimer;

        private MultiPacketSendState _state;

        /// <summary>
        /// Throws ArgumentNullException for null input and InvalidOperationException when there are
        /// no frames. The command id comes from data byte 1 of the first frame. The receiver
        /// address also comes from the first frame and is used for the request, the abort and
        /// ToString.
        /// </summary>
        public MultiPacketSendOperation(IEnumerable<CanFrame> dataPacketsToSend, Action<MultiPacketSendOperation> timeoutAction, IDeviceLogger logger)
        {
            if (dataPacketsToSend == null)
            {
                throw new ArgumentNullException("dataPacketsToSend");
            }

            _timeoutAction = timeoutAction;
            _logger = logger;
            _dataPackets = new Stack<CanFrame>(dataPacketsToSend.Reverse());
            if (_dataPackets.Count < 1)
            {
                throw new InvalidOperationException("A multipacket send operation must have at least 1 packet to send");
            }
            var firstPacket = _dataPackets.First();
            _commandId = firstPacket.Data[1];
            _sequence = firstPacket.Data[2];
            _receiver = firstPacket.Receiver;

            _totalToSend = _dataPackets.Count;

            foreach (var dataPacket in _dataPackets)
            {
                _totalLength += (dataPacket.DataLength - 1);
            }
        }

        public byte CommandId
        {
            get { return _commandId; }
        }

        public byte ModuleId
        {
            get { return _receiver; }
        }

        public IEnumerable<CanFrame> RemainingFrames
        {
            get { return _dataPackets; }
        }

        public int RemaingFrameCount
        {
            get { return _dataPackets.Count; }
        }

        public int FrameSentCount
        {
            get { return _sentFrames.Count; }
        }

        public MultiPacketSendState State
        {
            get { return _state; }
        }
        
        /// <summary>
        /// Moves a frame from the pending stack to the sent stack, so a later abort can restore it.
        /// </summary>
        private CanFrame GetNextDataFrame()
        {
            var toReturn = _dataPackets.Pop();
            _sentFrames.Push(toReturn);
            return toReturn;
        }

        /// <summary>
        /// After the request-to-send control byte, the length goes out as a 16-bit little-endian
        /// value and the frame count as a single byte; the trailing bytes are fixed.
        /// </summary>
        private CanFrame GetRequestToSend()
        {
            var lengthBytes = EndianAwareBitConverter.GetBytes((ushort) _totalLength, Endianness.Little);
            return IsoCanFrame.Create(IsoCanFrame.MultiPacketTransportProtocolPDU, _receiver, new byte[] { IsoCanFrame.MultiPacketRequestToSend, lengthBytes[0], lengthBytes[1], (byte)_totalToSend, 255, 254, 239});
        }

        private CanFrame GetAbortMessage()
        {
            return IsoCanFrame.Create(IsoCanFrame.MultiPacketTransportProtocolPDU, _receiver, new byte[] {IsoCanFrame.MultiPacketAbort, (byte)_totalToSend});
        }

        /// <summary>
        /// Checks the move against the current state before storing it. NotStarted may go to
        /// NotStarted or AwaitingClearToSend. AwaitingClearToSend may go anywhere except Completed.
        /// AwaitingEndOfMessageAcknowledgement may go to itself or Completed, and back to
        /// AwaitingClearToSend only after an abort. Completed may only go to itself. Any other move
        /// throws InvalidOperationException and keeps the old state; an undefined enum value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void SetState(MultiPacketSendState state)
        {
            switch (_state)
            {
                case MultiPacketSendState.NotStarted:
                    switch (state)
                    {
                        case MultiPacketSendState.NotStarted:
                        case MultiPacketSendState.AwaitingClearToSend:
                            break;
                        case MultiPacketSendState.AwaitingEndOfMessageAcknowledgement:
                        case MultiPacketSendState.Completed:
                            ThrowInvalidStateChange(_state, state);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("state");
                    }
                    break;
                case MultiPacketSendState.AwaitingClearToSend:
                    switch (state)
                    {
                        case MultiPacketSendState.NotStarted:
                        case MultiPacketSendState.AwaitingClearToSend:
                        case MultiPacketSendState.AwaitingEndOfMessageAcknowledgement:
                            break;
                        case MultiPacketSendState.Completed:
                            ThrowInvalidStateChange(_state, state);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("state");
                    }
                    break;
                case MultiPacketSendState.AwaitingEndOfMessageAcknowledgement:
                    switch (state)
                    {
                        case MultiPacketSendState.AwaitingEndOfMessageAcknowledgement:
                        case MultiPacketSendState.Completed:
                            break;
                        case MultiPacketSendState.NotStarted:
                            ThrowInvalidStateChange(_state, state);
                            break;
                        case MultiPacketSendState.AwaitingClearToSend:
                            if (_aborted == false)
                            {
                                ThrowInvalidStateChange(_state, state);
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("state");
                    }
                    break;
                case MultiPacketSendState.Completed:
                    // The kept frames are dropped whenever the current state is Completed, before
                    // the move is checked, so this happens even when the move is rejected.
                    _sentFrames.Clear();
                    switch (state)
                    {
                        case MultiPacketSendState.Completed:
                            break;
                        default:
                            ThrowInvalidStateChange(_state, state);
                            break;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            if (SerialCanPort.CANLoggingEnabled) _logger.DebugFormatted("Changing {2:X2} MultiPacket send state from {0} to {1}", _state, state, _receiver);
            _state = state;
        }

        private void ThrowInvalidStateChange(MultiPacketSendState currentState, MultiPacketSendState newState)
        {
            throw new InvalidOperationException(string.Format(Properties.Resource.MultiPacketSendOperation_ThrowInvalidStateChange_Invalid_state_change__Cannot_change_state_from__0__to__1_, currentState, newState));
        }

        /// <summary>
        /// Refuses to start while either timer is still armed. They stay armed from a previous
        /// request until a clear to send, acknowledgement, abort or final timeout disposes them.
        /// The state change, timer arming and write all happen under the lock, so a clear to send
        /// on another thread waits and then finds the timers to dispose.
        /// </summary>
        public MultiPacketSendState SendRequestToSend(ICanPortControl canPort)
        {
            if (SerialCanPort.CANLoggingEnabled) _logger.DebugFormatted("Sending request to send multi packet command {0:X2} to {1:X2}", _commandId, _receiver);
            lock (_operationLock)
            {
                if (_retryTimer != null || _abortTimer != null)
                {
                    throw new InvalidOperationException(ELBELIA.Devices.Properties.Resource.MultiPacketSendOperation_SendRequestToSend_The_previous_send_operation_has_not_completed);
                }

                var requestToSend = GetRequestToSend();
                SetState(MultiPacketSendState.AwaitingClearToSend);

                var eventArgs = new TimerEventArgs(canPort, requestToSend);
                // The abort timer is one-shot because a period of -1 ms disables repeating. With
                // the defaults, the retry fires at 500 and 1000 ms and the abort at 1500 ms.
                _abortTimer = new Timer(OnFinalTimeout, eventArgs, TimeSpan.FromMilliseconds(AbortTimeout), TimeSpan.FromMilliseconds(-1));
                _retryTimer = new Timer(OnRetryTick, eventArgs, TimeSpan.FromMilliseconds(RetryTimeout), TimeSpan.FromMilliseconds(RetryTimeout));
                canPort.Write(requestToSend);
            }
            return State;
        }

        /// <summary>
        /// Each retry writes an abort for the pending transfer and then the saved request frame,
        /// both inside the lock.
        /// </summary>
        private void OnRetryTick(object state)
        {
            _logger.InfoFormatted("Retrying multi packet send operation {0}", this);
            // we only send the retry while we are waitin for the clear to send.  After that we are going to be sending data, so don't really want to muck that up.
            var eventArgs = (TimerEventArgs) state;
            lock (_operationLock)
            {
                // the clear to send disposes the retry timer under this lock before the data goes out
                if (eventArgs.Frame != null && _retryTimer != null && State == MultiPacketSendState.AwaitingClearToSend)
                {
                    var abortMessage = GetAbortMessage();
                    eventArgs.CanPort.Write(abortMessage);
                    eventArgs.CanPort.Write(eventArgs.Frame);
                }
            }
        }
        
        /// <summary>
        /// Timers are disposed before the timeout action runs, so the timer check in
        /// SendRequestToSend does not reject a request made from it. The abort frame is written
        /// after the action returns, and the state is not changed here. eventArgs.State names the
        /// reply that was awaited: clear to send when the timer carried the request frame,
        /// otherwise the acknowledgement.
        /// </summary>
        private void OnFinalTimeout(object state)
        {
            var eventArgs = state as TimerEventArgs;
            lock (_operationLock)
            {
                DisposeTimers();
            }

            _timeoutAction?.Invoke(this);

            if (eventArgs != null && eventArgs.CanPort != null)
            {
                _logger.ErrorFormatted("Sending abort for {0} because we timed out waiting for {1}", this, eventArgs.State);
                var abortMessage = GetAbortMessage();
                eventArgs.CanPort.Write(abortMessage);
            }
        }

        /// <summary>
        /// Disposes both timers first. Only when awaiting clear to send does it write every pending
        /// frame in order, move to awaiting the acknowledgement and arm a fresh one-shot abort
        /// timer with no retry. In any other state the clear to send only stops the timers, and the
        /// current state is returned.
        /// </summary>
        public MultiPacketSendState ProcessClearToSend(ICanPortControl canPort)
        {
            lock (_operationLock)
            {
                DisposeTimers();
            }

            if (State == MultiPacketSendState.AwaitingClearToSend)
            {
                while (RemaingFrameCount > 0)
                {
                    var nextData = GetNextDataFrame();
                    canPort.Write(nextData);
                }
                SetState(MultiPacketSendState.AwaitingEndOfMessageAcknowledgement);

                lock (_operationLock)
                {
                    // No frame is passed here, so a timeout at this stage is reported as waiting
                    // for the end-of-message acknowledgement.
                    var eventArgs = new TimerEventArgs(canPort);
                    _abortTimer = new Timer(OnFinalTimeout, eventArgs, TimeSpan.FromMilliseconds(AbortTimeout),
                        TimeSpan.FromMilliseconds(-1));
                }
            }

            return State;
        }

        private void DisposeTimers()
        {
            lock (_operationLock)
            {
                if (_abortTimer != null)
                {
                    _abortTimer.Dispose();
                    _abortTimer = null;
                }

                if (_retryTimer != null)
                {
                    _retryTimer.Dispose();
                    _retryTimer = null;
                }
            }
        }

        /// <summary>
        /// An acknowledgement in any other state is logged and leaves the state unchanged, but the
        /// timers are still stopped.
        /// </summary>
        public MultiPacketSendState ProcessEndOfMessageAcknowledgement(ICanPortControl canPort, CanFrame canFrame)
        {
            lock (_operationLock)
            {
                DisposeTimers();
            }

            if (State == MultiPacketSendState.AwaitingEndOfMessageAcknowledgement)
            {
                SetState(MultiPacketSendState.Completed);
            }
            else
            {
                _logger.ErrorFormatted("Received end of acknowledgement but the operation state was currently {0}", State);
            }
            
            return State;
        }

        /// <summary>
        /// Stops the timers, marks the operation aborted, then acts on the state. Before the start
        /// it throws. While awaiting clear to send it re-sends the request. While awaiting the
        /// acknowledgement it requeues the sent frames and restarts. After completion it ignores
        /// the abort and returns Completed.
        /// </summary>
        public MultiPacketSendState ProcessAbort(ICanPortControl canPort)
        {
            lock (_operationLock)
            {
                DisposeTimers();
            }
            _aborted = true;
            switch (State)
            {
                case MultiPacketSendState.NotStarted:
                    throw new InvalidOperationException(ELBELIA.Devices.Properties.Resource.MultiPacketSendOperation_ProcessAbort_Cannot_abort_multi_packet_send_operation_that_has_not_been_started);

                case MultiPacketSendState.AwaitingClearToSend:
                    _logger.WarnFormatted("Received an abort on a multi packet id {1:X2} send to {0:X2} while awaiting a clear to send.  Retrying request to send", _receiver, _commandId);
                    return SendRequestToSend(canPort);

                case MultiPacketSendState.AwaitingEndOfMessageAcknowledgement:
                    _logger.WarnFormatted("Sent command {1:X2} data packets to {0:X2} and did not receive an end of message acknowledgement.  Retrying send of Multi-Packet", _receiver, _commandId);
                    // Popping the sent stack yields the last frame first, and pushing it buries it
                    // under the later pushes, so the original order returns. Example: after
                    // sending A, B and C, C is on top of _sentFrames; after the loop, A is on top
                    // of _dataPackets.
                    while (_sentFrames.Count > 0)
                    {
                        var data = _sentFrames.Pop();
                        _logger.InfoFormatted("{0}: Pushing {1} back so it can be resent", _sentFrames.Count + 1, data);
                        _dataPackets.Push(data);
                    }
                    return SendRequestToSend(canPort);


                case MultiPacketSendState.Completed:
                    _logger.InfoFormatted("Received an abort for a command {0:X2} that has already been completed", _commandId);
                    // at this point there is no further communication with this module on this multi packet number so we ignore it
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            return MultiPacketSendState.Completed;
        }

        /// <summary>
        /// Arguments are placed by index, so the text reads receiver, then command id, then state.
        /// Example: receiver 0x1A and command 0x05 in state Completed print as "CanAddr: 1A Cmd: 05
        /// - Completed".
        /// </summary>
        public override string ToString()
        {
            return string.Format("CanAddr: {0:X2} Cmd: {2:X2} - {1}", _receiver, _state, _commandId);
        }

        /// <summary>
        /// The state object handed to the timers: the port to write on and, for the request stage
        /// only, the request frame to repeat. State is derived from whether a frame was given.
        /// </summary>
        private class TimerEventArgs : EventArgs
        {
            public TimerEventArgs(ICanPortControl canPort, CanFrame requestToSend = null)
            {
                CanPort = canPort;
                Frame = requestToSend;
                State = Frame == null
                    ? MultiPacketSendState.AwaitingEndOfMessageAcknowledgement
                    : MultiPacketSendState.AwaitingClearToSend;
            }

            public ICanPortControl CanPort { get; private set; }
            public CanFrame Frame { get; private set; }
            public MultiPacketSendState State { get; private set; }
        }
    }
}
