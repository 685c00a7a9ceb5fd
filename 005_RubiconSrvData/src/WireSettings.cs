/*
 * Parses and rebuilds the table of address-wire devices stored in a configuration block. The block
 * starts with 256 two-byte offsets written with BitConverter. Entry N points at the record for bus
 * address N, or is zero when that address is empty. Records follow from byte 512: each holds a
 * four-byte word packing the device type in its top byte and a 24-bit serial number below, then a
 * type-specific settings block whose length CalcNeedAdditionCfg gives. The nested explicit-layout
 * structs are those settings blocks, overlaid at byte 4 of aw2_device_t, and they pack presets,
 * flags and log-scale times into bits. Assigning Data reparses SerialNumbers, so Save, which ends
 * by assigning Data, replaces every SNElement; static helpers turn an element into its TCO
 * sub-devices and build their display names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Text;

namespace RubiconSrv.Data
{
    /// <summary>
    /// The base class holds the raw bytes, and this class keeps SerialNumbers in step with them.
    /// Every Data assignment rebuilds the list from the bytes, and Save writes the list back into
    /// Data.
    /// </summary>
    public class WireSettings : ConfigObject
    {
        public uint ComplexID = 0;

        #region AddressWire AW2

        /// <summary>
        /// One bus address with its device: Address, the 24-bit SerialNumber and the Type recovered
        /// from the packed word, and AW2_Device holding the raw settings block. IsFree, IsEqual,
        /// IsHidden, IsDoubler and Description are not part of the byte layout. They start at their
        /// defaults whenever GetSerialNumbers rebuilds the list, and of them only IsDoubler is set
        /// in this class, by FindDublers.
        /// </summary>
        public class SNElement : INotifyPropertyChanged
        {
            byte m_address;
            AddressWireInfo.AUSTATE m_status;

            /// <summary>
            /// A new element counts as free, and IsEqual stays undecided (null) until other code
            /// sets it.
            /// </summary>
            public SNElement()
            {
                IsFree = true;
                IsEqual = null;
            }

            /// <summary>
            /// Parsed elements get addresses 1 to 255, one per table entry; Save matches elements
            /// to table entries through this value.
            /// </summary>
            public byte Address
            {
                get { return m_address; }
                set { m_address = value; }
            }


            /// <summary>
            /// The setter announces the change under the name InfoStatus rather than Status, so
            /// listeners bound to the status text refresh when the state changes.
            /// </summary>
            public AddressWireInfo.AUSTATE Status
            {
                get { return m_status; }
                set
                {
                    m_status = value;
                    ChangeProperty("InfoStatus");
                }
            }

            /// <summary>
            /// Display text derived from Status each time it is read; AUSTATE values without a case
            /// give an empty string. Assignments are accepted and ignored, because the text has no
            /// storage of its own.
            /// </summary>
            public string InfoStatus
            {
                get
                {
                    switch (Status)
                    {
                        case AddressWireInfo.AUSTATE.AUSTATE_NO_CONNECTION:
                            return "нет связи";
                        case AddressWireInfo.AUSTATE.AUSTATE_NOT_SYNCED:
                            return "синхронизация";
                        case AddressWireInfo.AUSTATE.AUSTATE_ONLINE:
                            return "норма";
                        case AddressWireInfo.AUSTATE.AUSTATE_UNCONFIGURED:
                            return "отсутствует в приборе";
                        case AddressWireInfo.AUSTATE.AUSTATE_UNKNOWN:
                            return "-";
                        default:
                            return "";
                    }
                }
                set
                {
                }
            }

            /// <summary>
            /// Raises PropertyChanged with the given name; with no subscribers it does nothing.
            /// </summary>
            public void ChangeProperty(string name)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
            }

            #region INotifyPropertyChanged Members

            public event PropertyChangedEventHandler PropertyChanged;

            #endregion

            SIS_ADDR m_Type;
            /// <summary>
            /// Setting Type replaces AW2_Device with a fresh default block for the new type, so
            /// settings assigned earlier are lost. An object initializer must therefore set Type
            /// before AW2_Device, as GetSerialNumbers does.
            /// </summary>
            public SIS_ADDR Type
            {
                get { return m_Type; }
                set
                {
                    m_Type = value;
                    SetDefaultAwDeviceSettings();
                }
            }

            /// <summary>
            /// Builds a zeroed aw2_device_t and runs SetDefaults on the view matching m_Type. All
            /// views share the bytes from offset 4, so only that view's bytes change and the rest
            /// stay zero. Types without a case, such as SIS_ADDR_OSZ, get an all-zero block. The
            /// serial word sn is left zero; Save fills it from SerialNumber and Type.
            /// </summary>
            void SetDefaultAwDeviceSettings()
            {
                aw2_device_t device = new aw2_device_t();
                switch (m_Type)
                {
                    case SIS_ADDR.SIS_ADDR_ADPI:
                        device.a2dpi.SetDefaults();
                        break;
                    case SIS_ADDR.SIS_ADDR_AVI:
                        device.avi.SetDefaults();
                        break;
                    case SIS_ADDR.SIS_ADDR_AOPI:
                        device.aopi.SetDefaults();
                        break;
                    case SIS_ADDR.SIS_ADDR_A2DPI:
                        device.a2dpi.SetDefaults();
                        break;
                    case SIS_ADDR.SIS_ADDR_A2RPI:
                        // A2RPI's block is the one-byte ir_t view, the same struct
                        // CalcNeedAdditionCfg measures for it.
                        device.ir_t.SetDefaults();
                        break;
                    case SIS_ADDR.SIS_ADDR_ARMINI:
                        device.armini.SetDefaults();
                        break;
                    case SIS_ADDR.SIS_ADDR_A2ISM2:
                        device.ism22_t.SetDefaults();
                        break;
                    case SIS_ADDR.SIS_ADDR_AR5:
                        device.ar5.SetDefaults();
                        break;
                    case SIS_ADDR.SIS_ADDR_IRS:
                        device.irs_t.SetDefaults();
                        break;
                    case SIS_ADDR.SIS_ADDR_MPT:
                        device.mpt_t.SetDefaults();
                        break;
                    case SIS_ADDR.SIS_ADDR_AMK:
                        device.amk_t.SetDefaults();
                        break;
                    case SIS_ADDR.SIS_ADDR_ATI:
                        device.ati_t.SetDefaults();
                        break;
                    case SIS_ADDR.SIS_ADDR_ISM220:
                        device.ism220_t.SetDefaults();
                        break;

                    case SIS_ADDR.SIS_ADDR_ISM4:
                        device.ism4_t.SetDefaults();
                        break;
                    case SIS_ADDR.SIS_ADDR_ISM2:
                        device.ism2_t.SetDefaults();
                        break;
                    case SIS_ADDR.SIS_ADDR_ISM1:
                        device.ism1_t.SetDefaults();
                        break;
                    case SIS_ADDR.SIS_ADDR_AR1:
                        device.ar1_t.SetDefaults();
                        break;
                    case SIS_ADDR.SIS_ADDR_MKZ:
                        device.mkz_t.SetDefaults();
                        break;
                    case SIS_ADDR.SIS_ADDR_ISM5:
                        device.ism5_t.SetDefaults();
                        break;
                }
                AW2_Device = device;
            }

            /// <summary>
            /// Only the low 24 bits reach the bytes: Save masks off anything above them when it
            /// packs the word.
            /// </summary>
            public uint SerialNumber { get; set; }
            public string Description { get; set; }
            /// <summary>
            /// aw2_device_t is a struct, so reading this property yields a copy. To change a field,
            /// read it, edit the copy and assign it back, as Save does with sn.
            /// </summary>
            public aw2_device_t AW2_Device { get; set; }
            public bool IsFree { get; set; }
            public bool? IsEqual { get; set; }
            public bool IsHidden { get; set; }
            /// <summary>
            /// Set by FindDublers when another element in the list has the same Address.
            /// </summary>
            public bool IsDoubler { get; set; }
        }

        /// <summary>
        /// Four bytes holding ten 3-bit slots reached through the indexer: slot k occupies bits 3k
        /// to 3k+2, so slots 0 to 9 use bits 0 to 29. Example: slot 2 uses the mask 7&lt;&lt;6 =
        /// 0x1C0, so with field = 0x80 slot 2 reads (0x80 &amp; 0x1C0) &gt;&gt; 6 = 2.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 4)]
        public struct mpt_t
        {
            [FieldOffset(0)]
            uint field;

            public byte this[int index]
            {
                get { return (byte)((field & (7 << (index * 3))) >> (index * 3)); }
                // Clears the slot's three bits, then ORs in the new value shifted to the same
                // position; the other slots keep their bits.
                set { field = ((uint)(field & ~(7 << (index * 3))) | (uint)(value << (index * 3))); }
            }

            /// <summary>
            /// Power_Mode is bits 0 and 1: shifting left by 30 and back right by 30 discards every
            /// higher bit. These two bits also lie inside indexer slot 0.
            /// </summary>
            public byte Power_Mode
            {
                get { return (byte)((this.field << 30) >> 30); }
                set
                {
                    // Only 0 to 3 fit in two bits, so larger values throw instead of being stored.
                    if (value > 3)
                        throw new ArgumentOutOfRangeException("Power_Mode must 0-3");
                    this.field = ((uint)(this.field & (uint)0xfffffffc)) | value;
                }
            }

            public void SetDefaults()
            {
                // Every slot and Power_Mode read 0 afterwards.
                field = 0;
            }
        }

        /// <summary>
        /// One byte: Preset in the low nibble and LedOff at bit 4.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 1)]
        public struct irs_t
        {
            [FieldOffset(0)]
            byte field;

            public byte Preset
            {
                get { return (byte)(this.field & 15); }
                // Keeps the high nibble and ORs the new preset into the low one.
                set { this.field = (byte)((this.field & 0xf0) | value); }
            }

            public bool LedOff
            {
                get { return GetBit(this.field, 4); }
                set { this.field = SetBit(this.field, 4, value); }
            }



            public void SetDefaults()
            {
                // 4 gives Preset 4 with LedOff clear.
                field = 4;
            }
        }

        /// <summary>
        /// One byte with two presets: Preset1 in the low nibble and Preset2 in the high nibble.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 1)]
        public struct armini_t
        {
            [FieldOffset(0)]
            byte presets;

            public byte Preset2
            {
                get { return (byte)(presets >> 4); }
                // The new Preset2 is shifted into the high nibble; the byte cast drops any bits
                // pushed past bit 7.
                set { presets = (byte)((presets & 0x0f) | (value << 4)); }
            }

            public byte Preset1
            {
                get { return (byte)(presets & 0x0f); }
                set { presets = (byte)(presets & 0xf0 | (value)); }
            }

            public void SetDefaults()
            {
                // 0x90 gives Preset2 = 9 and Preset1 = 0.
                presets = 0x90;
            }
        }

        /// <summary>
        /// One byte: Sensitivity in bits 1 and 2, IgnoreJumpers at bit 3 and UseRelay at bit 7.
        /// Bits 0, 4, 5 and 6 are not touched by any property here.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 1)]
        public struct avi_t
        {
            [FieldOffset(0)]
            byte settings;


            public byte Sensitivity
            {
                get { return (byte)((settings >> 1) & 3); }
                set
                {
                    // 249 is 0b11111001, which clears bits 1 and 2 before the masked value goes
                    // back in. Example: Sensitivity = 2 on 0x08 gives 0x08 | (2 << 1) = 0x0C.
                    settings &= 249;
                    settings |= (byte)((value & 3) << 1);
                }
            }

            public bool IgnoreJumpers
            {
                get { return (settings & 0x8) > 0; }
                set
                {
                    // 8 sets bit 3; 247 is every bit except bit 3, so the AND clears just that
                    // bit.
                    if (value)
                        settings |= 8;
                    else
                        settings &= 247;
                }
            }

            public bool UseRelay
            {
                get { return (settings & 0x80) > 0; }
                set
                {
                    // 128 sets bit 7, and 127 clears it while keeping bits 0 to 6.
                    if (value)
                        settings |= 128;
                    else
                        settings &= 127;
                }
            }

            public void SetDefaults()
            {
                // 0x8 means IgnoreJumpers on, Sensitivity 0 and UseRelay off.
                settings = 0x8;
            }
        }

        /// <summary>
        /// Four bytes read as one word: five 4-bit presets at bits 0, 4, 8, 12 and 16, and a 3-bit
        /// MkzMode at bits 21 to 23. Every setter clears its field, then ORs in the value masked to
        /// the field width, so an out-of-range value is cut instead of spilling into a neighbour.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 4)]
        public struct ar5_t
        {
            /// <summary>
            /// Preset5 value for which GetTCOsBySis turns logical index 9 into a READER TCO instead
            /// of an input.
            /// </summary>
            public const byte IBUTTONPRESET = 9;
            [FieldOffset(0)]
            uint presets;
            public byte Preset2
            {
                get { return (byte)((presets >> 4) & 0x0f); }
                set { presets &= ~(uint)0x000000f0; presets |= (uint)(((uint)value & 0x0f) << 4); }
            }
            public byte Preset1
            {
                get { return (byte)(presets & 0x0f); }
                set { presets &= ~(uint)0x0000000f; presets |= (uint)((uint)value & 0x0f); }
            }
            public byte Preset4
            {
                get { return (byte)((presets >> 12) & 0x0f); }
                set { presets &= ~(uint)0x0000f000; presets |= (uint)(((uint)value & 0x0f) << 12); }
            }
            public byte Preset3
            {
                get { return (byte)((presets >> 8) & 0x0f); }
                set { presets &= ~(uint)0x00000f00; presets |= (uint)(((uint)value & 0x0f) << 8); }
            }

            public byte Preset5
            {
                get { return (byte)((presets >> 16) & 0x0f); }
                set { presets &= ~(uint)0x000f0000; presets |= (uint)(((uint)value & 0x0f) << 16); }
            }
            /// <summary>
            /// MkzMode uses the mask 0x00E00000; bit 20, between Preset5 and MkzMode, is not
            /// touched by these properties.
            /// </summary>
            public byte MkzMode
            {
                get { return (byte)((presets >> 21) & 0x07); }
                set { presets &= ~(uint)0x00e00000; presets |= (uint)(((uint)value & 0x07) << 21); }
            }

            public void SetDefaults()
            {
                // 0x00088088 gives Preset1 8, Preset2 8, Preset3 0, Preset4 8, Preset5 8 and
                // MkzMode 0.
                presets = 0x00088088;
            }
        }

        /// <summary>
        /// One raw mode byte, stored and returned without packing.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 1)]
        public struct mkz_t
        {
            [FieldOffset(0)]
            byte mkz_mode;
            public byte MkzMode
            {
                get { return mkz_mode; }
                set { mkz_mode = value; }
            }
            public void SetDefaults()
            {
                mkz_mode = 0;
            }
        }

        /// <summary>
        /// Same one-byte layout as mkz_t; SetDefaultAwDeviceSettings and CalcNeedAdditionCfg use it
        /// for A2RPI.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 1)]
        public struct ir_t
        {
            [FieldOffset(0)]
            byte mkz_mode;
            public byte MkzMode
            {
                get { return mkz_mode; }
                set { mkz_mode = value; }
            }
            public void SetDefaults()
            {
                mkz_mode = 0;
            }
        }

        /// <summary>
        /// Two bytes: a presets byte with two nibbles laid out as in armini_t, then a raw threshold
        /// byte at offset 1.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 2)]
        public struct aopi_t
        {
            [FieldOffset(0)]
            byte presets;
            [FieldOffset(1)]
            byte threshold;

            public byte Preset2
            {
                get { return (byte)(presets >> 4); }
                set { presets = (byte)((presets & 0x0f) | (value << 4)); }
            }

            public byte Preset1
            {
                get { return (byte)(presets & 0x0f); }
                set { presets = (byte)(presets & 0xf0 | (value)); }
            }

            public byte Threshold
            {
                get { return threshold; }
                set { threshold = value; }
            }

            public void SetDefaults()
            {
                // 0x88 sets both presets to 8, and the threshold starts at 10.
                presets = 0x88;
                threshold = 10;
            }
        }

        /// <summary>
        /// One raw threshold byte, reset to 0 by SetDefaults.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 1)]
        public struct a2dpi_t
        {
            [FieldOffset(0)]
            byte threshold;

            public byte Threshold
            {
                get { return threshold; }
                set { threshold = value; }
            }
            public void SetDefaults()
            {
                threshold = 0;
            }
        }

        /// <summary>
        /// Four raw bytes for relay on and off times, stored as given with no scaling. This differs
        /// from the log-encoded times in ism1_t, ism2_t and ism4_t.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 4)]
        public struct ism22_t
        {
            [FieldOffset(0)]
            byte time0;
            [FieldOffset(1)]
            byte time1;
            [FieldOffset(2)]
            byte time2;
            [FieldOffset(3)]
            byte time3;

            public byte Relay1On { get { return time0; } set { time0 = value; } }
            public byte Relay1Off { get { return time1; } set { time1 = value; } }
            public byte Relay2On { get { return time2; } set { time2 = value; } }
            public byte Relay2Off { get { return time3; } set { time3 = value; } }


            public void SetDefaults()
            {
                time0 = 0;
                time1 = 0;
                time2 = 0;
                time3 = 0;
            }
        }

        /// <summary>
        /// Six bytes: four relay times in a compact log format at offsets 0 to 3, a presets byte
        /// with two nibbles at offset 4, and a raw MkzMode byte at offset 5. The presets byte sits
        /// at offset 4 here as in ism2_t, ism4_t and ism5_t. That shared position lets GetTCOsBySis
        /// read it through the ism2_t view for all four types.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 6)]
        public struct ism1_t
        {
            /// <summary>
            /// Preset1 value that GetTCOsBySis treats as a reader channel.
            /// </summary>
            public const byte IBUTTONPRESET = 9;
            [FieldOffset(0)]
            byte time0;
            [FieldOffset(1)]
            byte time1;
            [FieldOffset(2)]
            byte time2;
            [FieldOffset(3)]
            byte time3;
            [FieldOffset(4)]
            byte presets;
            [FieldOffset(5)]
            byte mkz_mode;

            /// <summary>
            /// Encodes seconds into one byte. The count is first scaled to 0.6-second units
            /// (sec*5/3), then halved until it fits four bits, counting the halvings n. The byte
            /// holds mantissa-1 in the high nibble and n in the low nibble. Example: 60 s is 100
            /// units, halved three times to 12, stored as 0xB3. Halving drops low bits, so the
            /// value read back is rounded down.
            /// </summary>
            byte ConvertSecToTime(uint sec)
            {
                uint val = (uint)(sec * 5 / 3);
                uint n = 0;
                while ((val & ~(uint)0x0f) > 0)
                {
                    val >>= 1;
                    n++;
                }
                // A count of zero is stored as byte 0, which ConvertTimeToSec reads back as 0.
                if (val == 0)
                    return 0;
                val--;
                return (byte)(((val << 4) & 0xf0) | (n & 0x0f));
            }
            /// <summary>
            /// Reverses ConvertSecToTime: high nibble plus one, shifted left by the low nibble,
            /// times 0.6, truncated. Example: 0xB3 gives 12&lt;&lt;3 = 96 units, 57.6, returned as
            /// 57 s. Byte 0 gives 1 unit, 0.6, returned as 0. The largest byte, 0xFF, gives
            /// 16&lt;&lt;15 = 524288 units, or 314572 s.
            /// </summary>
            uint ConvertTimeToSec(byte time)
            {
                int n = ((time >> 4));
                int m = (time & 15);
                return (uint)(((n + 1) << m) * 0.6);
            }

            /// <summary>
            /// Relay times pass through the byte encoding, so reading after a write can return less
            /// than was written, as 60 comes back as 57.
            /// </summary>
            public uint Relay1On { get { return ConvertTimeToSec(time0); } set { time0 = ConvertSecToTime(value); } }
            public uint Relay1Off { get { return ConvertTimeToSec(time1); } set { time1 = ConvertSecToTime(value); } }
            public uint Relay2On { get { return ConvertTimeToSec(time2); } set { time2 = ConvertSecToTime(value); } }
            public uint Relay2Off { get { return ConvertTimeToSec(time3); } set { time3 = ConvertSecToTime(value); } }

            /// <summary>
            /// The presets use the same nibble layout as armini_t: Preset1 in the low nibble and
            /// Preset2 in the high nibble.
            /// </summary>
            public byte Preset2 { get { return (byte)(presets >> 4); } set { presets = (byte)((presets & 0x0f) | (value << 4)); } }
            public byte Preset1 { get { return (byte)(presets & 0x0f); } set { presets = (byte)(presets & 0xf0 | value); } }

            public byte MkzMode { get { return mkz_mode; } set { mkz_mode = value; } }

            /// <summary>
            /// presets = 0x88 gives Preset1 and Preset2 both 8; the times and MkzMode start at 0.
            /// </summary>
            public void SetDefaults()
            {
                time0 = 0; time1 = 0; time2 = 0; time3 = 0;
                presets = 0x88;
                mkz_mode = 0;
            }
        }

        /// <summary>
        /// Byte for byte the same layout and time encoding as ism1_t.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 6)]
        public struct ism2_t
        {
            public const byte IBUTTONPRESET = 9;
            [FieldOffset(0)]
            byte time0;
            [FieldOffset(1)]
            byte time1;
            [FieldOffset(2)]
            byte time2;
            [FieldOffset(3)]
            byte time3;
            [FieldOffset(4)]
            byte presets;
            [FieldOffset(5)]
            byte mkz_mode;

            /// <summary>
            /// Same encoding as in ism1_t: 0.6-second units, mantissa minus one in the high nibble,
            /// halving count in the low nibble.
            /// </summary>
            byte ConvertSecToTime(uint sec)
            {
                uint val = (uint)(sec * 5 / 3);
                uint n = 0;
                while ((val & ~(uint)0x0f) > 0)
                {
                    val >>= 1;
                    n++;
                }
                if (val == 0)
                    return 0;
                val--;
                return (byte)(((val << 4) & 0xf0) | (n & 0x0f));
            }
            /// <summary>
            /// Decodes as ism1_t does; for example 0x10 gives 2&lt;&lt;0 = 2 units, 1.2, returned
            /// as 1 s.
            /// </summary>
            uint ConvertTimeToSec(byte time)
            {
                int n = ((time >> 4));
                int m = (time & 15);
                return (uint)(((n + 1) << m) * 0.6);
            }

            public uint Relay1On { get { return ConvertTimeToSec(time0); } set { time0 = ConvertSecToTime(value); } }
            public uint Relay1Off { get { return ConvertTimeToSec(time1); } set { time1 = ConvertSecToTime(value); } }
            public uint Relay2On { get { return ConvertTimeToSec(time2); } set { time2 = ConvertSecToTime(value); } }
            public uint Relay2Off { get { return ConvertTimeToSec(time3); } set { time3 = ConvertSecToTime(value); } }

            public byte Preset2 { get { return (byte)(presets >> 4); } set { presets = (byte)((presets & 0x0f) | (value << 4)); } }
            public byte Preset1 { get { return (byte)(presets & 0x0f); } set { presets = (byte)(presets & 0xf0 | value); } }

            public byte MkzMode { get { return mkz_mode; } set { mkz_mode = value; } }

            public void SetDefaults()
            {
                time0 = 0; time1 = 0; time2 = 0; time3 = 0;
                presets = 0x88;
                mkz_mode = 0;
            }
        }

        /// <summary>
        /// Seven bytes: the six-byte ism1_t layout plus a mode220 byte at offset 6. That byte holds
        /// VoltageMode in bits 0 and 1 and flags in bits 2 to 7.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 7)]
        public struct ism4_t
        {
            public const byte IBUTTONPRESET = 9;
            [FieldOffset(0)]
            byte time0;
            [FieldOffset(1)]
            byte time1;
            [FieldOffset(2)]
            byte time2;
            [FieldOffset(3)]
            byte time3;
            [FieldOffset(4)]
            byte presets;
            [FieldOffset(5)]
            byte mkz_mode;
            [FieldOffset(6)]
            byte mode220;

            /// <summary>
            /// Same time encoding as ism1_t. Example: 10 s is 50/3 = 16 units, halved once to 8,
            /// stored as 0x71.
            /// </summary>
            byte ConvertSecToTime(uint sec)
            {
                uint val = (uint)(sec * 5 / 3);
                uint n = 0;
                while ((val & ~(uint)0x0f) > 0)
                {
                    val >>= 1;
                    n++;
                }
                if (val == 0)
                    return 0;
                val--;
                return (byte)(((val << 4) & 0xf0) | (n & 0x0f));
            }
            /// <summary>
            /// 0x71 decodes as 8&lt;&lt;1 = 16 units, 9.6, returned as 9 s; so a 10 s write reads
            /// back as 9.
            /// </summary>
            uint ConvertTimeToSec(byte time)
            {
                int n = ((time >> 4));
                int m = (time & 15);
                return (uint)(((n + 1) << m) * 0.6);
            }

            public uint Relay1On { get { return ConvertTimeToSec(time0); } set { time0 = ConvertSecToTime(value); } }
            public uint Relay1Off { get { return ConvertTimeToSec(time1); } set { time1 = ConvertSecToTime(value); } }
            public uint Relay2On { get { return ConvertTimeToSec(time2); } set { time2 = ConvertSecToTime(value); } }
            public uint Relay2Off { get { return ConvertTimeToSec(time3); } set { time3 = ConvertSecToTime(value); } }

            public byte Preset2 { get { return (byte)(presets >> 4); } set { presets = (byte)((presets & 0x0f) | (value << 4)); } }
            public byte Preset1 { get { return (byte)(presets & 0x0f); } set { presets = (byte)(presets & 0xf0 | value); } }

            public byte MkzMode { get { return mkz_mode; } set { mkz_mode = value; } }
            /// <summary>
            /// VoltageMode keeps the upper six bits (252 is 0b11111100) and stores only the value's
            /// low two bits.
            /// </summary>
            public byte VoltageMode { get { return (byte)(mode220 & 0x3); } set { mode220 &= 252; mode220 |= (byte)(value & 3); } }
            /// <summary>
            /// ReverseMotor shares bits 2 to 7 with the six Ignore flags below. It reads true only
            /// when all six are set, and setting it sets or clears all six together while leaving
            /// VoltageMode alone.
            /// </summary>
            public bool ReverseMotor { get { return (mode220 & 252) == 252; } set { if (value) mode220 |= 252; else mode220 &= 0x3; } }
            /// <summary>
            /// Each Ignore flag owns one bit, from bit 2 (IgnoreEnabledP1) up to bit 7 (IgnoreP22).
            /// Clearing a flag ANDs with a byte that has only that bit off, for example 251 for bit
            /// 2.
            /// </summary>
            public bool IgnoreEnabledP1 { get { return (mode220 & 4) > 0; } set { if (value) mode220 |= 4; else mode220 &= 251; } }
            public bool IgnoreEnabledP2 { get { return (mode220 & 8) > 0; } set { if (value) mode220 |= 8; else mode220 &= 247; } }
            public bool IgnoreP11 { get { return (mode220 & 0x10) > 0; } set { if (value) mode220 |= 0x10; else mode220 &= 239; } }
            public bool IgnoreP12 { get { return (mode220 & 0x20) > 0; } set { if (value) mode220 |= 0x20; else mode220 &= 223; } }
            public bool IgnoreP21 { get { return (mode220 & 0x40) > 0; } set { if (value) mode220 |= 0x40; else mode220 &= 191; } }
            public bool IgnoreP22 { get { return (mode220 & 0x80) > 0; } set { if (value) mode220 |= 0x80; else mode220 &= 127; } }

            public void SetDefaults()
            {
                time0 = 0; time1 = 0; time2 = 0; time3 = 0;
                presets = 0x88;
                mkz_mode = 0;
                // mode220 = 0 means VoltageMode 0 with every flag clear.
                mode220 = 0;
            }
        }

        /// <summary>
        /// Three bytes: a presets byte with two nibbles, read and written through GetBits/SetBits,
        /// then two time bytes in a log format without the 0.6 scaling.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 3)]
        public struct ism220_t
        {
            [FieldOffset(0)]
            byte presets;
            [FieldOffset(1)]
            byte time1;
            [FieldOffset(2)]
            byte time2;

            public byte Preset1 { get { return GetBits(presets, 0, 4); } set { presets = SetBits(presets, 0, value, 4); } }
            public byte Preset2 { get { return GetBits(presets, 4, 4); } set { presets = SetBits(presets, 4, value, 4); } }
            /// <summary>
            /// Decodes as (high nibble + 1) &lt;&lt; low nibble. Byte 0 therefore reads as 1, and
            /// the largest byte, 0xFF, reads as 16&lt;&lt;15 = 524288.
            /// </summary>
            public int Time1
            {
                get
                {
                    int n = (time1 >> 4);
                    int m = (time1 & 15);
                    return (n + 1) << m;
                }
                set
                {
                    // Inputs above 500000 are capped first. Example: 500000 halves fifteen times
                    // to 15, is stored as 0xEF, and reads back as 15<<15 = 491520.
                    if (value > 500000)
                        value = 500000;
                    int val = value;
                    int n = 0;
                    // Halves until the value fits four bits, counting the halvings. Example: 100
                    // becomes 12 after three halvings, is stored as 0xB3, and reads back as 96.
                    while ((val & ~(int)0x0f) > 0)
                    {
                        val >>= 1;
                        n++;
                    }
                    // Zero stores byte 0, which Time1 reads back as 1 because of the +1 in the
                    // decode.
                    if (val == 0)
                    {
                        time1 = 0;
                        return;
                    }
                    val--;
                    int res = ((val << 4) & 0xf0) | (n & 0x0f);
                    time1 = (byte)res;
                }
            }

            /// <summary>
            /// Same encoding, cap and rounding as Time1, applied to the byte at offset 2.
            /// </summary>
            public int Time2
            {
                get
                {
                    int n = (time2 >> 4);
                    int m = (time2 & 15);
                    return (n + 1) << m;
                }
                set
                {
                    if (value > 500000)
                        value = 500000;
                    int val = value;
                    int n = 0;
                    while ((val & ~(int)0x0f) > 0)
                    {
                        val >>= 1;
                        n++;
                    }
                    if (val == 0)
                    {
                        time2 = 0;
                        return;
                    }
                    val--;
                    int res = ((val << 4) & 0xf0) | (n & 0x0f);
                    time2 = (byte)res;
                }
            }

            public void SetDefaults()
            {
                // Both time bytes become 0, and both presets become 8.
                time1 = 0; time2 = 0;
                presets = 0x88;
            }
        }

        /// <summary>
        /// One byte with no accessors; SetDefaults zeroes it, and CalcNeedAdditionCfg counts it as
        /// the AMK block size.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 1)]
        public struct amk_t
        {
            [FieldOffset(0)]
            byte rzrv;
            public void SetDefaults()
            {
                rzrv = 0;
            }
        }

        /// <summary>
        /// One byte seen through two names at the same offset. b_1 and ati_settings are the same
        /// storage, so when SetDefaults clears b_1 it also clears ati_settings.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 1)]
        public struct ati_t
        {
            [FieldOffset(0)]
            byte b_1;
            [FieldOffset(0)]
            byte ati_settings;

            /// <summary>
            /// Temp is the three-bit field starting at bit 0.
            /// </summary>
            public byte Temp
            {
                get { return GetBits(ati_settings, 0, 3); }
                set { ati_settings = SetBits(ati_settings, 0, value, 3); }
            }

            /// <summary>
            /// Disabled is the inverse of bit 7: a set bit means enabled, so the zeroed default
            /// reads as Disabled.
            /// </summary>
            public bool Disabled
            {
                get { return !GetBit(ati_settings, 7); }
                set { ati_settings = SetBit(ati_settings, 7, !value); }
            }

            public void SetDefaults()
            {
                b_1 = 0;
            }
        }

        /// <summary>
        /// One raw preset byte, set to 2 by SetDefaults.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 1)]
        public struct ar1_t
        {
            [FieldOffset(0)]
            byte b_1;

            public byte Preset
            {
                get { return b_1; }
                set { b_1 = value; }
            }
            public void SetDefaults()
            {
                b_1 = 0x2;
            }
        }

        /// <summary>
        /// Ten bytes: four relay times, a presets byte with two nibbles at offset 4, a mode24 flag
        /// byte, and four threshold bytes. Times and thresholds use their own float-like byte: the
        /// exponent goes in the high nibble and the mantissa in the low nibble, with no 0.6 scaling
        /// and no minus one. Their bytes are therefore not compatible with the ism1_t conversion.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 10)]
        public struct ism5_t
        {
            [FieldOffset(0)]
            byte time0;
            [FieldOffset(1)]
            byte time1;
            [FieldOffset(2)]
            byte time2;
            [FieldOffset(3)]
            byte time3;
            [FieldOffset(4)]
            byte presets;
            [FieldOffset(5)]
            byte mode24;
            [FieldOffset(6)]
            byte onThreshold0;
            [FieldOffset(7)]
            byte onThreshold1;
            [FieldOffset(8)]
            byte onThresholdDelta0;
            [FieldOffset(9)]
            byte onThresholdDelta1;

            public void SetDefaults()
            {
                time0 = 0; time1 = 0; time2 = 0; time3 = 0;
                presets = 0x88;
                mode24 = 0;
                // 5 needs no halving and is stored as 0x05. 0x0780 (1920) halves seven times to
                // 15, is stored as 0x7F, and reads back exactly as 15<<7 = 1920.
                onThreshold0 = ConvertIntToFloat_2(5);
                onThreshold1 = ConvertIntToFloat_2(5);
                onThresholdDelta0 = ConvertIntToFloat_2(0x0780);
                onThresholdDelta1 = ConvertIntToFloat_2(0x0780);
            }

            /// <summary>
            /// Halves the value until it fits four bits, then stores the halving count in the high
            /// nibble and the remainder in the low nibble. Example: 100 halves three times to 12,
            /// is stored as 0x3C, and reads back as 96. Zero stores 0.
            /// </summary>
            byte ConvertIntToFloat_2(uint sec)
            {
                uint val = sec;
                uint n = 0;
                while ((val & ~(uint)0x0f) > 0)
                {
                    val >>= 1;
                    n++;
                }
                if (val == 0)
                    return 0;

                return (byte)(((n << 4) & 0xf0) | (val & 0x0f));
            }

            /// <summary>
            /// Decodes as the low nibble shifted left by the high nibble; 0xFF gives 15&lt;&lt;15 =
            /// 491520, the largest value a byte can express.
            /// </summary>
            uint ConvertFloatToInt_2(byte time)
            {
                int n = ((time >> 4));
                int m = (time & 15);
                return (uint)m << n;
            }

            public uint Relay1On { get { return ConvertFloatToInt_2(time0); } set { time0 = ConvertIntToFloat_2(value); } }
            public uint Relay1Off { get { return ConvertFloatToInt_2(time1); } set { time1 = ConvertIntToFloat_2(value); } }
            public uint Relay2On { get { return ConvertFloatToInt_2(time2); } set { time2 = ConvertIntToFloat_2(value); } }
            public uint Relay2Off { get { return ConvertFloatToInt_2(time3); } set { time3 = ConvertIntToFloat_2(value); } }

            public byte Preset1 { get { return GetBits(presets, 0, 4); } set { presets = SetBits(presets, 0, value, 4); } }
            public byte Preset2 { get { return GetBits(presets, 4, 4); } set { presets = SetBits(presets, 4, value, 4); } }

            /// <summary>
            /// mode24 bit 0 is read two ways: bMode24_24 is the bit itself and bMode24_12 is its
            /// inverse, so setting either one changes the other. Bits 1 to 7 are independent single
            /// flags.
            /// </summary>
            public bool bMode24_24 { get { return GetBit(mode24, 0); } set { mode24 = SetBit(mode24, 0, value); } }
            public bool bMode24_12 { get { return !GetBit(mode24, 0); } set { mode24 = SetBit(mode24, 0, !value); } }
            public bool bMode24_1 { get { return GetBit(mode24, 1); } set { mode24 = SetBit(mode24, 1, value); } }
            public bool bMode24_2 { get { return GetBit(mode24, 2); } set { mode24 = SetBit(mode24, 2, value); } }
            public bool bMode24_3 { get { return GetBit(mode24, 3); } set { mode24 = SetBit(mode24, 3, value); } }
            public bool bMode24_4 { get { return GetBit(mode24, 4); } set { mode24 = SetBit(mode24, 4, value); } }
            public bool bMode24_5 { get { return GetBit(mode24, 5); } set { mode24 = SetBit(mode24, 5, value); } }
            public bool bMode24_6 { get { return GetBit(mode24, 6); } set { mode24 = SetBit(mode24, 6, value); } }
            public bool bMode24_7 { get { return GetBit(mode24, 7); } set { mode24 = SetBit(mode24, 7, value); } }

            /// <summary>
            /// Thresholds use the same byte format as the relay times, so they are rounded down by
            /// the same halving.
            /// </summary>
            public uint Threshold0 { get { return ConvertFloatToInt_2(onThreshold0); } set { onThreshold0 = ConvertIntToFloat_2(value); } }
            public uint Threshold1 { get { return ConvertFloatToInt_2(onThreshold1); } set { onThreshold1 = ConvertIntToFloat_2(value); } }
            public uint ThresholdDelta0 { get { return ConvertFloatToInt_2(onThresholdDelta0); } set { onThresholdDelta0 = ConvertIntToFloat_2(value); } }
            public uint ThresholdDelta1 { get { return ConvertFloatToInt_2(onThresholdDelta1); } set { onThresholdDelta1 = ConvertIntToFloat_2(value); } }
        }

        /// <summary>
        /// Just the four-byte packed word. GetSerialNumbers reads it first to learn a record's type
        /// before it knows how many more bytes the record has.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 4)]
        internal struct aw2_device_only_serial_t
        {
            [FieldOffset(0)]
            public uint sn;
        }
        /// <summary>
        /// Overlay for one record: sn at offset 0, and every device view at offset 4, all sharing
        /// the same bytes. The struct covers at least 14 bytes, the four of sn plus ism5_t's ten.
        /// Only sn plus the block for the device's own type are read from or written to Data. Views
        /// of other types see those same bytes reinterpreted.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct aw2_device_t
        {
            /// <summary>
            /// Packed word: device type in bits 24 to 31, serial number in bits 0 to 23.
            /// </summary>
            [FieldOffset(0)]
            public uint sn;

            [FieldOffset(4)]
            public armini_t armini;

            [FieldOffset(4)]
            public avi_t avi;
            [FieldOffset(4)]
            public aopi_t aopi;
            [FieldOffset(4)]
            public ar5_t ar5;

            [FieldOffset(4)]
            public a2dpi_t a2dpi;

            [FieldOffset(4)]
            public irs_t irs_t;
            [FieldOffset(4)]
            public mpt_t mpt_t;
            [FieldOffset(4)]
            public ism22_t ism22_t;
            [FieldOffset(4)]
            public ism1_t ism1_t;
            [FieldOffset(4)]
            public ism2_t ism2_t;
            [FieldOffset(4)]
            public ism4_t ism4_t;
            [FieldOffset(4)]
            public ism220_t ism220_t;
            [FieldOffset(4)]
            public amk_t amk_t;
            [FieldOffset(4)]
            public ati_t ati_t;
            [FieldOffset(4)]
            public ar1_t ar1_t;
            [FieldOffset(4)]
            public mkz_t mkz_t;
            [FieldOffset(4)]
            public ir_t ir_t;
            [FieldOffset(4)]
            public ism5_t ism5_t;
        }

        #endregion


        #region Presets

        /// <summary>
        /// PresetsAr1Description, PresetsWithOffDescription, PresetsWithUserDescription and
        /// PresetsMkzDescription each have as many entries as their label table, matched by index.
        /// </summary>
        public static readonly string[] PresetsAr1 =
            {
            "1-изв, НР, с контролем",
            "2-изв, НР, с контролем",
            "1-изв, НР, без контроля",
            "Пользовательский",
            };
        public static readonly string[] PresetsAr1Description =
            {
            "Параллельное подключение 1-го извещателя с НР контактами.",
            "Параллельное подключение 2-х извещателей с НР контактами.",
            "Подключение НР контактов без контроля целостности линии связи.",
            "Применяются заданные пользователем в меню \"опции для специалистов\""
            
            };

        /// <summary>
        /// These nine labels open PresetsWithoutOffWithIButton, PresetsWithOff and PresetsWithUser
        /// in the same order at indices 0 to 8; those tables differ only in their tenth entry.
        /// </summary>
        public static readonly string[] PresetsWithoutOff =
            {
            "2-изв, НЗ, с контролем",
            "2-изв, НР, с контролем",
            "1-изв, НЗ, с контролем",
            "1-изв, НР, с контролем",
            "N-изв, НЗ, с контролем",
            "N-изв, НР, с контролем",
            "N-изв, НР, НЗ, с контролем",
            "НЗ, без контроля",
            "НР, без контроля",
            };

        /// <summary>
        /// Index 9 here is the reader entry, the same number as IBUTTONPRESET in ism1_t, ism2_t,
        /// ism4_t and ar5_t.
        /// </summary>
        public static readonly string[] PresetsWithoutOffWithIButton =
            {
            "2-изв, НЗ, с контролем",
            "2-изв, НР, с контролем",
            "1-изв, НЗ, с контролем",
            "1-изв, НР, с контролем",
            "N-изв, НЗ, с контролем",
            "N-изв, НР, с контролем",
            "N-изв, НР, НЗ, с контролем",
            "НЗ, без контроля",
            "НР, без контроля",
            "Считыватель (iButton)"
            };

        public static readonly string[] PresetsWithOff =
            {
            "2-изв, НЗ, с контролем",
            "2-изв, НР, с контролем",
            "1-изв, НЗ, с контролем",
            "1-изв, НР, с контролем",
            "N-изв, НЗ, с контролем",
            "N-изв, НР, с контролем",
            "N-изв, НР, НЗ, с контролем",
            "НЗ, без контроля",
            "НР, без контроля",
            "Отключен",
            };

        public static readonly string[] PresetsWithUser =
            {
            "2-изв, НЗ, с контролем",
            "2-изв, НР, с контролем",
            "1-изв, НЗ, с контролем",
            "1-изв, НР, с контролем",
            "N-изв, НЗ, с контролем",
            "N-изв, НР, с контролем",
            "N-изв, НР, НЗ, с контролем",
            "НЗ, без контроля",
            "НР, без контроля",
            "Пользовательский"
            };

        /// <summary>
        /// Four labels at indices 0 to 3, described entry for entry by PresetsMkzDescription.
        /// </summary>
        public static readonly string[] PresetsMkz=
            {
            "по умолчанию",
            "автоматический",
            "всегда прозрачен",
            "разорвать линию"
            };

        /// <summary>
        /// Four labels at indices 0 to 3, the range that a two-bit field such as ism4_t.VoltageMode
        /// can hold.
        /// </summary>
        public static readonly string[] Presets220mode =
            {
            "48в постоянное",
            "24в постоянное",
            "12в постоянное",
            "220в переменное",
            };
        /// <summary>
        /// Parallel to PresetsWithOff: ten entries, with the tenth matching that table's tenth
        /// label.
        /// </summary>
        public static readonly string[] PresetsWithOffDescription =
            {
            "Последовательное подключение 2-х извещателей с НЗ контактами.",
            "Параллельное подключение 2-х извещателей с НР контактами.",
            "Последовательное подключение 1-го извещателя с НЗ контактами.",
            "Параллельное подключение 1-го извещателя с НР контактами.",
            "Последовательное подключение нескольких НЗ извещателей.",
            "Параллельное подключение нескольких НР извещателей.",
            "Параллельно-последовательное подключение и НЗ и НР извещателей.",
            "Подключение НЗ контактов без контроля целостности линии связи. ",
            "Подключение НР контактов без контроля целостности линии связи.",
            "Шлейф отключен!"  
            };

        /// <summary>
        /// Parallel to PresetsWithUser; the tenth entry describes the user-defined choice.
        /// </summary>
        public static readonly string[] PresetsWithUserDescription =
            {
            "Последовательное подключение 2-х извещателей с НЗ контактами.",
            "Параллельное подключение 2-х извещателей с НР контактами.",
            "Последовательное подключение 1-го извещателя с НЗ контактами.",
            "Параллельное подключение 1-го извещателя с НР контактами.",
            "Последовательное подключение нескольких НЗ извещателей.",
            "Параллельное подключение нескольких НР извещателей.",
            "Параллельно-последовательное подключение и НЗ и НР извещателей.",
            "Подключение НЗ контактов без контроля целостности линии связи. ",
            "Подключение НР контактов без контроля целостности линии связи.",
            "Работа шлейфа определяется пользовательскими настройками"  
            };

        public static readonly string[] PresetsMkzDescription =
            {
            "Режим работы не изменяется контроллером АШ",
            "Модуль автоматически разрывает адресный шлейф если обнаружено короткое замыкание",
            "Модуль никогда не разрывает адресный шлейф",
            "Режим, при котором, адресный шлейф всегда разорван на этом устройстве"
            };
        /// <summary>
        /// Ten entries whose tenth, the reader, matches index 9 of PresetsWithoutOffWithIButton.
        /// </summary>
        public static readonly string[] PresetsWithOffWithIButtonDescription =
            {
            "Последовательное подключение 2-х извещателей с НЗ контактами.",
            "Параллельное подключение 2-х извещателей с НР контактами.",
            "Последовательное подключение 1-го извещателя с НЗ контактами.",
            "Параллельное подключение 1-го извещателя с НР контактами.",
            "Последовательное подключение нескольких НЗ извещателей.",
            "Параллельное подключение нескольких НР извещателей.",
            "Параллельно-последовательное подключение и НЗ и НР извещателей.",
            "Подключение НЗ контактов без контроля целостности линии связи. ",
            "Подключение НР контактов без контроля целостности линии связи.",
            "Считыватель (iButton)."  
            };

        public static readonly string[] PresetsActiveWire = 
            {
            "Отключен",
            "Включен",
            "Индикатор статуса области",
            };

        /// <summary>
        /// Seven labels at indices 0 to 6; a three-bit field such as ati_t.Temp holds 0 to 7.
        /// </summary>
        public static readonly string[] ATITemp =
            {
            "A1 (60)",
            "A3 (70)",
            "B  (80)",
            "C  (90)",
            "D  (110)",
            "Отключен",
            "Пользовательский"
            };
        #endregion

        /// <summary>
        /// Every Data assignment rebuilds this as a new list, so code holding the old list or its
        /// elements keeps stale objects afterwards.
        /// </summary>
        public List<SNElement> SerialNumbers { get; set; }

        /// <summary>
        /// 512 bytes is the offset table: 256 two-byte entries. Save starts the first device record
        /// right after it.
        /// </summary>
        protected override int DataLength
        {
            get { return 512; }
        }
        public WireSettings()
        {
        }

        /// <summary>
        /// Resets the list, then parses it from the bytes handed to the base constructor.
        /// </summary>
        public WireSettings(byte[] data): base (data)
        {
            SetDefaultProperties();
            GetSerialNumbers();
        }

        /// <summary>
        /// Keeps the caller's list object itself and leaves Data alone; the bytes reflect the list
        /// only after Save runs.
        /// </summary>
        public WireSettings(List<SNElement> serialNumbers)
        {
            SerialNumbers = serialNumbers;
        }
        public override byte[] Data
        {
            get
            {
                return base.Data;
            }
            // Stores the bytes and reparses them in one step so SerialNumbers matches Data. The
            // reparse replaces every SNElement object.
            set
            {
                base.Data = value;
                GetSerialNumbers();
            }
        }

        /// <summary>
        /// Rebuilds SerialNumbers from Data. Table entry k, at bytes 2k and 2k+1, belongs to
        /// address k for k = 1 to 255; entry 0 is skipped, and a zero offset means no device.
        /// Otherwise the four bytes at the offset give the packed word. Its top byte names the
        /// type, and that type's block length says how many more bytes to read into an
        /// aw2_device_t. Data must be empty or at least 512 bytes long for the table reads to stay
        /// in range.
        /// </summary>
        void GetSerialNumbers()
        {
            ClearSerialNumbers();
            // An empty block yields an empty list.
            if (Data.Length == 0)
                return;
            // i walks byte positions 2, 4, … 510, and j walks the matching addresses 1 … 255, so j
            // is always i/2.
            for (int i = 2, j = 1; i < 512; i += 2, j++)
            {
                // The offset counts from the start of Data, as Save writes it: the first record is
                // at 512.
                UInt16 offset = BitConverter.ToUInt16(Data, i);
                UInt32 SNFull = 0;
                aw2_device_t aw2_device = new aw2_device_t();
                if (offset != 0)
                {
                    int sizeOnlySerial = (int)Marshal.SizeOf(typeof(aw2_device_only_serial_t));
                    byte[] arraySerial = new byte[sizeOnlySerial];

                    // If a record's four serial bytes would run past the end of Data, the whole
                    // parse stops, and later addresses are not read.
                    if (Data.Length - offset < sizeOnlySerial)
                        return;
                    Array.Copy(Data, offset, arraySerial, 0, sizeOnlySerial);
                    var aw2_device_only_serial = (aw2_device_only_serial_t)RubiconSrv.Links.RubiconLink.ByteArrayToStruct(arraySerial, typeof(aw2_device_only_serial_t));
                    SNFull = aw2_device_only_serial.sn;
                    // The top byte of the packed word selects the layout and therefore the length
                    // of the rest of the record.
                    SIS_ADDR sis_type = (SIS_ADDR)(SNFull >> 24);

                    //watching of addition params addresswire
                    int size_AddAW2 = CalcNeedAdditionCfg(sis_type);
                    // The buffer has the full union size and starts zero-filled. Only sn plus this
                    // type's block are copied in, so bytes beyond the block stay zero in every
                    // view.
                    int sizeAW2 = (int)Marshal.SizeOf(typeof(aw2_device_t));
                    byte[] arrayAW2 = new byte[sizeAW2];

                    // If the type's block runs past the end of Data, the element is still added,
                    // but with an all-zero AW2_Device.
                    if (offset + sizeOnlySerial + size_AddAW2 <= Data.Length)
                    {
                        Array.Copy(Data, offset, arrayAW2, 0, sizeOnlySerial + size_AddAW2);
                        aw2_device = (aw2_device_t)RubiconSrv.Links.RubiconLink.ByteArrayToStruct(arrayAW2, typeof(aw2_device_t));
                    }
                }
                byte address = (byte)j;
                // Initializer order matters here: Type's setter installs default settings, and the
                // AW2_Device assignment that follows overwrites them with the parsed block.
                if (address != 0 && offset != 0)
                    SerialNumbers.Add(new SNElement { Address = address, SerialNumber = getSerialNumber(SNFull), Type = getSisType(SNFull), AW2_Device = aw2_device });
            }
        }



        /// <summary>
        /// Low 24 bits of the packed word. Example: 0x0A123456 gives serial 0x123456, and
        /// getSisType gives type 0x0A.
        /// </summary>
        public static UInt32 getSerialNumber(UInt32 fullSN)
        {
            return (fullSN & 0x00ffffff);
        }
        /// <summary>
        /// Top byte of the packed word, cast to SIS_ADDR without a range check.
        /// </summary>
        public static SIS_ADDR getSisType(UInt32 fullSN)
        {
            return (SIS_ADDR)(fullSN >> 24);
        }

        /// <summary>
        /// Length of the settings block that follows the four serial bytes, taken from the size of
        /// the type's struct. Examples: AOPI 2, ISM4 7, ISM5 10. Types without a case, such as ADPI
        /// and OSZ, get 0, so their records are just the four-byte packed word. GetSerialNumbers
        /// and Save both rely on this, so they agree on record lengths.
        /// </summary>
        static int CalcNeedAdditionCfg(SIS_ADDR type)
        {
            int sizeAW2 = 0;
            switch (type)
            {
                case SIS_ADDR.SIS_ADDR_AOPI:
                    sizeAW2 = Marshal.SizeOf(typeof(aopi_t));
                    break;
                case SIS_ADDR.SIS_ADDR_AVI:
                    sizeAW2 = Marshal.SizeOf(typeof(avi_t));
                    break;
                case SIS_ADDR.SIS_ADDR_A2DPI:
                    sizeAW2 = Marshal.SizeOf(typeof(a2dpi_t));
                    break;
                case SIS_ADDR.SIS_ADDR_ARMINI:
                    sizeAW2 = Marshal.SizeOf(typeof(armini_t));
                    break;
                case SIS_ADDR.SIS_ADDR_AR5:
                    sizeAW2 = Marshal.SizeOf(typeof(ar5_t));
                    break;
                case SIS_ADDR.SIS_ADDR_IRS:
                    sizeAW2 = Marshal.SizeOf(typeof(irs_t));
                    break;
                case SIS_ADDR.SIS_ADDR_MPT:
                    sizeAW2 = Marshal.SizeOf(typeof(mpt_t));
                    break;
                case SIS_ADDR.SIS_ADDR_A2ISM2:
                    sizeAW2 = Marshal.SizeOf(typeof(ism22_t));
                    break;
                case SIS_ADDR.SIS_ADDR_ISM4:
                    sizeAW2 = Marshal.SizeOf(typeof(ism4_t));
                    break;
                case SIS_ADDR.SIS_ADDR_ISM2:
                    sizeAW2 = Marshal.SizeOf(typeof(ism2_t));
                    break;
                case SIS_ADDR.SIS_ADDR_ISM1:
                    sizeAW2 = Marshal.SizeOf(typeof(ism1_t));
                    break;
                case SIS_ADDR.SIS_ADDR_AR1:
                    sizeAW2 = Marshal.SizeOf(typeof(ar1_t));
                    break;

                case SIS_ADDR.SIS_ADDR_ISM220:
                    sizeAW2 = Marshal.SizeOf(typeof(ism220_t));
                    break;
                case SIS_ADDR.SIS_ADDR_ATI:
                    sizeAW2 = Marshal.SizeOf(typeof(ati_t));
                    break;
                case SIS_ADDR.SIS_ADDR_AMK:
                    sizeAW2 = Marshal.SizeOf(typeof(amk_t));
                    break;
                case SIS_ADDR.SIS_ADDR_MKZ:
                    sizeAW2 = Marshal.SizeOf(typeof(mkz_t));
                    break;
                case SIS_ADDR.SIS_ADDR_A2RPI:
                    sizeAW2 = Marshal.SizeOf(typeof(ir_t));
                    break;
                case SIS_ADDR.SIS_ADDR_ISM5:
                    sizeAW2 = Marshal.SizeOf(typeof(ism5_t));
                    break;
            }
            return sizeAW2;
        }
        /// <summary>
        /// Serializes SerialNumbers into a new Data block: a 512-byte table of offsets, then the
        /// records packed back to back from byte 512. It returns false and leaves Data unchanged
        /// when two elements share an address. Example: AOPI at address 1 and AVI at address 3 give
        /// entry 1 = 512, entry 2 = 0 and entry 3 = 518, followed by records of 6 and 5 bytes, 523
        /// bytes in all.
        /// </summary>
        public bool Save()
        {
            List<byte> arrSerial = new List<byte>();
            // Record bytes are gathered separately and appended after the whole table once every
            // offset is known.
            List<byte> arrAW2Device = new List<byte>();

            UInt16 offsetAW2 = 512;
            // addrAW is the offset the next record will receive; it starts right after the table.
            UInt16 addrAW = offsetAW2;

            // Table entry 0 is always written as zero, because addresses start at 1.
            arrSerial.AddRange(BitConverter.GetBytes((UInt16)0));

            // FindDublers also flags the clashing elements through IsDoubler, so they can be
            // pointed out to the user.
            var dublers = FindDublers(SerialNumbers);
            if (dublers.Count > 0)
                return false;

            // A byte counter: after 255 it wraps to 0 in the default unchecked context, and the
            // loop ends. Addresses 1 to 255 therefore get one entry each, and the table is 2 + 255
            // × 2 = 512 bytes.
            for (byte i = 1; i > 0; i++)
            {
                SNElement el = null;
                // Takes the first element with this address; duplicates were already rejected
                // above.
                foreach (var v in SerialNumbers)
                    if (v.Address == i)
                    {
                        el = v;
                        break;
                    }

                if (el == null)
                {
                    arrSerial.AddRange(BitConverter.GetBytes((UInt16)0));
                }
                else if (el.SerialNumber == 0 && (int)el.Type == 0)
                {
                    // An element whose serial number and type are both zero counts as empty and
                    // gets no record.
                    arrSerial.AddRange(BitConverter.GetBytes((UInt16)0));
                }
                else
                {
                    // The entry points at where this record will land in the final array, since
                    // records are appended in address order right after the 512-byte table.
                    arrSerial.AddRange(BitConverter.GetBytes(addrAW));
                    var device1 = el.AW2_Device;
                    // Rebuilds the packed word from the current SerialNumber and Type. The edited
                    // copy is assigned back because reading AW2_Device yields a struct copy.
                    device1.sn = (el.SerialNumber & 0xffffff) | ((uint)(byte)el.Type << 24);
                    el.AW2_Device = device1;

                    // The whole union is turned into bytes; the Take below keeps only its leading
                    // part.
                    byte[] array = RubiconSrv.Links.RubiconLink.StructToByteArray(device1);

                    //watching of addition params addresswire
                    int sizeAW2 = CalcNeedAdditionCfg(el.Type);
                    int sizeDevSerial = Marshal.SizeOf(typeof(aw2_device_only_serial_t));
                    int sizeDev = sizeDevSerial + sizeAW2;
                    // Advances by the bytes actually kept. At most 255 records of at most 14 bytes
                    // each keep the last offset at or below 4082, within UInt16.
                    addrAW += (UInt16)sizeDev;

                    // Keeps only sn plus this type's block; the rest of the union's bytes are
                    // dropped.
                    arrAW2Device.AddRange(array.Take(sizeDev));
                }
            }
            // The table always holds 512 bytes, so the combined array is never empty.
            byte[] arrFull = new byte[arrSerial.Count + arrAW2Device.Count];
            if (arrFull.Length != 0)
            {
                arrSerial.CopyTo(arrFull, 0);
                arrAW2Device.CopyTo(arrFull, arrSerial.Count);
            }

            // This goes through the overridden setter, which reparses the bytes. IsFree, IsEqual,
            // IsHidden and Description values on the old elements are not carried over.
            Data = arrFull;
            return true;
        }

        /// <summary>
        /// Sorts by Address, compares each element with the one before it, and returns each
        /// repeated address once. Every element's IsDoubler is reset, then set on both members of
        /// each clashing pair. Example: addresses 5, 3, 5 sort to 3, 5, 5; the result is [5], and
        /// both elements at 5 are marked. An empty list returns an empty result.
        /// </summary>
        public static List<byte> FindDublers(List<SNElement> serialNumbers)
        {
            var q = from v in serialNumbers orderby v.Address select v;
            List<byte> res = new List<byte>();
            SNElement oldEl = null;
            foreach (var el in q)
            {
                el.IsDoubler = false;
                // Sorting puts equal addresses next to each other, so comparing neighbours finds
                // every duplicate.
                if (oldEl != null && el.Address == oldEl.Address)
                {
                    if (!res.Contains(el.Address))
                        res.Add(el.Address);
                    el.IsDoubler = true;
                    oldEl.IsDoubler = true;
                }
                oldEl = el;
            }
            return res;
        }

        /// <summary>
        /// The default state is an empty device list.
        /// </summary>
        protected override void SetDefaultProperties()
        {
            ClearSerialNumbers();
        }

        void ClearSerialNumbers()
        {
            SerialNumbers = new List<SNElement>();
        }

        /// <summary>
        /// Type of the first element at the address, or SIS_ADDR_NOT_EXIST when no element has it.
        /// </summary>
        public SIS_ADDR GetAddressAnalogTCOType(byte address)
        {
            var el = (from e in SerialNumbers where e.Address == address select e).FirstOrDefault();
            if (el != null)
                return el.Type;
            return SIS_ADDR.SIS_ADDR_NOT_EXIST;
        }

        /// <summary>
        /// Builds the TCO sub-devices one SNElement exposes. Each ID comes from
        /// TCO.addrGetAddressAnalogID over the element's address, the given line and a logical
        /// index. Types with uniform sub-devices only set lastNum and addrType, and the loop after
        /// the switch fills indices 0 to lastNum−1; the other types add their TCOs directly and
        /// leave lastNum at 0. Types without a case give an empty list.
        /// </summary>
        public static List<TCO> GetTCOsBySis(UInt16 AreaVersion, WireSettings.SNElement snEl, byte line, UInt16 nd)
        {
            
            List<TCO> tco = new List<TCO>();
            SIS_ADDR sisAddr = snEl.Type;
            byte address = snEl.Address;
            int lastNum = 0;
            // Default kind for the trailing loop; only cases that change it produce outputs there.
            TCO.TCOTYPE addrType = TCO.TCOTYPE.ADDR_INPUT;
            switch (sisAddr)
            {
                // Single-channel types get one TCO at index 0 from the trailing loop. AOPI gets
                // six (indices 0 to 5), A2RPI two, and ARMINI four.
                case SIS_ADDR.SIS_ADDR_AR1:
                    lastNum = 1;
                    break;
                case SIS_ADDR.SIS_ADDR_ADPI:
                    lastNum = 1;
                    break;
                case SIS_ADDR.SIS_ADDR_AOPI:
                    lastNum = 6;
                    break;
                case SIS_ADDR.SIS_ADDR_AVI:
                    lastNum = 1;
                    break;
                case SIS_ADDR.SIS_ADDR_A2DPI:
                    lastNum = 1;
                    break;
                case SIS_ADDR.SIS_ADDR_A2RPI:
                    lastNum = 2;
                    break;
                case SIS_ADDR.SIS_ADDR_ARMINI:
                    lastNum = 4;
                    break;
                case SIS_ADDR.SIS_ADDR_ISM5:
                case SIS_ADDR.SIS_ADDR_ISM1:
                case SIS_ADDR.SIS_ADDR_ISM4:
                case SIS_ADDR.SIS_ADDR_ISM2:
                    #region ISM_x
                    // ISM1, ISM2, ISM4 and ISM5 layout: index 0 input, 1 and 2 outputs, 3 reader
                    // or input, 4 to 6 inputs, and 7 input for all but ISM5. ISM5 therefore gets
                    // seven TCOs and the others eight.
                    lastNum = 0;
                    tco.Add(new TCO(AreaVersion) { TCOType = TCO.TCOTYPE.ADDR_INPUT, ID = TCO.addrGetAddressAnalogID(address, line, 0), sisAddr = sisAddr });
                    tco.Add(new TCO(AreaVersion) { TCOType = TCO.TCOTYPE.ADDR_OUTPUT, ID = TCO.addrGetAddressAnalogID(address, line, 1), sisAddr = sisAddr });
                    tco.Add(new TCO(AreaVersion) { TCOType = TCO.TCOTYPE.ADDR_OUTPUT, ID = TCO.addrGetAddressAnalogID(address, line, 2), sisAddr = sisAddr });
                    
                    // The ism2_t view is read for every ISM type; this works because each of these
                    // layouts keeps its presets byte at offset 4. Preset1 equal to 9 makes index
                    // 3, which GetTCOName labels 1.1, a reader.
                    if (snEl.AW2_Device.ism2_t.Preset1 == ism2_t.IBUTTONPRESET)
                    {
                        tco.Add(new TCO(AreaVersion) { TCOType = TCO.TCOTYPE.READER, ID = TCO.addrGetAddressAnalogID(address, line, 3), sisAddr = sisAddr });
                    }
                    else
                    {
                        tco.Add(new TCO(AreaVersion) { TCOType = TCO.TCOTYPE.ADDR_INPUT, ID = TCO.addrGetAddressAnalogID(address, line, 3), sisAddr = sisAddr });
                    }

                    for(int i=4;i<7;i++)
                         tco.Add(new TCO(AreaVersion) { TCOType = TCO.TCOTYPE.ADDR_INPUT, ID = TCO.addrGetAddressAnalogID(address, line, (byte)i), sisAddr = sisAddr });

                    // Index 7 is left out for ISM5, so its list stops at index 6.
                    if (sisAddr != SIS_ADDR.SIS_ADDR_ISM5)
                    tco.Add(new TCO(AreaVersion) { TCOType = TCO.TCOTYPE.ADDR_INPUT, ID = TCO.addrGetAddressAnalogID(address, line, 7), sisAddr = sisAddr });

                    break;
                #endregion
                // A2ISM2 gets input 0 and outputs 1 and 2 only.
                case SIS_ADDR.SIS_ADDR_A2ISM2:
                    lastNum = 0;
                    tco.Add(new TCO(AreaVersion) { TCOType = TCO.TCOTYPE.ADDR_INPUT, ID = TCO.addrGetAddressAnalogID(address, line, 0), sisAddr = sisAddr });
                    tco.Add(new TCO(AreaVersion) { TCOType = TCO.TCOTYPE.ADDR_OUTPUT, ID = TCO.addrGetAddressAnalogID(address, line, 1), sisAddr = sisAddr });
                    tco.Add(new TCO(AreaVersion) { TCOType = TCO.TCOTYPE.ADDR_OUTPUT, ID = TCO.addrGetAddressAnalogID(address, line, 2), sisAddr = sisAddr });
                    break;
                case SIS_ADDR.SIS_ADDR_AR5:
                    // AR5 gets twelve TCOs at indices 0 to 11, all inputs except as noted below.
                    lastNum = 0; 
                    
                    #region USER
                    for (int i=0; i<9;i++)
                    {
                        tco.Add(new TCO(AreaVersion) { TCOType = TCO.TCOTYPE.ADDR_INPUT, ID = TCO.addrGetAddressAnalogID(address, line, (byte)i), sisAddr = sisAddr });
                    }
                    // Index 9, labelled 5.1 by GetTCOName, becomes a reader when Preset5 equals
                    // IBUTTONPRESET.
                    if (snEl.AW2_Device.ar5.Preset5 == ar5_t.IBUTTONPRESET)
                    {
                        tco.Add(new TCO(AreaVersion) { TCOType = TCO.TCOTYPE.READER, ID = TCO.addrGetAddressAnalogID(address, line, 9), sisAddr = sisAddr });
                    }
                    else
                    {
                        tco.Add(new TCO(AreaVersion) { TCOType = TCO.TCOTYPE.ADDR_INPUT, ID = TCO.addrGetAddressAnalogID(address, line, 9), sisAddr = sisAddr });
                    }
                    for (int i = 10; i < 12; i++)
                         tco.Add(new TCO(AreaVersion) { TCOType = TCO.TCOTYPE.ADDR_INPUT, ID = TCO.addrGetAddressAnalogID(address, line, (byte)i), sisAddr = sisAddr });
                    break;
                    #endregion
                    
                    #region lastNum

                case SIS_ADDR.SIS_ADDR_IRS:
                    lastNum = 1;
                    break;
                // OSZ is the only type here whose single trailing-loop TCO is an output.
                case SIS_ADDR.SIS_ADDR_OSZ:
                    addrType = TCO.TCOTYPE.ADDR_OUTPUT;
                    lastNum = 1;
                    break;
                case SIS_ADDR.SIS_ADDR_MKZ:
                    addrType = TCO.TCOTYPE.ADDR_INPUT;
                    lastNum = 1;
                    break;
                case SIS_ADDR.SIS_ADDR_MPT:
                    // MPT gets input 0, then outputs 1 to 10: eleven TCOs.
                    tco.Add(new TCO(AreaVersion) { TCOType = TCO.TCOTYPE.ADDR_INPUT, ID = TCO.addrGetAddressAnalogID(address, line, 0), sisAddr = sisAddr });
                    addrType = TCO.TCOTYPE.ADDR_OUTPUT;
                    for (int i = 1; i < 11; i++)
                        tco.Add(new TCO(AreaVersion) { TCOType = addrType, ID = TCO.addrGetAddressAnalogID(address, line, (byte)i), sisAddr = sisAddr }); 
                    break;
                case SIS_ADDR.SIS_ADDR_AMK:
                    addrType = TCO.TCOTYPE.ADDR_INPUT;
                    lastNum = 1;
                    break;
                case SIS_ADDR.SIS_ADDR_ATI:
                    addrType = TCO.TCOTYPE.ADDR_INPUT;
                    lastNum = 1;
                    break;
                case SIS_ADDR.SIS_ADDR_ISM220:
                    // ISM220 gets input 0, output 1, then inputs 2 to 5: six TCOs.
                    tco.Add(new TCO(AreaVersion) { TCOType = TCO.TCOTYPE.ADDR_INPUT, ID = TCO.addrGetAddressAnalogID(address, line, 0), sisAddr = sisAddr });
                    tco.Add(new TCO(AreaVersion) { TCOType = TCO.TCOTYPE.ADDR_OUTPUT, ID = TCO.addrGetAddressAnalogID(address, line, 1), sisAddr = sisAddr });
                    addrType = TCO.TCOTYPE.ADDR_INPUT;
                    for (int i = 2; i < 6; i++)
                        tco.Add(new TCO(AreaVersion) { TCOType = addrType, ID = TCO.addrGetAddressAnalogID(address, line, (byte)i), sisAddr = sisAddr }); 
                    break;
            }
                    #endregion
            

            // Does anything only for the lastNum cases; every other case leaves lastNum at 0.
            for (int i = 0; i < lastNum; i++)
                tco.Add(new TCO(AreaVersion) { sisAddr = sisAddr, TCOType = addrType, ID = TCO.addrGetAddressAnalogID(address, line, (byte)i) });

            // Runs after both the switch and the loop, so every TCO gets its usecase parameters.
            // ND is set from nd only on those flagged WithoutSnid.
            foreach (var v in tco)
            {
                v.AdditionParams = TCOManager.GetUsecaseParams(v.Usecase);
                if (v.WithoutSnid)
                    v.ND = nd;
            }

            return tco;
        }

        /// <summary>
        /// Builds a display name from a sub-device ID: the type name from
        /// RubiconLink.ConvertSisAddrTypeToString, a space, the bus address, then a label for the
        /// logical index on types with several sub-devices. Single-channel types such as AR1, ADPI,
        /// MKZ, A2DPI and AVI add nothing after the address. Where a default case exists, an
        /// unknown index gets unknownSubName followed by the index in parentheses.
        /// </summary>
        public static string GetTCOName(SIS_ADDR sisAddr, UInt16 snidID)
        {
            StringBuilder tname = new StringBuilder() ;
            string unknownSubName = "Неизв. подустр.";

            // The ID is split into address, line and logical index by the TCO helpers, the
            // counterparts of the addrGetAddressAnalogID calls in GetTCOsBySis.
            byte address = TCO.addrGetAddress(snidID);
            byte line = TCO.addrGetLineNumber(snidID);
            byte log = TCO.addrGetLogicalDevice(snidID);
            tname.Append(RubiconSrv.Links.RubiconLink.ConvertSisAddrTypeToString(sisAddr));

            tname.Append(" ");
            tname.Append(address);
            // Only line II is marked with the line number in parentheses; other line values add
            // nothing.
            if (line == (byte)TCO.line.II)
            {
                tname.Append("(");
                tname.Append(line);
                tname.Append(")");
            }
            #region SISTYPES

            switch (sisAddr)
            {
                case SIS_ADDR.SIS_ADDR_AR1:
                    tname.Append("");
                    break;
                case SIS_ADDR.SIS_ADDR_ADPI:
                    tname.Append("");
                    break;
                case SIS_ADDR.SIS_ADDR_AOPI:
                    // AOPI labels its six indices 0 to 5, matching the six TCOs GetTCOsBySis
                    // creates for it.
                    tname.Append(" ");
                    switch (log)
                    {
                        case 0:
                            tname.Append("Тампер");
                            break;
                        case 1:
                            tname.Append("ИК");
                            break;
                        case 2:
                            tname.Append("1.1");
                            break;
                        case 3:
                            tname.Append("1.2");
                            break;
                        case 4:
                            tname.Append("2.1");
                            break;
                        case 5:
                            tname.Append("2.2");
                            break;
                        default:
                            tname.Append(unknownSubName);
                            tname.Append("(");
                            tname.Append(log);
                            tname.Append(")");
                            break;
                    }
                    break;
                case SIS_ADDR.SIS_ADDR_A2RPI:
                    tname.Append(" ");
                    // A2RPI labels indices 0 and 1 only; any other index adds nothing after the
                    // space.
                    switch (log)
                    {
                        case 0:
                            tname.Append("Ручной извещатель");
                            break;
                        case 1:
                            tname.Append("Изолятор КЗ");
                            break;
                    }
                    break;
                case SIS_ADDR.SIS_ADDR_MKZ:
                    tname.Append("");
                    break;
                case SIS_ADDR.SIS_ADDR_A2DPI:
                    tname.Append("");
                    break;
                case SIS_ADDR.SIS_ADDR_AVI:
                    tname.Append("");
                    break;
                case SIS_ADDR.SIS_ADDR_ARMINI:
                    // ARMINI labels its four indices as loop pairs 1.1 to 2.2.
                    tname.Append(" ");
                    switch (log)
                    {
                        case 0:
                            tname.Append("1.1");
                            break;
                        case 1:
                            tname.Append("1.2");
                            break;
                        case 2:
                            tname.Append("2.1");
                            break;
                        case 3:
                            tname.Append("2.2");
                            break;
                        default:
                            tname.Append(unknownSubName);
                            tname.Append("(");
                            tname.Append(log);
                            tname.Append(")");
                            break;
                    }
                    break;
                case SIS_ADDR.SIS_ADDR_A2ISM2:
                    tname.Append(" ");
                    // A2ISM2 labels indices 0 to 3, one more than the three TCOs GetTCOsBySis
                    // creates for it.
                    switch (log)
                    {
                        case 0:
                            tname.Append("Тампер");
                            break;
                        case 1:
                            tname.Append("Реле 1");
                            break;
                        case 2:
                            tname.Append("Реле 2");
                            break;
                        case 3:
                            tname.Append("Геркон");
                            break;
                        default:
                            tname.Append(unknownSubName);
                            tname.Append("(");
                            tname.Append(log);
                            tname.Append(")");
                            break;
                    }
                    break;
                case SIS_ADDR.SIS_ADDR_ISM5:
                case SIS_ADDR.SIS_ADDR_ISM1:
                case SIS_ADDR.SIS_ADDR_ISM4:
                case SIS_ADDR.SIS_ADDR_ISM2:
                    tname.Append(" ");
                    // Labels follow the index layout GetTCOsBySis builds for these types: 0
                    // tamper, 1 and 2 outputs, 3 to 6 loop pairs, 7 the last entry. ISM5 calls
                    // indices 1 and 2 outputs instead of relays.
                    switch (log)
                    {
                        case 0:
                            tname.Append("Тампер");
                            break;
                        case 1:
                            if (sisAddr == SIS_ADDR.SIS_ADDR_ISM5)
                                tname.Append("Выход 1");
                            else
                                tname.Append("Реле 1");
                            break;
                        case 2:
                            if (sisAddr == SIS_ADDR.SIS_ADDR_ISM5)
                                tname.Append("Выход 2");
                            else
                                tname.Append("Реле 2");
                            break;
                        case 3:
                            tname.Append("1.1");
                            break;
                        case 4:
                            tname.Append("1.2");
                            break;
                        case 5:
                            tname.Append("2.1");
                            break;
                        case 6:
                            tname.Append("2.2");
                            break;
                        case 7:
                            tname.Append("Изолятор КЗ");
                            break;
                        default:
                            tname.Append(unknownSubName);
                            tname.Append("(");
                            tname.Append(log);
                            tname.Append(")");
                            break;
                    }
                    break;
                case SIS_ADDR.SIS_ADDR_AR5:
                    tname.Append(" ");
                    // Labels follow the twelve AR5 indices from GetTCOsBySis; 9 is 5.1, the
                    // channel that can be a reader.
                    switch (log)
                    {
                        case 0:
                            tname.Append("Тампер");
                            break;
                        case 1:
                            tname.Append("1.1");
                            break;
                        case 2:
                            tname.Append("1.2");
                            break;
                        case 3:
                            tname.Append("2.1");
                            break;
                        case 4:
                            tname.Append("2.2");
                            break;
                        case 5:
                            tname.Append("3.1 (акт.)");
                            break;
                        case 6:
                            tname.Append("3.2 (акт.)");
                            break;
                        case 7:
                            tname.Append("4.1");
                            break;
                        case 8:
                            tname.Append("4.2");
                            break;
                        case 9:
                            tname.Append("5.1");
                            break;
                        case 10:
                            tname.Append("5.2");
                            break;
                        case 11:
                            tname.Append("Изолятор КЗ");
                            break;
                        default:
                            tname.Append(unknownSubName);
                            tname.Append("(");
                            tname.Append(log);
                            tname.Append(")");
                            break;
                    }
                    break;
                case SIS_ADDR.SIS_ADDR_IRS:
                    tname.Append(" ");
                    // IRS has one sub-device, so any index other than 0 is reported as unknown.
                    if (log != 0)
                    {
                        tname.Append(unknownSubName);
                        tname.Append("(");
                        tname.Append(log);
                        tname.Append(")");
                    }
                    break;
                case SIS_ADDR.SIS_ADDR_OSZ:
                    tname.Append(" ");
                    // OSZ likewise has a single sub-device at index 0.
                    if (log != 0)
                    {
                        tname.Append(unknownSubName);
                        tname.Append("(");
                        tname.Append(log);
                        tname.Append(")");
                    }
                    break;
                case SIS_ADDR.SIS_ADDR_MPT:
                    tname.Append(" ");
                    // MPT names index 0 as tamper and every other index n as output n, matching
                    // outputs 1 to 10.
                    switch (log)
                    {
                        case 0:
                            tname.Append("Тампер");
                            break;
                        default:
                            tname.Append("Выход "+log.ToString());
                            break;
                    }
                    break;
                case SIS_ADDR.SIS_ADDR_ISM220:
                    tname.Append(" ");
                    // ISM220 has no label for index 1 and no default case, so those indices end
                    // with the space after the address.
                    switch (log)
                    {
                        case 0:
                            tname.Append("Тампер");
                            break;
                        case 2:
                            tname.Append("1.1");
                            break;
                        case 3:
                            tname.Append("1.2");
                            break;
                        case 4:
                            tname.Append("2.1");
                            break;
                        case 5:
                            tname.Append("2.2");
                            break;
                    }    
                    break;
            }
            #endregion
            return tname.ToString();
        }

    }
}
