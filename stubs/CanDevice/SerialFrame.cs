// Stands in for the serial side of the USB CAN converter: the 18-byte frames SerialCanPort writes and reads (see can-protocol.md).
using System;
using System.Collections.Generic;

namespace CanDevice
{
    /// <summary>One serial CAN frame: 4 id bytes, flags, DLC and 8 data bytes (ISO 11783 29-bit id, or CANopen COB-ID).</summary>
    internal sealed class SerialFrame
    {
        public const byte Delimiter = 0x1E;
        public const byte Escape = 0x1B;

        public SerialFrame(byte[] id, byte flags, byte dlc, byte[] data)
        {
            Id = id;
            Flags = flags;
            Dlc = Math.Min((int)dlc, 8);
            Data = data;
        }

        public byte[] Id { get; }
        public byte Flags { get; }
        public int Dlc { get; }
        public byte[] Data { get; }

        public bool IsCanOpen => Id[0] == 0 && CobId > 0;
        public bool IsRemoteRequest => (Flags & 0x40) != 0;
        public int CobId => (Id[2] | (Id[3] << 8)) >> 3;
        public byte PduFormat => (byte)(((Id[0] & 0x07) << 5) | (Id[1] >> 3));
        public byte Destination => (byte)(((Id[1] & 0x07) << 5) | (Id[2] >> 3));
        public byte Source => (byte)(((Id[2] & 0x07) << 5) | (Id[3] >> 3));

        /// <summary>ISO 11783 frame with priority 6, DLC = payload length, padded with FF.</summary>
        public static SerialFrame Iso(byte pduFormat, byte destination, byte source, params byte[] payload)
        {
            var id = new[]
            {
                (byte)((6 << 5) | (pduFormat >> 5)),
                (byte)((pduFormat << 3) | (destination >> 5)),
                (byte)((destination << 3) | (source >> 5)),
                (byte)(source << 3)
            };
            return new SerialFrame(id, 0x80, (byte)payload.Length, Pad(payload, 0xFF));
        }

        /// <summary>CANopen frame: id bytes 00 00 then (COB-ID &lt;&lt; 3) little-endian, padded with 00.</summary>
        public static SerialFrame CanOpen(int cobId, params byte[] payload)
        {
            var id = new byte[] { 0, 0, (byte)(cobId << 3), (byte)(cobId >> 5) };
            return new SerialFrame(id, 0x80, (byte)payload.Length, Pad(payload, 0x00));
        }

        public byte[] Encode()
        {
            var output = new List<byte> { Delimiter, Id[0], Id[1] };
            // ISO ids go out verbatim; the CANopen COB-ID bytes are escaped like the data.
            if (Id[0] == 0)
            {
                AddEscaped(output, Id[2]);
                AddEscaped(output, Id[3]);
            }
            else
            {
                output.Add(Id[2]);
                output.Add(Id[3]);
            }
            AddEscaped(output, Flags);
            AddEscaped(output, (byte)Dlc);
            foreach (byte value in Data)
            {
                AddEscaped(output, value);
            }
            ushort crc = Crc(output, 1, output.Count - 1);
            AddEscaped(output, (byte)crc);
            AddEscaped(output, (byte)(crc >> 8));
            output.Add(Delimiter);
            return output.ToArray();
        }

        /// <summary>CRC-16/BUYPASS (poly 0x8005, init 0, not reflected, no final xor).</summary>
        public static ushort Crc(IReadOnlyList<byte> bytes, int start, int count)
        {
            int crc = 0;
            for (int i = start; i < start + count; i++)
            {
                crc ^= bytes[i] << 8;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (crc << 1) ^ 0x8005 : crc << 1;
                }
            }
            return (ushort)crc;
        }

        public static string Hex(byte[] bytes) => BitConverter.ToString(bytes).Replace('-', ' ');

        public override string ToString()
        {
            string payload = Hex(Data[..Dlc]);
            return IsCanOpen
                ? $"CANopen COB-ID {CobId:X3}{(IsRemoteRequest ? " RTR" : "")} [{payload}]"
                : $"ISO PF {PduFormat:X2} {Source:X2}->{Destination:X2} [{payload}]";
        }

        private static void AddEscaped(List<byte> output, byte value)
        {
            if (value == Delimiter || value == Escape)
            {
                output.Add(Escape);
            }
            output.Add(value);
        }

        private static byte[] Pad(byte[] payload, byte filler)
        {
            var data = new byte[8];
            Array.Fill(data, filler);
            Array.Copy(payload, data, Math.Min(payload.Length, 8));
            return data;
        }
    }

    /// <summary>Reassembles host frames from the byte stream: resyncs on 0x1E, unescapes, checks the CRC in either byte order.</summary>
    internal sealed class FrameParser
    {
        private readonly List<byte> _plain = new List<byte>();
        private readonly List<byte> _crcBytes = new List<byte>();
        private bool _inFrame;
        private bool _escaped;

        public SerialFrame? Feed(byte value)
        {
            if (!_inFrame)
            {
                if (value == SerialFrame.Delimiter)
                {
                    Start();
                }
                return null;
            }
            int index = _plain.Count;
            if (index == 16)
            {
                _inFrame = false;
                if (value != SerialFrame.Delimiter)
                {
                    Console.Error.WriteLine($"CanDevice: no end byte after {SerialFrame.Hex(_plain.ToArray())}, resyncing");
                    return null;
                }
                return Finish();
            }
            // Bytes 0-1 of the id are never escaped, nor are bytes 2-3 of an ISO id (CANopen ids start with 00).
            bool verbatim = index < 2 || (index < 4 && _plain[0] != 0);
            if (verbatim)
            {
                if (index == 0 && value == SerialFrame.Delimiter)
                {
                    return null; // back-to-back delimiters: this one starts the frame
                }
                Add(value);
            }
            else if (_escaped)
            {
                _escaped = false;
                if (value != SerialFrame.Delimiter && value != SerialFrame.Escape)
                {
                    Console.Error.WriteLine($"CanDevice: bad byte {value:X2} after escape, resyncing");
                    _inFrame = false;
                    return null;
                }
                Add(value);
            }
            else if (value == SerialFrame.Escape)
            {
                _escaped = true;
                if (index < 14)
                {
                    _crcBytes.Add(value);
                }
            }
            else if (value == SerialFrame.Delimiter)
            {
                Console.Error.WriteLine($"CanDevice: frame cut short after {SerialFrame.Hex(_plain.ToArray())}, resyncing");
                Start();
            }
            else
            {
                Add(value);
            }
            return null;
        }

        private void Start()
        {
            _inFrame = true;
            _escaped = false;
            _plain.Clear();
            _crcBytes.Clear();
        }

        private void Add(byte value)
        {
            if (_plain.Count < 14)
            {
                _crcBytes.Add(value); // the CRC covers the escaped bytes from the id to the last data byte
            }
            _plain.Add(value);
        }

        private SerialFrame? Finish()
        {
            byte[] plain = _plain.ToArray();
            ushort crc = SerialFrame.Crc(_crcBytes, 0, _crcBytes.Count);
            int lowFirst = plain[14] | (plain[15] << 8);
            int highFirst = (plain[14] << 8) | plain[15];
            if (crc != lowFirst && crc != highFirst)
            {
                Console.Error.WriteLine($"CanDevice: CRC {crc:X4} does not match {SerialFrame.Hex(plain)}, ignored");
                return null;
            }
            return new SerialFrame(plain[..4], plain[4], plain[5], plain[6..14]);
        }
    }
}
