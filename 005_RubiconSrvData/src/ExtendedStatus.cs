/*
 * Interprets a two-byte status word as bit fields. Byte 0 packs four two-bit states: fire, alarm,
 * trouble, and extinguishing or access point in the top pair. Byte 1 packs a two-bit bypass state
 * and single-bit flags. Every property reads and writes the wrapped array in place, and the
 * constructor keeps the caller's array rather than copying it, so changes are visible to whoever
 * owns those bytes.
 */
using System;

namespace RubiconSrv.Data
{
    public class ExtendedStatus
    {
        public enum FIRESTATE
        {
            FS_NORME = 0,
            FS_ATTENTION = 1,
            FS_FIRE = 2
        }
        
        /// <summary>
        /// Состояния тушения
        /// </summary>
        public enum EXTINGUISHINGSTATE
        {
            /// <summary>
            /// Автоматика выключена
            /// </summary>
            FS_AUTO_OFF = 0, 
            /// <summary>
            /// Идет оповещение (автоматика включена)
            /// </summary>
            FS_EVACUATION = 1,
            /// <summary>
            /// Идет пожаротушение (автоматика включена)
            /// </summary>
            FS_EXTINGUICHING = 2, 
            /// <summary>
            /// Конец тушения (автоматика выключена)
            /// </summary>
            FS_END_OF_EXTINGUICHING = 3 
        }

        public enum ALARMSTATE
        {
            AS_NORME = 0,
            AS_BURGLARY = 1,
            AS_ALARM = 2,
            AS_SILENTALARM = 3
        }

        public enum TROUBLESTATE
        {
            TS_NORME = 0,
            TS_WARNING = 1,
            TS_TROUBLE = 2,
            TS_LOSTCONNECTION = 3
        }

        public enum ACCPOINTSTATE : byte // состояние точки доступа
        {
            NORM = 0,
            BLOCKED = 1,
            DEBLOCKED = 2,
            AUPSUCCESS = 3
        }

        public enum BYPASSSTATE : byte
        {
            NOT = 0,
            DISABLE_BY_RESTORE = 1,
            DISABLE_BY_ARM =2,
            DISABLE = 3
        }

        #region PROPERTIES

        /// <summary>
        /// Bits 0-1 of byte 0.
        /// </summary>
        public FIRESTATE FireState 
        { 
            get { return (FIRESTATE)ConfigObject.GetBits(m_Data[0], 0, 2); } 
            set { m_Data[0] = ConfigObject.SetBits(m_Data[0], 0, (byte)value, 2); }
        }
        public EXTINGUISHINGSTATE ExtinguichingState 
        { 
            // Bits 6-7 of byte 0. APState reads and writes the same two bits, so setting one
            // changes the other.
            get { return (EXTINGUISHINGSTATE)ConfigObject.GetBits(m_Data[0], 6, 2); }
            set { m_Data[0] = ConfigObject.SetBits(m_Data[0], 6, (byte)value, 2); }
        }

        public ALARMSTATE AlarmState 
        { 
            // Bits 2-3 of byte 0.
            get { return (ALARMSTATE)ConfigObject.GetBits(m_Data[0], 2, 2); }
            set { m_Data[0] = ConfigObject.SetBits(m_Data[0], 2, (byte)value, 2); }
        }

        public TROUBLESTATE TroubleState 
        { 
            // Bits 4-5 of byte 0.
            get { return (TROUBLESTATE)ConfigObject.GetBits(m_Data[0], 4, 2); }
            set { m_Data[0] = ConfigObject.SetBits(m_Data[0], 4, (byte)value, 2); }
        }

        public ACCPOINTSTATE APState { get { return (ACCPOINTSTATE)ConfigObject.GetBits(m_Data[0], 6, 2); } set { m_Data[0] = ConfigObject.SetBits(m_Data[0], 6, (byte)value, 2); } }

        public BYPASSSTATE Bypass 
        { 
            // Bits 0-1 of byte 1; the single-bit flags below occupy bits 2-7.
            get { return (BYPASSSTATE)ConfigObject.GetBits(m_Data[1], 0, 2); }
            set { m_Data[1] = ConfigObject.SetBits(m_Data[1], 0, (byte)value, 2); }
        }


        public bool Wait { get { return ConfigObject.GetBit(m_Data[1], 2); } set { m_Data[1] = ConfigObject.SetBit(m_Data[1], 2, value); } }

        public bool Not_Ready { get { return ConfigObject.GetBit(m_Data[1], 3); } set { m_Data[1] = ConfigObject.SetBit(m_Data[1], 3, value); } }

        public bool Tampered { get { return ConfigObject.GetBit(m_Data[1], 4); } set { m_Data[1] = ConfigObject.SetBit(m_Data[1], 4, value); } }

        public bool AlarmEnabled { get { return ConfigObject.GetBit(m_Data[1], 5); } set { m_Data[1] = ConfigObject.SetBit(m_Data[1], 5, value); } }

        /// <summary>
        /// AutomaticsOn and OnOff both map to bit 6 of byte 1, so they always read the same value.
        /// </summary>
        public bool AutomaticsOn { get { return ConfigObject.GetBit(m_Data[1], 6); } set { m_Data[1] = ConfigObject.SetBit(m_Data[1], 6, value); } }

        public bool OnOff { get { return ConfigObject.GetBit(m_Data[1], 6); } set { m_Data[1] = ConfigObject.SetBit(m_Data[1], 6, value); } }
        
        public bool ErrorStatus { get { return ConfigObject.GetBit(m_Data[1], 7); } set { m_Data[1] = ConfigObject.SetBit(m_Data[1], 7, value); } }

        /// <summary>
        /// The code sits in bytes 2-3, after the two status bytes. Arrays of only STATUSLENGTH
        /// bytes, like those built by LogEvent and RequestedStatus, yield CODE_NOT_USED. A
        /// three-byte array makes BitConverter throw, and the catch turns that into CODE_NOT_USED
        /// too.
        /// </summary>
        public ERRORCODE StatusCode
        {
            get
            {
                if (m_Data.Length > 2)
                {
                    ERRORCODE code = ERRORCODE.CODE_NOT_USED;
                    try
                    {
                        code = (ERRORCODE)BitConverter.ToUInt16(m_Data, 2);
                    }
                    catch (Exception)
                    {
                        code = ERRORCODE.CODE_NOT_USED;
                    }
                    return code;
                }
                else
                    return ERRORCODE.CODE_NOT_USED;
            }
        }
        
        /// <summary>
        /// Size of the status word in bytes; the record parsers use it for their offsets and for
        /// the copies they pass in.
        /// </summary>
        public static readonly int STATUSLENGTH = 2;

        public byte[] Data { get { return m_Data; } }

        #endregion PROPERTIES

        byte[] m_Data;
        byte rzrv;

        /// <summary>
        /// Every property indexes data[0] or data[1], so the array needs at least two bytes before
        /// any of them is used.
        /// </summary>
        public ExtendedStatus(byte[] data)
        {
            m_Data = data;
        }

    }
}
