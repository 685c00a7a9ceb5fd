/*
 * Checks the comserv Rubicon framing. Build assembles a frame with fillHeader, addData and
 * formPacket and cuts it to the returned size. Receive feeds it to a RubiconReceiver and gives the
 * decoded packet only when it is accepted and addressed to that receiver. The tests round-trip
 * frames with and without seq and slave, and check that a corrupted byte or another serial is
 * refused.
 */
using System;
using comserv;
using Xunit;

namespace RubiconTests
{
    public class ComservTests
    {
        /// <summary>
        /// The 600-byte buffer is large enough for every frame here; formPacket returns the real
        /// length, which the array is cut to.
        /// </summary>
        static byte[] Build(ushort serial, byte cmd, byte[] data, bool seq, bool slave = false)
        {
            byte[] frame = new byte[600];
            Rubicon.fillHeader(frame, 0x22, serial, slave, cmd);
            Rubicon.addData(frame, 255, data, (uint)data.Length);
            uint size = Rubicon.formPacket(frame, seq, 0x0102, slave);
            Array.Resize(ref frame, (int)size);
            return frame;
        }

        static unsafe byte[] Receive(RubiconReceiver rx, byte[] frame, bool seq)
        {
            byte[] buf = new byte[600];
            fixed (byte* p = buf)
            {
                if (!rx.receive(p, frame, (uint)frame.Length, seq) || !rx.isMyPacket(p))
                    return null;
            }
            // buf[5] counts the bytes after the first six, the command and the data as the
            // assertions read them, so the packet is trimmed to buf[5] + 6.
            Array.Resize(ref buf, buf[5] + 6);
            return buf;
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public void FrameRoundTripsThroughReceiver(bool seq, bool slave)
        {
            // 0xB6 / 0xB9 inside the frame are stuffed with 0 and dropped by the receiver
            byte[] data = { 0xB6, 0x01, 0xB9, 0x00, 0xFF };
            // The serial 0x04B6 puts a 0xB6 byte into the header as well, so stuffing is exercised
            // outside the data too.
            byte[] frame = Build(0x04B6, 0xAC, data, seq, slave);
            Assert.True(frame.Length > data.Length + 8 + (seq ? 2 : 0));

            byte[] got = Receive(new RubiconReceiver(0x22, 0x04B6), frame, seq);
            Assert.NotNull(got);
            Assert.Equal(0x22, got[2]);
            Assert.Equal(0x04B6, got[3] | got[4] << 8);
            Assert.Equal(0xAC, got[6]);
            Assert.Equal(data, got[7..]);
        }

        [Fact]
        public void BrokenCrcAndForeignSerialAreRefused()
        {
            byte[] frame = Build(0x1234, 0x80, new byte[] { 1, 2, 3 }, false);
            byte[] broken = (byte[])frame.Clone();
            // Flipping one bit inside the frame must fail the CRC check, which the receiver counts
            // once in ncrc.
            broken[8] ^= 0x10;
            var rx = new RubiconReceiver(0x22, 0x1234);
            Assert.Null(Receive(rx, broken, false));
            Assert.Equal(1u, rx.ncrc);

            var other = new RubiconReceiver(0x22, 0x4321);
            Assert.Null(Receive(other, frame, false));
            // A frame for another serial is dropped, but the receiver still records the sender's
            // serial in realSerial.
            Assert.Equal(0x1234, other.realSerial);
        }
    }
}
