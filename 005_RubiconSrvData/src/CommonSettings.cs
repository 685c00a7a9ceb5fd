/*
 * Maps a 40-byte settings record onto typed properties at fixed offsets: 16-bit times at 0 and 2,
 * single bytes at 4, 5, 8 and 9, a 16-bit group ID at 6, five flag bits in byte 10, a 32-bit PIN
 * at 12 and two 6-byte reader identifiers at 22 and 28. Multi-byte values go through BitConverter,
 * so they use the host's byte order. GetDisplayLightCode and GetDisplayLightValue convert between
 * DISPLAYLIGHT byte levels and the step numbers 1 to 9, and fall back to step 1 for unknown input.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    [Serializable]
    public class CommonSettings : ConfigObject
    {
        public enum LANGUAGE : byte
        {
            LANGUAGE_DEFAULT = 0x00,
            LANGUAGE_ENLISH = 0x01,
            LANGUAGE_RUSSIAN = 0x02
        }
        /// <summary>
        /// There are nine levels across the byte range: DL1 is 0x00, and from 0x1F each step adds
        /// 0x20 up to 0xFF.
        /// </summary>
        public enum DISPLAYLIGHT : byte
        {
            DL1 = 0x00,
            DL2 = 0x1F,
            DL3 = 0x3F,
            DL4 = 0x5F,
            DL5 = 0x7F,
            DL6 = 0x9F,
            DL7 = 0xBF,
            DL8 = 0xDF,
            DL9 = 0xFF
        }
        /*
         0x00 = 1
         0x1F = 2
         0x3F = 3
         0x5F = 4
         0x7F = 5
         0x9F = 6
         0xBF = 7
         0xDF = 8
         0xFF = 9
         */
        public static byte GetDisplayLightCode(DISPLAYLIGHT dl)
        {
            // Turns a level into its step number; e.g. DL4 (0x5F) gives 4. A value outside the
            // nine members, such as (DISPLAYLIGHT)0x20, falls through to 1.
            switch (dl)
            {
                case DISPLAYLIGHT.DL1:
                    return 1;
                case DISPLAYLIGHT.DL2:
                    return 2;
                case DISPLAYLIGHT.DL3:
                    return 3;
                case DISPLAYLIGHT.DL4:
                    return 4;
                case DISPLAYLIGHT.DL5:
                    return 5;
                case DISPLAYLIGHT.DL6:
                    return 6;
                case DISPLAYLIGHT.DL7:
                    return 7;
                case DISPLAYLIGHT.DL8:
                    return 8;
                case DISPLAYLIGHT.DL9:
                    return 9;
            }
            return 1;
        }

        /// <summary>
        /// This is the inverse of GetDisplayLightCode: step 5 gives DL5 (0x7F), and 0 or anything
        /// above 9 gives DL1.
        /// </summary>
        public static DISPLAYLIGHT GetDisplayLightValue(byte code)
        {
            switch (code)
            {
                case 1:
                    return DISPLAYLIGHT.DL1;
                case 2:
                    return DISPLAYLIGHT.DL2;
                case 3:
                    return DISPLAYLIGHT.DL3;
                case 4:
                    return DISPLAYLIGHT.DL4;
                case 5:
                    return DISPLAYLIGHT.DL5;
                case 6:
                    return DISPLAYLIGHT.DL6;
                case 7:
                    return DISPLAYLIGHT.DL7;
                case 8:
                    return DISPLAYLIGHT.DL8;
                case 9:
                    return DISPLAYLIGHT.DL9;
            }
            return DISPLAYLIGHT.DL1;
        }

        public const int DATALENGTH = 40; //v2

        public CommonSettings()
            : base() {}
		
		public CommonSettings(byte[] data)
            : base(data) { }

        protected override CONFIGTYPE ConfigType { get { return CONFIGTYPE.CONFIGTYPE_PPK; } }

        protected override void SetDefaultProperties()
        {
            // base.SetDefaultProperties is not called here. Current_lang, the flag bits in byte 10
            // and both reader IDs are left untouched, so they keep whatever Data already holds.
            Time_blocking = 120; //секунды
            Time_backlight = 20;//секунды
            Backlight_mode = DISPLAYLIGHT.DL9;
            Contrast = DISPLAYLIGHT.DL5;
            ID_last_saved_fire_group = 0xFFFF;
            Alarm_view_mode = 0;
            // The PIN is written as a 32-bit integer into bytes 12-15, not as digit characters.
            Root_pin = 777;
        }

        protected override int DataLength
        {
            get { return CommonSettings.DATALENGTH; }
        }

        public UInt16 Time_blocking
        {
            get { return BitConverter.ToUInt16(Data, 0); }
            set
            {
                // Values are capped at 3600; e.g. assigning 5000 stores 3600. Time_backlight has
                // no such cap.
                if (value > 3600) value = 3600;
                BitConverter.GetBytes(value).CopyTo(Data, 0);
            }
        }
        public UInt16 Time_backlight
        {
            get { return BitConverter.ToUInt16(Data, 2); }
            set
            {
                BitConverter.GetBytes(value).CopyTo(Data, 2);
            }
        }
        public DISPLAYLIGHT Backlight_mode
        {
            get { return (DISPLAYLIGHT)Data[4]; }
            set
            {
                Data[4] = (byte)value;
            }
        }
        public LANGUAGE Current_lang
        {
            get { return (LANGUAGE)Data[5]; }
            set
            {
                Data[5] = (byte)value;
            }
        }

        /// <summary>
        /// The default 0xFFFF is stored as bytes FF FF at offsets 6 and 7.
        /// </summary>
        public UInt16 ID_last_saved_fire_group
        {
            get { return BitConverter.ToUInt16(Data, 6); }
            set
            {
                BitConverter.GetBytes(value).CopyTo(Data, 6);
            }
        }

        public DISPLAYLIGHT Contrast
        {
            get { return (DISPLAYLIGHT)Data[8]; }
            set
            {
                Data[8] = (byte)value;
            }
        }

        public byte Alarm_view_mode //v2
        {
            get { return Data[9]; }
            set
            {
                Data[9] = value;
            }
        }

        public bool Off_beeper //v2
        {
            // This is bit 0 of byte 10. The setter passes in the current byte and stores what
            // SetBit returns; the four flags that follow use bits 1-4 of the same byte.
            get { return GetBit(Data[10], 0); }
            set
            {
                Data[10] = SetBit(Data[10], 0, value);
            }
        }

        public bool Off_reader_login //v2
        {
            get { return GetBit(Data[10], 1); }
            set
            {
                Data[10] = SetBit(Data[10], 1, value);
            }
        }

        public bool Off_areas_num //v2
        {
            get { return GetBit(Data[10], 2); }
            set
            {
                Data[10] = SetBit(Data[10], 2, value);
            }
        }

        public bool Log_on_sd_card //v2
        {
            get { return GetBit(Data[10], 3); }
            set
            {
                Data[10] = SetBit(Data[10], 3, value);
            }
        }

        public bool View_all_sensors_errors //v2
        {
            get { return GetBit(Data[10], 4); }
            set
            {
                Data[10] = SetBit(Data[10], 4, value);
            }
        }

        public UInt32 Root_pin //v2
        {
            // Reads bytes 12-15, so byte 11 is mapped by no property here.
            get { return BitConverter.ToUInt32(Data, 12); }
            set
            {
                BitConverter.GetBytes(value).CopyTo(Data, 12);
            }
        }

        /// <summary>
        /// Occupies bytes 22-27. The setter copies six bytes from value.Data starting at
        /// value.m_Index, so the source must have six bytes from that index, or Array.Copy throws
        /// ArgumentException.
        /// </summary>
        public SNID IButton_reader //v3
        {
            get { return new SNID(Data, 22); }
            set
            {
                Array.Copy(value.Data, value.m_Index, Data, 22, 6);
            }
        }

        /// <summary>
        /// Bytes 28-33 are filled the same way. Bytes 16-21 and 34-39 are mapped by no property
        /// here.
        /// </summary>
        public SNID Wiegand_reader //v3
        {
            get { return new SNID(Data, 28); }
            set
            {
                Array.Copy(value.Data, value.m_Index, Data, 28, 6);
            }
        }
    }
}
