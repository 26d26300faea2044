// Stands in for the USB serial CAN converter (address 0x10) and the DSP module (node 0x30) behind it; host bytes on stdin, replies on stdout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CanDevice
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            byte major = 7;
            bool scioAttached = true;
            bool selfTest = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--version" && i + 1 < args.Length && byte.TryParse(args[i + 1], out major))
                {
                    i++;
                }
                else if (args[i] == "--no-scio")
                {
                    scioAttached = false;
                }
                else if (args[i] == "--selftest")
                {
                    selfTest = true;
                }
                else
                {
                    Console.Error.WriteLine("usage: CanDevice [--version <major, default 7>] [--no-scio] [--selftest]");
                    return 2;
                }
            }
            if (selfTest)
            {
                return SelfTest();
            }

            Console.Error.WriteLine($"CanDevice: converter 0x10, DSP 0x30 firmware {major}, SCiO {(scioAttached ? "attached" : "absent")}");
            var device = new Device(Console.OpenStandardOutput(), major, scioAttached);
            var parser = new FrameParser();
            using var input = new BufferedStream(Console.OpenStandardInput());
            int value;
            while ((value = input.ReadByte()) >= 0)
            {
                SerialFrame? frame = parser.Feed((byte)value);
                if (frame != null)
                {
                    device.Handle(frame);
                }
            }
            return 0;
        }

        /// <summary>Feeds the host frames of can-protocol.md through parser and device and compares the replies byte for byte.</summary>
        private static int SelfTest()
        {
            var cases = new[]
            {
                "1E C7 78 80 00 80 08 08 00 FF FF FF FF FF FF 1B 1E D5 1E", "1E C7 78 00 80 80 02 08 00 FF FF FF FF FF FF 22 75 1E",
                "1E C7 79 80 00 80 02 09 02 FF FF FF FF FF FF 78 87 1E", "1E C7 78 01 80 80 04 89 02 00 07 FF FF FF FF B9 B0 1E",
                "1E 00 00 90 31 80 08 40 20 10 00 00 00 00 00 5B CB 1E", "1E 00 00 90 2D 80 08 43 20 10 00 02 00 00 00 54 F8 1E",
            };
            bool ok = SerialFrame.Crc("123456789"u8.ToArray(), 0, 9) == 0xFEE8;
            Console.WriteLine($"{(ok ? "ok  " : "FAIL")} CRC-16/BUYPASS check value FEE8");
            for (int i = 0; i < cases.Length; i += 2)
            {
                var output = new MemoryStream();
                var device = new Device(output, 7, true);
                var parser = new FrameParser();
                foreach (byte value in Convert.FromHexString(cases[i].Replace(" ", "")))
                {
                    SerialFrame? frame = parser.Feed(value);
                    if (frame != null)
                    {
                        device.Handle(frame);
                    }
                }
                bool same = SerialFrame.Hex(output.ToArray()) == cases[i + 1];
                Console.WriteLine($"{(same ? "ok  " : "FAIL")} {cases[i]} -> {SerialFrame.Hex(output.ToArray())}");
                ok &= same;
            }
            return ok ? 0 : 1;
        }
    }

    /// <summary>The converter and the DSP: answers ping, version query, SDO upload of 0x2010 and ISO transport writes.</summary>
    internal sealed class Device
    {
        private const byte ConverterAddress = 0x10;
        private const byte DspAddress = 0x30;
        private const int SdoNode = 0x32;
        private const byte SinglePdu = 0xEF;
        private const byte TransportData = 0xEB;
        private const byte TransportControl = 0xEC;

        private readonly Stream _output;
        private readonly byte _major;
        private readonly bool _scioAttached;
        private readonly SortedDictionary<byte, byte[]> _packets = new SortedDictionary<byte, byte[]>();
        private byte[]? _requestToSend;

        public Device(Stream output, byte major, bool scioAttached)
        {
            _output = output;
            _major = major;
            _scioAttached = scioAttached;
        }

        public void Handle(SerialFrame frame)
        {
            Console.Error.WriteLine($"CanDevice IN:  {frame}");
            if (frame.IsCanOpen)
            {
                HandleCanOpen(frame);
            }
            else if (frame.PduFormat == SinglePdu && frame.Dlc >= 2)
            {
                HandleCommand(frame.Destination, frame.Source, frame.Data[0], frame.Data[1]);
            }
            else if (frame.PduFormat == TransportControl && frame.Destination == DspAddress && frame.Dlc >= 1)
            {
                HandleTransportControl(frame);
            }
            else if (frame.PduFormat == TransportData && frame.Destination == DspAddress && frame.Dlc >= 1)
            {
                HandleTransportData(frame);
            }
            else
            {
                Console.Error.WriteLine("CanDevice: not answered");
            }
        }

        private void HandleCommand(byte destination, byte source, byte command, byte sequence)
        {
            if (destination == ConverterAddress && command == 0x08)
            {
                Send(SerialFrame.Iso(SinglePdu, source, ConverterAddress, command, sequence));
            }
            else if ((destination == DspAddress || destination == 0xFF) && command == 0x09)
            {
                Send(SerialFrame.Iso(SinglePdu, source, DspAddress, 0x89, sequence, 0x00, _major));
            }
            else
            {
                Console.Error.WriteLine($"CanDevice: command {command:X2} to {destination:X2} not answered");
            }
        }

        private void HandleCanOpen(SerialFrame frame)
        {
            byte[] data = frame.Data;
            // This host writes the SDO index big-endian: [specifier, index high, index low, subindex, data...].
            if (frame.CobId == 0x600 + SdoNode && !frame.IsRemoteRequest && data[0] == 0x40
                && data[1] == 0x20 && data[2] == 0x10 && data[3] == 0x00)
            {
                byte scio = (byte)(_scioAttached ? 2 : 0);
                // The reply echoes the index high byte first, as the request does, whereas
                // standard CANopen SDO frames carry the index low byte first.
                Send(SerialFrame.CanOpen(0x580 + SdoNode, 0x43, 0x20, 0x10, 0x00, scio, 0x00, 0x00, 0x00));
            }
            else
            {
                Console.Error.WriteLine("CanDevice: CANopen frame not answered");
            }
        }

        private void HandleTransportControl(SerialFrame frame)
        {
            byte[] data = frame.Data;
            if (data[0] == 0x10)
            {
                // RTS [10, length low, length high, packets, FF, PGN...] -> CTS for all packets, laid out like the host's own CTS.
                _requestToSend = data;
                _packets.Clear();
                Send(SerialFrame.Iso(TransportControl, frame.Source, DspAddress, 0x11, data[3], 0x01, 0xFF, 0xFF, 0xFE, 0xEF, 0x00));
            }
            else if (data[0] == 0xFF)
            {
                Console.Error.WriteLine("CanDevice: transport aborted by host");
                _requestToSend = null;
                _packets.Clear();
            }
        }

        private void HandleTransportData(SerialFrame frame)
        {
            if (_requestToSend == null)
            {
                Console.Error.WriteLine("CanDevice: transport data without a request to send, ignored");
                return;
            }
            // Packets are keyed by their first byte alone, so the message completes once as many
            // distinct first bytes have arrived as the request to send announced. That byte's
            // range is not checked, nor is the sender compared with the one that sent the request
            // to send. ISO 11783 transport numbers these packets from 1 up to that count.
            _packets[frame.Data[0]] = frame.Data[1..frame.Dlc];
            byte[] rts = _requestToSend;
            if (_packets.Count < rts[3])
            {
                return;
            }
            int length = rts[1] | (rts[2] << 8);
            byte[] message = _packets.Values.SelectMany(bytes => bytes).Take(length).ToArray();
            _requestToSend = null;
            _packets.Clear();
            Console.Error.WriteLine($"CanDevice: received {message.Length}-byte message [{SerialFrame.Hex(message)}]");
            // End of message acknowledgement, laid out like the host's own: [13, length low, length high, packets, FF, FE, EF, 00].
            Send(SerialFrame.Iso(TransportControl, frame.Source, DspAddress, 0x13, rts[1], rts[2], rts[3], 0xFF, 0xFE, 0xEF, 0x00));
            if (message.Length >= 2)
            {
                HandleCommand(DspAddress, frame.Source, message[0], message[1]);
            }
        }

        private void Send(SerialFrame frame)
        {
            byte[] bytes = frame.Encode();
            Console.Error.WriteLine($"CanDevice OUT: {frame} {SerialFrame.Hex(bytes)}");
            _output.Write(bytes, 0, bytes.Length);
            _output.Flush();
        }
    }
}
