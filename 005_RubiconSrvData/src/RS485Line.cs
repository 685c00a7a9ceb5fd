/*
 * Maps one 8-byte line record: Config at byte 0, Flags at byte 1, a 16-bit Speed at bytes 4-5 and
 * a 16-bit TimeOut at bytes 6-7. The line number is held apart from the byte buffer, in m_LineNum.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RubiconSrv.Data
{
    [Serializable]
    public class RS485Line : ConfigObject
    {
        int m_LineNum;

        /// <summary>
        /// Defaults are written before the line number is stored. The byte-array constructor does
        /// not set m_LineNum, so Line stays 0 there until assigned.
        /// </summary>
        public RS485Line(int LineNum)
        {
            SetDefaultProperties();
            m_LineNum = LineNum;
        }
        public RS485Line(byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// Flags and bytes 2-3 are not set here.
        /// </summary>
        protected override void SetDefaultProperties()
        {
            Config = 0;
            Speed = 19200;
            TimeOut = 100;
        }

        protected override int DataLength
        {
            get { return 8; }
        }

        public int Line
        {
            get { return m_LineNum; }
            set { m_LineNum = value; }
        }
        public byte Config
        {
            get { return Data[0]; }
            set { Data[0] = value; }
        }
        public byte Flags
        {
            get { return Data[1]; }
            set { Data[1] = value; }
        }
        /// <summary>
        /// This is a 16-bit field, so values range from 0 to 65535; the default 19200 fits.
        /// </summary>
        public UInt16 Speed
        {
            get { return BitConverter.ToUInt16(Data, 4); }
            set
            {
                BitConverter.GetBytes(value).CopyTo(Data, 4);
            }
        }
        public UInt16 TimeOut
        {
            get { return BitConverter.ToUInt16(Data, 6); }
            set
            {
                BitConverter.GetBytes(value).CopyTo(Data, 6);
            }
        }
    }
}
