/*
 * Connects a CAN bus through a serial converter. Open uses either the named port or tries each
 * candidate port until one answers a converter ping, then starts a chained asynchronous read and a
 * background parsing thread. Incoming bytes pass through ParsePacketData, which rebuilds
 * Stx-delimited frames, to AddPacket, which lets preview handlers and connection checks see each
 * frame before it is queued for ProcessPortData on the parsing thread, where frames are routed by
 * sender to per-address CanPacketProcessor instances. Outgoing CanData goes to the processor for
 * its receiver, and CanFrame values become bytes written under _portLock, with most failures
 * reported as error events and return codes. CheckConnection and AddPacket share _detectingCanData
 * and _checkConnectionEvent to spot a ping reply, and the frame queue and parsing thread exist
 * only between Open and Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices
{
  /// <summary>
  /// Implements ICanPort over an ISerialPort from the factory; every CanPacketProcessor it creates
  /// receives the same SerialCanPortControl built from this instance.
  /// </summary>
  public class SerialCanPort : ICanPort, IDisposable
  {
    public static int ReadTimeout = 1250;
    /// <summary>
    /// Limit for _errorCount in the wait loop of a second CheckConnection caller;
    /// WhenSerialPortErrorReceived jumps the count straight to this value during detection or
    /// scanning, so that loop returns false at once.
    /// </summary>
    private const int MaxDetectionErrorCount = 10;
    /// <summary>
    /// Processors that Write creates for receivers not yet in _packetProcessors; in discovery mode
    /// ProcessPortData reuses one when its address first replies. Access is guarded by locking
    /// _packetProcessors.
    /// </summary>
    private readonly Dictionary<byte, CanPacketProcessor> _attemptedCommunicationProcessors = new Dictionary<byte, CanPacketProcessor>();

    private readonly SerialCanPortControl _canPortControl;
    /// <summary>
    /// Signalled by AddPacket when a valid ping reply arrives during detection; CheckConnection
    /// waits up to 500 ms on it. Being auto-reset, one Set releases one wait.
    /// </summary>
    private readonly AutoResetEvent _checkConnectionEvent = new AutoResetEvent(false);
    /// <summary>
    /// Fixed list of module addresses; null puts the port in discovery mode, where processors are
    /// added for any sender that replies and Write accepts any receiver.
    /// </summary>
    private readonly List<byte> _moduleAddresses;
    private readonly ICanPortDetector _detector;
    /// <summary>
    /// Bytes of the frame being assembled, escape bytes included; also the lock object that
    /// serializes ParsePacketData.
    /// </summary>
    private readonly List<byte> _packet = new List<byte>();
    private readonly Dictionary<byte, CanPacketProcessor> _packetProcessors = new Dictionary<byte, CanPacketProcessor>();
    /// <summary>
    /// Serializes port configuration and opening, every write, and disposal of the port.
    /// </summary>
    private readonly object _portLock = new object();
    /// <summary>
    /// Restarted when a frame opens and during escape handling; its elapsed time travels with the
    /// finished frame in CanFrameEventArgs.
    /// </summary>
    private readonly Stopwatch _parseTimer = new Stopwatch();

    /// <summary>
    /// Held around BeginRead and EndRead, and by Dispose while disposing the port, so a read
    /// callback does not touch the stream mid-disposal.
    /// </summary>
    private readonly object _readLock = new object();

    private string _portName;
    /// <summary>
    /// Last sequence number handed out; GetSequenceNumber increments before returning, so the first
    /// value is 2 unless 2 is the reserved check number.
    /// </summary>
    private byte _sequenceNumber = 1;

    protected readonly ISerialPort SerialPort;
    protected internal readonly IDeviceLogger Logger;

    private CancellationTokenSource _cancellationTokenSource;
    private DateTime _detectionSent;
    /// <summary>
    /// Set when a pin change finds no connection; the next successful check raises SerialReconnect
    /// and clears it.
    /// </summary>
    private bool _disconnected;
    private bool _disposing;
    private int _errorCount;
    /// <summary>
    /// True when the previous byte was EscFlag, so the next byte is taken as data.
    /// </summary>
    private bool _escMode;
    private bool _findingCanPort;
    /// <summary>
    /// True once an opening Stx has been seen for the frame in _packet.
    /// </summary>
    private bool _haveStx;
    private DateTime _lastDetection;
    /// <summary>
    /// _lastRead and _lastWrite let WhenPinChanges ignore non-carrier pin changes within 1 s of
    /// traffic.
    /// </summary>
    private DateTime _lastRead;
    private DateTime _lastWrite;
    /// <summary>
    /// True while CheckConnection waits for a ping reply; AddPacket then consumes matching frames
    /// instead of queueing them, and Write and WhenSerialPortErrorReceived handle failures
    /// differently.
    /// </summary>
    private bool _detectingCanData;
    private Thread _parsingThread;
    private Timer _powerStateTimer;
    /// <summary>
    /// Frames handed from the reader thread to the parsing thread; null before Open and after
    /// Dispose, which AddPacket checks.
    /// </summary>
    private BlockingCollection<CanFrame> _rawPackets;
    /// <summary>
    /// True while a read callback holds data from EndRead; Dispose polls it before disposing the
    /// port.
    /// </summary>
    private bool _readingPortData;

    /// <summary>
    /// Set when a connection check has to force the port closed after a write stalled.
    /// </summary>
    public static bool RequiresProcessKill { get; set; }

    /// <summary>
    /// Requires a port name or a detector, else InvalidOperationException. Processors are created
    /// up front for each listed address and for the detector's required node, so those addresses
    /// are routed from the start; a repeated address in moduleAddresses makes Dictionary.Add throw
    /// ArgumentException.
    /// </summary>
    public SerialCanPort(string portName, IEnumerable<byte> moduleAddresses, ISerialPortFactory factory, ICanPortDetector detector, IDeviceLogger logger)
    {
      if (moduleAddresses != null) { _moduleAddresses = moduleAddresses.ToList(); }
      _detector = detector;
      _portName = portName;
      if (_detector == null && _portName == null)
      {
        throw new InvalidOperationException();
      }
      SerialPort = factory.Create();
      SerialPort.ErrorReceived += WhenSerialPortErrorReceived;
      Logger = logger;
      _canPortControl = new SerialCanPortControl(this);
      if (_moduleAddresses != null)
      {
        foreach (var address in _moduleAddresses)
        {
          _packetProcessors.Add(address, new CanPacketProcessor(_canPortControl, address, Logger));
        }
      }
      // The detector's required node gets a processor even when not listed, without duplicating a
      // listed one.
      if (_detector?.RequiredNodeId != null)
      {
        if (!_packetProcessors.ContainsKey(_detector.RequiredNodeId.Value))
        {
          _packetProcessors.Add(_detector.RequiredNodeId.Value, new CanPacketProcessor(_canPortControl, _detector.RequiredNodeId.Value, Logger));
        }
      }
      SerialPort.PinChanged += WhenPinChanges;
    }

    public SerialCanPort(string portName, IEnumerable<byte> moduleAddresses, ICanPortDetector detector, IDeviceLogger logger)
      : this(portName, moduleAddresses, new SerialPortFactory(), detector, logger)
    {
    }

    /// <summary>
    /// A null factory falls back to SerialPortFactory; with no name and no address list, Open
    /// auto-finds the port and modules are discovered from replies.
    /// </summary>
    public SerialCanPort(IDeviceLogger logger, ICanPortDetector detector, ISerialPortFactory portFactory = null)
      : this(null, null, portFactory ?? new SerialPortFactory(), detector, logger)
    {
    }

    /// <summary>
    /// Uses a DefaultCanPortDetector with no port name and no address list, so Open auto-finds the
    /// port and discovers modules.
    /// </summary>
    public SerialCanPort(IDeviceLogger logger)
      : this(null, null, new DefaultCanPortDetector(), logger)
    {
    }

    /// <summary>
    /// Changes are ignored while the port is open, so a new name takes effect at the next Open.
    /// </summary>
    public string PortName
    {
      get { return _portName; }
      set
      {
        if (!IsOpen)
        {
          _portName = value;
        }
      }
    }
    /// <summary>
    /// Forwards to a static flag on CommandProcessor, so it switches frame logging for every
    /// instance at once.
    /// </summary>
    public static bool CANLoggingEnabled
    {
      get { return CommandProcessor.EnableAdvancedDebugLogging; }
      set { CommandProcessor.EnableAdvancedDebugLogging = value; }
    }
    /// <summary>
    /// Name of the port Open settled on, including one found by scanning.
    /// </summary>
    public string ConnectedPortName { get; private set; }
    /// <summary>
    /// The detector's converter ping frame, or null without a detector, in which case
    /// CheckConnection writes nothing and only waits for the event.
    /// </summary>
    private CanFrame CanConveterPacket => _detector?.CanConverterPingPacket;
    protected internal bool IsDetectingModules { get; private set; }
    /// <summary>
    /// Live view of the processor dictionary's keys, which grows as discovery adds senders.
    /// </summary>
    public IEnumerable<byte> CommunicatingAddresses => _packetProcessors.Keys;
    public bool IsOpen => SerialPort.IsOpen;
    /// <summary>
    /// Sequence number reserved for connection checks; GetSequenceNumber and Write(CanData) steer
    /// ordinary traffic away from it. It is 0 without a detector.
    /// </summary>
    public int CheckConnectionSequenceNumber => _detector?.CheckConnectionSequenceNumber ?? 0;
    public event EventHandler<CanDataReceivedEventArgs> CanDataReceived;
    public event EventHandler<CanErrorReceivedEventArgs> CanErrorReceived;
    public event EventHandler<CanFrameEventArgs> CanFrameReceived;
    public event EventHandler<CanFrameEventArgs> PreviewCanFrameReceived;
    public event EventHandler<CanFrameEventArgs> UnprocessedDataReceived;




    /// <summary>
    /// Sets 115200 baud, no parity, one stop bit and 500 ms timeouts, then either scans or opens
    /// the named port; after that it starts the power timer, the frame queue and the parsing
    /// thread, and in discovery mode broadcasts a module ping. Throws DeviceEnableException when no
    /// port answers.
    /// </summary>
    public virtual void Open()
    {
      Logger.Debug("Opening CAN port " + _portName);
      lock (_portLock)
      {
        // Default configuration
        SerialPort.ReadTimeout = 500;
        SerialPort.BaudRate = 115200;
        SerialPort.Parity = Parity.None;
        SerialPort.StopBits = StopBits.One;
        SerialPort.WriteTimeout = 500;

        // Auto-find applies to a null or empty name, or to one containing "ATO:" in any letter
        // case.
        if (string.IsNullOrEmpty(_portName) ||
            _portName.ToUpperInvariant().Contains("ATO:")) // ATO means auto find
        {
          _findingCanPort = true;
          var availPorts = SerialPort.AvailablePortNames;
          var ftdiPorts = SerialPort.FindFTDIPorts(Logger);
          // Union keeps first-seen order and drops repeats, so FTDI ports are tried first and a
          // port in both lists is tried once.
          var portsToCheck = ftdiPorts.Union(availPorts).ToList();

          Logger.InfoFormatted("Port order {0}.  FTDI port count: {1}", string.Join(", ", portsToCheck), ftdiPorts.Count());
          foreach (var portName in portsToCheck)
          {
            var portOpen = false;
            SerialPort.PortName = portName;

            Logger.DebugFormatted("Attempting connection on {0}", portName);
            try
            {
              SerialPort.Open();
              // Reading starts before the check so the reply can reach AddPacket and set the check
              // event.
              KickOffRead();
              // Without a fixed address list the first valid ping reply ends module detection in
              // ProcessPortData.
              if (_moduleAddresses == null)
              {
                IsDetectingModules = true;
              }
              // While _findingCanPort is set, write failures are rethrown, so a bad port lands in
              // the catch and the loop moves on.
              if (CheckConnection())
              {
                portOpen = true;
                break;
              }

              Logger.DebugFormatted("Failed to communicate on port {0}", portName);
            }
            catch (Exception ex)
            {
              Logger.DebugFormatted("Failed to open on port {0}", portName);
              Logger.Debug(ex);
            }
            finally
            {
              // The successful port sets portOpen before break, so finally leaves only that one
              // open.
              if (!portOpen)
              {
                SerialPort.Close();
              }
            }
          }
          _findingCanPort = false;
          if (!SerialPort.IsOpen)
          {
            throw new DeviceEnableException(Resource.FailedToFindCanPortMakeSureTheUsbCableIsPluggedIn);
          }
        }
        else
        {
          var portOpen = false;
          SerialPort.PortName = _portName;
          try
          {
            Logger.Info("Opening CAN connection on " + _portName);
            var receivedCanData = false;
            void CheckCanFrame(object sender, CanFrameEventArgs args)
            {
              receivedCanData = true;
            }

            // The receive buffer is flushed when the port is opened
            // so we need to check for CAN data after the port is open
            PreviewCanFrameReceived += CheckCanFrame;
            SerialPort.Open();
            KickOffRead();
            // A frame that arrived while the port was opening proves the link; otherwise wait 100
            // ms and fall back to an active CheckConnection. On a first Open the queue does not
            // exist yet, so such frames are only previewed and then discarded by AddPacket.
            if (!receivedCanData)
            {
              Thread.Sleep(100);
              // The handler is detached before CheckConnection, which attaches its own.
              PreviewCanFrameReceived -= CheckCanFrame;
              if (!receivedCanData)
              {
                if (!CheckConnection())
                {
                  throw new DeviceEnableException(Resource.FailedToFindCanPortMakeSureTheUsbCableIsPluggedIn);
                }
              }
            }
            else
            {
              PreviewCanFrameReceived -= CheckCanFrame;
            }

            portOpen = true;
          }
          catch (UnauthorizedAccessException e)
          {
            Logger.Error(e.Message, e);
            throw new DeviceEnableException(Resource.FailedToFindCanPortMakeSureTheUsbCableIsPluggedIn);
          }
          catch (ArgumentException e)
          {
            Logger.Error(e.Message, e);
            throw new DeviceEnableException(Resource.InvalidCanPortCheckYourDeviceSettings);
          }
          finally
          {
            if (!portOpen)
            {
              SerialPort.Close();
            }
          }
        }

        ConnectedPortName = SerialPort.PortName;
      }
      // On Windows the timer fires at once and then every 3 minutes to renew the keep-awake
      // request.
      if (OperatingSystem.IsWindows()) _powerStateTimer = new Timer(WhenPowerStateTimerTicks, null, TimeSpan.FromMinutes(0), TimeSpan.FromMinutes(3));
      // Leftovers from an Open without Dispose are only logged and then overwritten.
      if (_rawPackets != null || _cancellationTokenSource != null || _parsingThread != null)
      {
        Logger.Error("Serial port was previously opened and may not have been properly disposed.");
      }
      _rawPackets = new BlockingCollection<CanFrame>();
      _cancellationTokenSource = new CancellationTokenSource();
      // A background thread, so it does not keep the process alive on its own.
      _parsingThread = new Thread(ProcessRawPackets)
      {
        IsBackground = true,
        Name = "CAN RX",
        Priority = ThreadPriority.AboveNormal
      };
      _parsingThread.Start();

      // Replies to the broadcast ping are routed in ProcessPortData, which adds a processor for
      // each new sender; Open pauses 50 ms before returning.
      if (_moduleAddresses == null && _detector != null)
      {
        Logger.DebugFormatted("Detecting connected modules");
        var detectionPacket = _detector.BroadcastPingPacket;
        _detectionSent = DateTime.Now;
        Write(detectionPacket);
        Thread.Sleep(50);
      }

      Logger.Debug("Finished can port open " + ConnectedPortName);
    }
    /// <summary>
    /// Wraps the arguments in CanData with a fresh sequence number; routing then follows
    /// Write(CanData).
    /// </summary>
    public int Write(byte canAddress, byte commandId, byte[] data)
    {
      return Write(new CanData(commandId, GetSequenceNumber(), 0, canAddress, data));
    }
    /// <summary>
    /// A registered receiver goes to its processor. With a fixed address list, any other nonzero
    /// receiver is refused with UnregisteredDestination. Otherwise, in discovery mode or for
    /// receiver 0, an attempted-communication processor is reused or created for it. Data carrying
    /// the reserved check number gets a new number first.
    /// </summary>
    public int Write(CanData canData)
    {
      if (canData.SequenceNumber == CheckConnectionSequenceNumber)
      {
        canData.SequenceNumber = GetSequenceNumber();
      }

      if (_packetProcessors.ContainsKey(canData.Receiver))
      {
        _packetProcessors[canData.Receiver].ProcessSend(canData);
        return CanCommandReturnCodes.Success;
      }
      else if (_moduleAddresses != null && canData.Receiver != 0)
      {
        Logger.WarnFormatted($"Attempted to send can data to {canData.Receiver:X2} but {canData.Receiver:X2} was not registered as a module we are communicating with");
        return CanCommandReturnCodes.UnregisteredDestination;
      }
      lock (_packetProcessors)
      {
        if (_attemptedCommunicationProcessors.ContainsKey(canData.Receiver))
        {
          if (canData.Receiver != 0 && canData.Receiver != 0XFF)
          {
            Logger.InfoFormatted("Already attempted communication to {0:X2} but yet to receive a response.  Sending {1:X2} from {2:X2}", canData.Receiver, canData.CommandId == 0 ? canData.GetUniversalCommandId() : canData.CommandId, canData.Sender);
          }
          _attemptedCommunicationProcessors[canData.Receiver].ProcessSend(canData);
        }
        else
        {
          Logger.DebugFormatted("No Packet processor exists yet for {0:X2}", canData.Receiver);
          var canPacketProcessor = new CanPacketProcessor(_canPortControl, canData.Receiver, Logger);
          canPacketProcessor.ProcessSend(canData);
          _attemptedCommunicationProcessors.Add(canData.Receiver, canPacketProcessor);
        }
      }

      return CanCommandReturnCodes.Success;
    }
    /// <summary>
    /// Returns true when a frame is seen within 30 ms of starting, or when a ping reply arrives
    /// within 500 ms of writing the converter ping. A second caller during a check sends nothing
    /// and polls for up to 500 ms. A watchdog task closes the port if the ping write stalls.
    /// Returns false when the port is closed or on any exception.
    /// </summary>
    public bool CheckConnection()
    {
      if (!IsOpen)
      {
        return false;
      }
      var canDataReceived = false;

      // Set up cross thread event handler
      void CheckCanDataReceived(object sender, CanFrameEventArgs args) { canDataReceived = true; }
      PreviewCanFrameReceived += CheckCanDataReceived;
      // Reset so errors from an earlier check do not cut this one short;
      // WhenSerialPortErrorReceived raises it during detection.
      _errorCount = 0;
      Logger.DebugFormatted("Checking communication on port {0}", ConnectedPortName ?? SerialPort.PortName);

      // remote solutions seems to need time to pick up on port changes.
      Thread.Sleep(30);
      try
      {
        // Any frame seen by preview handlers during the 30 ms wait counts as proof of a live link.
        if (canDataReceived)
        {
          Logger.Debug("Can data received. No need to send detection packet");
          return true;
        }
        var timer = Stopwatch.StartNew();
        // Another check is in flight, so this one waits on its outcome instead of sending a second
        // ping, polling every 10 ms for at most about 50 passes.
        if (_detectingCanData)
        {
          // We detected can data before main event loop was initiated
          Logger.Warn("Already checking connection");
          while (_detectingCanData)
          {
            Thread.Sleep(10);
            if (timer.ElapsedMilliseconds > 500)
            {
              return canDataReceived;
            }

            if (_errorCount >= MaxDetectionErrorCount)
            {
              Logger.Warn("Error count exceeded while checking connection");
              return false;
            }

            if (canDataReceived) { break; }
          }

          return canDataReceived;
        }

        // From here AddPacket tests frames against the detector and signals _checkConnectionEvent.
        _detectingCanData = true;
        var writeComplete = false;
        // Keeps the watchdog's Close from overlapping the ping Write.
        var checkConnectionSemaphore = new SemaphoreSlim(1, 1);
        // Polls every 30 ms until detection ends; with the 500 ms WriteTimeout set by Open, it
        // acts once 1000 ms pass without writeComplete by raising WriteTimeout, setting
        // RequiresProcessKill and closing the port.
        async Task UpdateConnectionDetectStatus()
        {
          Logger.Debug("Monitoring serial port write for completion");
          while (_detectingCanData)
          {
            if (timer.ElapsedMilliseconds > SerialPort.WriteTimeout * 2 && !writeComplete)
            {
              Logger.Warn($"Failed to write out {ConnectedPortName ?? SerialPort.PortName} after {timer.ElapsedMilliseconds} ms");
              Logger.Error("Forcing port closure");
              RequiresProcessKill = true;
              RaiseCanErrorReceived(new CanErrorReceivedEventArgs(CanError.WriteTimeout, CanConveterPacket, null));
              await checkConnectionSemaphore.WaitAsync();
              try
              {
                SerialPort.Close();
              }
              finally
              {
                checkConnectionSemaphore.Release();
              }
              Logger.Warn("Finished closing port " + SerialPort.PortName);
              break;
            }
            await Task.Delay(30);
          }

          Logger.Debug($"Finished detecting can data after {timer.ElapsedMilliseconds} ms");
        }

        // Fire-and-forget; it stops on its own once finally clears _detectingCanData.
        Task.Run(UpdateConnectionDetectStatus);
        if (CanConveterPacket != null)
        {
          checkConnectionSemaphore.Wait();
          try
          {
            // During detection the byte Write rethrows a timeout on this packet, and the catch
            // below turns it into false.
            Write(CanConveterPacket);
          }
          finally
          {
            checkConnectionSemaphore.Release();
          }

          Logger.Debug($"Finished writing CAN converter detection packet after {timer.ElapsedMilliseconds} ms");
        }
        // Set even when no converter packet exists, so the watchdog stands down while the event
        // wait runs.
        writeComplete = true;
        // AddPacket sets the event; 500 ms without a valid reply returns false.
        return _checkConnectionEvent.WaitOne(500);
      }
      catch (Exception ex)
      {
        Logger.Error("Failed to check connection on CAN port", ex);
        return false;
      }
      finally
      {
        // Clearing the flag ends the watchdog loop and returns AddPacket to normal queueing.
        _detectingCanData = false;
        PreviewCanFrameReceived -= CheckCanDataReceived;
      }
    }
    /// <summary>
    /// Once the reader is idle or the wait runs out, the port is disposed under both locks.
    /// Processors are then disposed, the queue is completed and the token cancelled, and the
    /// parsing thread gets 3 s to finish before the fields are nulled for a later Open.
    /// </summary>
    public void Dispose()
    {
      Logger.DebugFormatted("Disposing Serial Port {0}", ConnectedPortName);
      // Tells ProcessRawPackets to stop after its current frame.
      _disposing = true;
      if (_powerStateTimer != null)
      {
        _powerStateTimer.Dispose();
      }
      // Restores the plain continuous state, withdrawing the keep-awake request made by the timer.
      if (OperatingSystem.IsWindows()) KernalNativeMethods.SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS);
      var start = DateTime.Now;
      // TimeSpan.Seconds is the whole-second component, so the loop gives up only once 2 s have
      // passed; at 1.9 s Seconds is 1 and waiting continues.
      while (_readingPortData)
      {
        Thread.Sleep(10);
        var diff = DateTime.Now - start;
        if (diff.Seconds > 1)
        {
          Logger.Warn("Reading CAN serial port did not complete in expected time.");
          break;
        }
      }
      // Taking _portLock and then _readLock blocks writes and read callbacks while the port is
      // disposed.
      lock (_portLock)
      {
        lock (_readLock)
        {
          SerialPort?.Dispose();
        }
      }
      lock (_packetProcessors)
      {
        foreach (var packetProcessor in _packetProcessors)
        {
          packetProcessor.Value.Dispose();
        }
        _packetProcessors.Clear();
      }

      // Either completing the queue or cancelling the token ends the consuming loop; AddPacket
      // checks IsAddingCompleted, so frames from late reads are dropped.
      _rawPackets?.CompleteAdding();
      _cancellationTokenSource?.Cancel();
      var parsingThread = _parsingThread;
      if (parsingThread != null && !parsingThread.Join(3000))
      {
        Logger.Warn("Failed to join parse thread");
      }
      _cancellationTokenSource?.Dispose();

      // Nulling lets the next Open build fresh instances without logging the leftover warning.
      _parsingThread = null;
      _cancellationTokenSource = null;
      _rawPackets = null;
      Logger.InfoFormatted("Disposed Serial Port {0}", GetHashCode());
    }
    /// <summary>
    /// Invalid frames are never sent; the caller gets InavlidPacket instead.
    /// </summary>
    public int Write(CanFrame canFrame)
    {
      if (canFrame.IsValid)
      {
        if (CANLoggingEnabled) Logger.DebugFormatted("OUT: {0}", canFrame);

        return Write(canFrame.ToPacket());
      }

      Logger.ErrorFormatted("Failed to send can frame {0} because it is invalid", canFrame);
      return CanCommandReturnCodes.InavlidPacket;
    }
    /// <summary>
    /// A carrier-detect change always triggers a connection check; other pin changes do so only
    /// when no read or write happened in the last second. A failed check raises SerialDisconnect on
    /// the thread pool and marks the port disconnected, and the next successful check raises
    /// SerialReconnect.
    /// </summary>
    private void WhenPinChanges(object sender, SerialPinChangedEventArgs e)
    {
      Logger.InfoFormatted("Serial pin changed: {0}", e.EventType);
      if (e.EventType != SerialPinChange.CDChanged)
      {
        if ((DateTime.Now - _lastWrite).TotalSeconds < 1 ||
            (DateTime.Now - _lastRead).TotalSeconds < 1)
        {
          Logger.DebugFormatted("The port was active within the last 1 second.  Ignoring pin changed: {0}", e.EventType);
          return;
        }
        Logger.InfoFormatted("The port is not busy.  Checking connection even on pin changed {0}", e.EventType);
      }

      bool connected;
      Exception exception = null;
      if (_disconnected)
      {
        // the Comm port sometimes reports CTS change states out of order
        Thread.Sleep(50);
      }
      try
      {
        // CheckConnection can block this event thread for roughly half a second.
        connected = SerialPort.IsOpen && CheckConnection();
      }
      catch (Exception ex)
      {
        connected = false;
        Logger.ErrorFormatted("Failed to check connection after pin change event. {0}", ex);
        exception = ex;
      }
      if (!connected)
      {
        Logger.ErrorFormatted("Not connected after pin changed: {0}", e.EventType);
        RaiseCanErrorReceivedAsync(new CanErrorReceivedEventArgs(CanError.SerialDisconnect, null, exception ?? new Exception(Resource.SerialCanPort_WhenPinChanges_Failed_to_find_connection_after_serial_pin_change)));
        _disconnected = true;
      }
      else if (_disconnected)
      {
        _disconnected = false;
        Logger.InfoFormatted("Reconnected serial port");
        RaiseCanErrorReceived(new CanErrorReceivedEventArgs(CanError.SerialReconnect, null, null));
      }
    }
    /// <summary>
    /// Starts a chain of asynchronous reads: each completion copies the bytes out, parses them and
    /// then calls kickoffRead again for the next read. The chain ends when the port is found closed
    /// or BeginRead itself throws.
    /// </summary>
    private void KickOffRead()
    {
      Logger.Info("Starting stream read on " + SerialPort.PortName);
      // One 512-byte buffer serves every read; the next BeginRead starts only after the previous
      // result has been copied out.
      var readData = new byte[512];

      // Declared first so the lambda can call itself.
      Action kickoffRead = null;
      _lastRead = DateTime.Now;
      kickoffRead = () =>
      {
        lock (_readLock)
        {
          if (!SerialPort.IsOpen)
          {
            return;
          }
          try
          {
            SerialPort.BaseStream.BeginRead(readData, 0, readData.Length,
             ar =>
             {
               try
               {
                 byte[] portData;
                 lock (_readLock)
                 {
                   _readingPortData = true;
                   // Returning here also skips the re-arm call below, ending the chain after
                   // close; finally still runs.
                   if (!SerialPort.IsOpen)
                   {
                     return;
                   }
                   // EndRead gives the number of bytes that arrived, and only that many are
                   // copied, e.g. 14 of the 512.
                   var size = SerialPort.BaseStream.EndRead(ar);
                   portData = new byte[size];
                   Buffer.BlockCopy(readData, 0, portData, 0, size);
                   _readingPortData = false;
                 }

                 // Parsing runs outside _readLock, so Dispose is not held up by frame handling.
                 ParsePacketData(portData);

                 var readTime = (DateTime.Now - _lastRead);
                 _lastRead = DateTime.Now;
                 if (Logger.IsDebugEnabled)
                 {
                   if (readTime.TotalMilliseconds > 500)
                   {
                     Logger.DebugFormatted($"Time since last port read {readTime.TotalMilliseconds} ms");
                   }
                 }
               }
               catch (IOException ioException)
               {
                 Logger.Warn(ioException.Message, ioException);
                 RaiseCanErrorReceived(new CanErrorReceivedEventArgs(CanError.SerialDisconnect, null, ioException));
               }
               catch (InvalidOperationException invalidOperationException)
               {
                 Logger.Error(invalidOperationException.Message, invalidOperationException);
                 RaiseCanErrorReceived(new CanErrorReceivedEventArgs(CanError.PortError, null, invalidOperationException));
               }
               finally
               {
                 _readingPortData = false;
               }
               kickoffRead();
             }, null);
            // The callback does the re-arming; if BeginRead throws, the error is reported below
            // and the chain ends.
            return;
          }
          catch (IOException ioException)
          {
            Logger.Error(ioException.Message, ioException);
            RaiseCanErrorReceived(new CanErrorReceivedEventArgs(CanError.PortError, null, ioException));
          }
          catch (InvalidOperationException invalidOperationException)
          {
            Logger.Error(invalidOperationException.Message, invalidOperationException);
            RaiseCanErrorReceived(new CanErrorReceivedEventArgs(CanError.PortError, null, invalidOperationException));
          }
          catch (UnauthorizedAccessException unauthorizedAccessException)
          {
            Logger.Error(unauthorizedAccessException.Message, unauthorizedAccessException);
            RaiseCanErrorReceived(new CanErrorReceivedEventArgs(CanError.PortError, null, unauthorizedAccessException));
          }
        }
      };
      kickoffRead();
      Logger.Debug("Completed setting up 1st async port read");
    }
    /// <summary>
    /// Body of the parsing thread: takes frames in arrival order from _rawPackets and routes each
    /// through ProcessPortData. An exception from one frame is logged and raised as
    /// CanError.Unknown on the thread pool so the loop continues; cancellation, completion of the
    /// queue or _disposing ends it.
    /// </summary>
    private void ProcessRawPackets()
    {
      try
      {
        Logger.Info("Starting CAN packet processing thread");
        foreach (var rawPacket in _rawPackets.GetConsumingEnumerable(_cancellationTokenSource.Token))
        {
          try
          {
            ProcessPortData(rawPacket);
          }
          catch (Exception ex)
          {
            try
            {
              Logger.Error(ex.Message, ex);
              Logger.Error("Failed to process packet: " + rawPacket);
            }
            catch (Exception e)
            {
              Logger.Error(e.Message, e);
            }
            try
            {
              // If starting the asynchronous raise fails, the error is raised synchronously
              // instead.
              RaiseCanErrorReceivedAsync(new CanErrorReceivedEventArgs(CanError.Unknown, rawPacket, ex));
            }
            catch (Exception exception)
            {
              Logger.Error(exception.Message, exception);
              RaiseCanErrorReceived(new CanErrorReceivedEventArgs(CanError.Unknown, null, exception));

            }
          }
          if (_disposing)
          {
            break;
          }
        }
      }
      catch (OperationCanceledException)
      {
        Logger.Info("CAN data parsing canceled.");
      }
      catch (ObjectDisposedException ex)
      {
        Logger.Warn("An error occurred while parsing CAN Data.");
        Logger.Warn(ex);
      }
      finally
      {
        Logger.Info($"Exiting raw CAN packet processing thread. Complete: {_rawPackets?.IsCompleted}");
      }
    }
    /// <summary>
    /// Outside detection and scanning, errors become PortError events. During them they are only
    /// logged, and _errorCount is pushed to its limit so a waiting second CheckConnection caller
    /// returns false.
    /// </summary>
    private void WhenSerialPortErrorReceived(object sender, SerialErrorReceivedEventArgs e)
    {
      var message = $"Serial port error: {e.EventType}. Port: {SerialPort.PortName}";
      if (!_detectingCanData && !_findingCanPort)
      {
        Logger.Error(message);
        RaiseCanErrorReceived(new CanErrorReceivedEventArgs(CanError.PortError, null, new Exception(message)));

      }
      else
      {
        _errorCount = MaxDetectionErrorCount;
        Logger.Warn(message);
        Logger.Warn("Serial port error will not be propagated because it ocurred during a connection detection");
      }
    }
    /// <summary>
    /// Runs the handlers on the thread pool so the reader and parsing threads do not wait for them.
    /// </summary>
    protected virtual void RaiseCanErrorReceivedAsync(CanErrorReceivedEventArgs e)
    {
      Task.Factory.StartNew(() =>
      RaiseCanErrorReceived(e)
        );
    }
    /// <summary>
    /// Invokes the handlers on the calling thread.
    /// </summary>
    protected internal virtual void RaiseCanErrorReceived(CanErrorReceivedEventArgs e)
    {
      CanErrorReceived?.Invoke(this, e);
    }
    /// <summary>
    /// Stamps _lastWrite for WhenPinChanges and then writes under _portLock. Outside port scanning
    /// most failures become error events and CanPortUnavailable; during scanning they are rethrown
    /// so Open rejects the port.
    /// </summary>
    private int Write(byte[] canPacket)
    {
      _lastWrite = DateTime.Now;
      try
      {
        lock (_portLock)
        {
          SerialPort.Write(canPacket, 0, canPacket.Length);
        }
      }
      catch (InvalidOperationException e)
      {
        // COM port not open
        if (!_findingCanPort)
        {
          var frame = CanFrame.Create(canPacket);
          Logger.ErrorFormatted("Failed to write packet {0} because the COM port is closed. {1}", frame, e);
          RaiseCanErrorReceivedAsync(new CanErrorReceivedEventArgs(CanError.PortError, frame, e));
        }
        else
        {
          throw;
        }
        return CanCommandReturnCodes.CanPortUnavailable;
      }
      catch (TimeoutException e)
      {
        // The frame is rebuilt from the bytes for logging and for the error event.
        var frame = CanFrame.Create(canPacket);
        if (!_findingCanPort && !_detectingCanData)
        {
          Logger.ErrorFormatted("Failed to send {0} because the write timed out", frame);
          Logger.Error(e.Message, e);
        }
        else
        {
          Logger.InfoFormatted("Failed to find CAN connection on com {0}. Because '{1}'", SerialPort.PortName, e.Message);
        }

        // During detection a timed-out converter ping is rethrown to CheckConnection, which then
        // returns false.
        if (_detectingCanData && frame.Equals(CanConveterPacket))
        {
          throw;
        }
        RaiseCanErrorReceivedAsync(new CanErrorReceivedEventArgs(CanError.WriteTimeout, frame, e));

        // for some COM types, especially remote desk tops
        // sometimes the write will time out but the port is still open
        // and thus probably written to
        // this was causing issues on power on pings
        // if the ping timed out sometimes the device would receive it
        // after the fact and go into a startup state but not
        // communicate that startup state with the proper pins
        lock (_portLock)
        {
          if (SerialPort.IsOpen)
          {
            Logger.InfoFormatted("The port still appears open after time out.  Retrying send of {0}", frame);
            try
            {
              SerialPort.Write(canPacket, 0, canPacket.Length);
            }
            catch (Exception ex)
            {
              Logger.ErrorFormatted("Failed to re-send {0} because the write failed", frame);
              Logger.Error(ex.Message, ex);
              RaiseCanErrorReceivedAsync(new CanErrorReceivedEventArgs(CanError.PortError, frame, ex));
              return CanCommandReturnCodes.CanPortUnavailable;
            }
          }
        }

        return CanCommandReturnCodes.Success;
      }
      catch (Exception e)
      {
        if (!_findingCanPort)
        {
          var frame = CanFrame.Create(canPacket);
          Logger.ErrorFormatted("Failed to send {0} because the write failed", frame);
          Logger.Error(e.Message, e);
          RaiseCanErrorReceivedAsync(new CanErrorReceivedEventArgs(CanError.PortError, frame, e));
        }
        else
        {
          throw;
        }
        return CanCommandReturnCodes.CanPortUnavailable;
      }
      return CanCommandReturnCodes.Success;
    }
    /// <summary>
    /// Byte arithmetic wraps, and the reserved check number and 0xFF are skipped: from 254 the
    /// increment gives 0xFF, which is bumped again and wraps to 0. If the check number is 7, a
    /// counter at 6 returns 8.
    /// </summary>
    private byte GetSequenceNumber()
    {
      _sequenceNumber++;

      if (_sequenceNumber == CheckConnectionSequenceNumber)
      {
        _sequenceNumber++;
      }

      if (_sequenceNumber == 0xFF)
      {
        return ++_sequenceNumber;
      }

      return _sequenceNumber;
    }
    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for an address with no processor;
    /// attempted-communication processors are not looked up here.
    /// </summary>
    protected internal CanPacketProcessor GetPacketProcessor(byte address)
    {
      return _packetProcessors[address];
    }
    protected internal virtual void RaiseCanDataReceived(CanDataReceivedEventArgs e)
    {
      CanDataReceived?.Invoke(this, e);
    }

    /// <summary>
    /// Run on Windows by the timer; asks the OS to keep the system running and to allow away mode,
    /// and ES_CONTINUOUS keeps this in force until Dispose resets it.
    /// </summary>
    private void WhenPowerStateTimerTicks(object state)
    {
      KernalNativeMethods.SetThreadExecutionState(EXECUTION_STATE.ES_AWAYMODE_REQUIRED |
                                                    EXECUTION_STATE.ES_CONTINUOUS |
                                                    EXECUTION_STATE.ES_SYSTEM_REQUIRED);
    }
    /// <summary>
    /// Frames begin and end with Stx, and an EscFlag before an Stx or EscFlag marks that byte as
    /// data. Bytes are kept as received, escapes included, and each completed frame from opening to
    /// closing Stx goes to AddPacket. _packet, _escMode and _haveStx persist across calls, so a
    /// frame may span several reads.
    /// </summary>
    public void ParsePacketData(byte[] dataBytes)
    {
      lock (_packet)
      {
        foreach (var dataByte in dataBytes)
        {
          if (_escMode)
          {
            // Any other byte after EscFlag drops the partial frame; that byte is then kept as
            // stray data, which the next Stx discards.
            if (dataByte != CanFrame.Stx
                && dataByte != CanFrame.EscFlag)
            {
              Logger.ErrorFormatted("Bad data after escape flag in CAN packet: {0}", BitConverter.ToString(_packet.ToArray()));
              _escMode = false;
              _haveStx = false;
              _packet.Clear();
              _parseTimer.Restart();
            }
            // The escaped byte is stored and cannot open or close a frame.
            if (dataByte == CanFrame.EscFlag || dataByte == CanFrame.Stx)
            {
              _escMode = false;
              _parseTimer.Restart();
              _packet.Add(dataByte);
              continue;
            }
          }

          if (!_escMode && dataByte == CanFrame.Stx)
          {
            // Opening Stx; stray bytes collected before it are dropped.
            if (!_haveStx)
            {
              _parseTimer.Restart();
              _haveStx = true;
              if (_packet.Count > 0)
              {
                Logger.WarnFormatted("Discarding invalid packet data {0}", BitConverter.ToString(_packet.ToArray()));
                _packet.Clear();
              }
              _packet.Add(dataByte);
              continue;
            }

            // An Stx fewer than 8 bytes in is taken as a fresh start rather than an end, and it
            // counts as an error. Stx plus 5 bytes is 6 bytes, so that partial frame is dropped
            // and this Stx opens the next one while _haveStx stays true.
            if (_packet.Count < 8)
            {
              Logger.WarnFormatted("Discarding invalid packet data.  Starting new frame");
              _errorCount += 1;
              _packet.Clear();
              _packet.Add(dataByte);
              continue;
            }
            // The closing Stx is appended, so AddPacket receives both delimiters.
            if (_packet.Count > 0)
            {
              _packet.Add(dataByte);
              AddPacket(_packet.ToArray());
              _packet.Clear();
              _haveStx = false;
              _escMode = false;
              continue;
            }
          }
          else if (!_escMode && dataByte == CanFrame.EscFlag)
          {
            // The EscFlag itself is kept in _packet by the line below.
            _escMode = true;
          }
          _packet.Add(dataByte);
        }
      }
    }
    /// <summary>
    /// Runs on the reader thread, and preview handlers see the frame first; a handled frame stops
    /// here unless a check is waiting. During a check, a valid frame with more than one data byte
    /// that the detector accepts, or any such frame without a detector, signals CheckConnection and
    /// is consumed. Surviving frames are queued for the parsing thread unless the queue is missing
    /// or completed.
    /// </summary>
    private void AddPacket(byte[] data)
    {
      if (data == null) { return; }

      var canFrameEvent = new CanFrameEventArgs(data, _parseTimer.Elapsed);
      if (CANLoggingEnabled) Logger.DebugFormatted("IN:  {0}", canFrameEvent.Frame);

      RaisePreviewCanFrameReceived(canFrameEvent);
      // Can converter broadcast packet should route through the normal logic
      // to look just like it came from a module on the bus.
      if (canFrameEvent.Handled
          && !_detectingCanData)
      {
        return;

      }
      if (_detectingCanData)
      {
        var canFrame = canFrameEvent.Frame;
        if (canFrame.IsValid && canFrame.Data.Length > 1)
        {
          if (_detector == null || _detector.ValidatePingPacket(canFrame))
          {
            _checkConnectionEvent.Set();
            _detectingCanData = false;
            if (CANLoggingEnabled)
            {
              Logger.InfoFormatted("Found valid CAN reply {0}.  Sender {1:X2}.  Port: {2}",
                                  canFrame,
                                  canFrame.Sender,
                                  SerialPort.PortName);
            }

            return;
          }
        }

        if (canFrameEvent.Handled)
        {
          return;
        }
      }
      if (_rawPackets == null)
      {
        Logger.Debug($"No packet collection. Discarding {canFrameEvent.Frame}");
        return;
      }
      // Backlog size before this frame, used only for logging.
      var count = _rawPackets.Count;

      // Need to check add is complete as we have an async read
      // that could write to a disposed collection
      if (!_rawPackets.IsAddingCompleted)
      {
        try
        {
          if (!canFrameEvent.Handled)
          {
            _rawPackets.TryAdd(canFrameEvent.Frame);
          }
        }
        catch (InvalidOperationException ioe)
        {
          Logger.Warn("Failed to add received CAN data to the raw packet collection.");
          Logger.Warn(ioe);
        }
        catch (NullReferenceException ne)
        {
          Logger.Warn("Failed to add received CAN data to the raw packet collection.");
          Logger.Warn(ne);
        }
      }
      else
      {
        Logger.DebugFormatted("Adding was completed when data '{0}' was received", canFrameEvent.Frame);
      }

      // The backlog is logged once more than 3 frames wait for non-CANopen frames, and once more
      // than 10 wait for any frame.
      if (count > 3 && CANLoggingEnabled)
      {
        if (!canFrameEvent.Frame.IsCanOpen || count > 10)
        {
          Logger.DebugFormatted("Already had {0} packets to process when {1} came in.", count, canFrameEvent.Frame);
        }
      }
    }
    /// <summary>
    /// Runs on the parsing thread, where CanFrameReceived handlers go first and may claim the
    /// frame. Valid frames sent to receiver 0 or 0xFF, and CANopen frames, go to the processor for
    /// their sender; other valid frames go to UnprocessedDataReceived. Invalid frames are only
    /// logged.
    /// </summary>
    public void ProcessPortData(CanFrame canFrame)
    {
      var e = new CanFrameEventArgs(canFrame);
      RaiseCanFrameReceived(e);

      if (e.Handled)
      {
        return;
      }

      if (canFrame.IsValid)
      {

        if (canFrame.Receiver == 0 || canFrame.Receiver == 0xFF || canFrame.IsCanOpen)
        {
          var moduleAddress = canFrame.Sender;
          // CANopen frames from sender 0 are only logged and never routed.
          if (canFrame.IsCanOpen && canFrame.Sender == 0)
          {
            if (CANLoggingEnabled)
            {
              var canOpenFrame = (CanOpenFrame)canFrame;
              Logger.Debug($"Inter-node IN: {canFrame.PacketType} {canOpenFrame}");
            }
            return;
          }
          lock (_packetProcessors)
          {
            // Discovery mode registers each new sender, reusing the processor Write created when
            // sending to that address, if there is one.
            if (_moduleAddresses == null && !_packetProcessors.ContainsKey(moduleAddress))
            {
              Logger.InfoFormatted("Adding new CAN packet processor for {0:X2}", moduleAddress);
              _packetProcessors.Add(moduleAddress, _attemptedCommunicationProcessors.ContainsKey(moduleAddress) ? _attemptedCommunicationProcessors[moduleAddress] : new CanPacketProcessor(_canPortControl, moduleAddress, Logger));
            }
          }
          // With a fixed list, unknown senders miss here and go to UnprocessedDataReceived.
          if (_packetProcessors.ContainsKey(moduleAddress))
          {
            // The first ping reply after Open's scan ends module detection and logs the timing
            // against _detectionSent.
            if (IsDetectingModules && _detector.ValidatePingPacket(canFrame))
            {
              _lastDetection = DateTime.Now;
              IsDetectingModules = false;
              var detectionTime = DateTime.Now - _detectionSent;
              var timeToFirstReceived = _lastDetection - _detectionSent;
              Logger.InfoFormatted("Detected Available modules: {0}.  Detection time {2:N1} ms. Time to first receive {1:N1} ms", BitConverter.ToString(CommunicatingAddresses.ToArray()), detectionTime.TotalMilliseconds, timeToFirstReceived.TotalMilliseconds);
            }
            _packetProcessors[moduleAddress].ProcessReply(canFrame, true);
          }
          else
          {
            Logger.WarnFormatted("No packet processor found for module {0:X2} to process packet: {1}", moduleAddress, canFrame.ToString());

            var ev = new CanFrameEventArgs(canFrame);
            RaiseUnprocessedDataReceived(ev);
          }
        }
        else
        {
          // This is not a device communicating with us
          // which means they could be multiple nodes on the CAN bus
          // or a spurious CAN packet from electrical noise
          var ev = new CanFrameEventArgs(canFrame);
          RaiseUnprocessedDataReceived(ev);
          if (!ev.Handled && CANLoggingEnabled)
          {
            Logger.DebugFormatted("Unprocessed packet: {0}", canFrame);
          }
        }
      }
      else
      {
        Logger.ErrorFormatted("Received invalid CAN packet: {0}", canFrame.ToString());
        // since this path is executed serially
        // if the user or downstream code doesn't issue a response to the packet
        // communication would stop on the bus. So we just log it for now.
      }
    }
    /// <summary>
    /// Handlers may set Handled to suppress the unprocessed-packet debug log.
    /// </summary>
    protected internal virtual void RaiseUnprocessedDataReceived(CanFrameEventArgs e)
    {
      UnprocessedDataReceived?.Invoke(this, e);
    }
    /// <summary>
    /// Invoked on the parsing thread; setting Handled stops routing.
    /// </summary>
    protected virtual void RaiseCanFrameReceived(CanFrameEventArgs e)
    {
      CanFrameReceived?.Invoke(this, e);
    }
    /// <summary>
    /// Invoked on the reader thread before queueing; Open and CheckConnection use it to notice any
    /// incoming frame.
    /// </summary>
    protected virtual void RaisePreviewCanFrameReceived(CanFrameEventArgs e)
    {
      PreviewCanFrameReceived?.Invoke(this, e);
    }
  }
}
