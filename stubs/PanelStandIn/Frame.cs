// Stands in for the Rubicon PPK control panel (test/dev stand-in, not the device's firmware).
// Frame format of the panel's wire protocol, written independently of the configurator's comserv:
// [B6 'I' | B9 'F'] [type] [serial LE] [L = 1 + payload] [command] [payload] [CRC-16/KERMIT LE over bytes 0..5+L] [seq LE].
// After a byte 0xB6 (and 0xB9 when the sender is the slave) at index >= 2 a 0x00 is inserted; the last byte is never stuffed.
using System.Collections.Generic;

namespace PanelStandIn
{
    public static class Frame
    {
        // CRC-16/KERMIT: reflected polynomial 0x1021 (0x8408), init 0, no final xor
        public static ushort Crc16(byte[] data, int offset, int count)
        {
            ushort crc = 0;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0x8408) : (ushort)(crc >> 1);
            }
            return crc;
        }

        /// <summary>Builds a stuffed frame. master: B6 'I' (request), else B9 'F' (answer).</summary>
        public static byte[] Build(bool master, byte type, ushort serial, byte command, byte[] payload, ushort seq)
        {
            payload ??= new byte[0];
            var raw = new List<byte> { master ? (byte)0xB6 : (byte)0xB9, master ? (byte)'I' : (byte)'F', type,
                (byte)serial, (byte)(serial >> 8), (byte)(1 + payload.Length), command };
            raw.AddRange(payload);
            ushort crc = Crc16(raw.ToArray(), 0, raw.Count);
            raw.Add((byte)crc); raw.Add((byte)(crc >> 8));
            raw.Add((byte)seq); raw.Add((byte)(seq >> 8));
            var res = new List<byte>(raw.Count + 8);
            for (int i = 0; i < raw.Count; i++)
            {
                res.Add(raw[i]);
                if (i >= 2 && i < raw.Count - 1 && (raw[i] == 0xB6 || (!master && raw[i] == 0xB9)))
                    res.Add(0);
            }
            return res.ToArray();
        }
    }

    /// <summary>Receive state machine: feeds bytes, returns unstuffed frames with a good CRC (length L+10, sequence number included).</summary>
    public class FrameReceiver
    {
        readonly byte[] buf = new byte[300];
        int pos;
        bool master, skip;
        public int BadCrc;

        public byte[] Feed(byte c)
        {
            if (skip) { skip = false; return null; }
            if (pos == 1)
            {
                if (c == (master ? (byte)'I' : (byte)'F')) { buf[pos++] = c; return null; }
                pos = 0; // fall through: maybe a new prefix
            }
            if (pos == 0)
            {
                if (c == 0xB6 || c == 0xB9) { master = c == 0xB6; buf[0] = c; pos = 1; }
                return null;
            }
            buf[pos++] = c;
            if (pos > 5 && pos == buf[5] + 10)
            {
                pos = 0;
                int n = buf[5] + 6;
                if (Crc16Ok(n))
                {
                    var frame = new byte[n + 4];
                    System.Array.Copy(buf, frame, frame.Length);
                    return frame;
                }
                BadCrc++;
                return null;
            }
            skip = c == 0xB6 || (!master && c == 0xB9);
            return null;
        }

        bool Crc16Ok(int n) => Frame.Crc16(buf, 0, n) == (ushort)(buf[n] | buf[n + 1] << 8);
    }
}
