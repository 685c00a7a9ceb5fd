/*
 * Extends IpHardware with IP converter settings placed after the 4 base bytes. The remote IPv4
 * address sits at 4–7, the poll interval at 8–11, the UDP port at 12–13 and two reserved bytes at
 * 14–15. Then come 32 four-byte NDID entries from 16 to 143. Ndids holds views over those entries,
 * and InitNdids rebuilds it whenever Data is assigned or defaults are set.
 */
using System;
using System.Text;
using System.Net;


namespace RubiconSrv.Data
{
    /// <summary>
    /// Объект описывает IP-преобразователь
    /// </summary>
    public class IpPpk : IpHardware
    {
        #region Constants
        public const Int32 IPPPK_MAXIMIM_AREAS = 32;
        /// <summary>
        /// 12 bytes of fields plus 32 × 4 bytes of NDID entries gives 140; DataLength adds the base
        /// 4 bytes for 144 in total.
        /// </summary>
        public const Int32 DATALENGTH = 12 + IPPPK_MAXIMIM_AREAS * 4;
        public const Int32 STARTINDEX = 4;
        public const UInt16 DEFAULTPORT = 2001;
        public const UInt16 DEFAULTINTERVAL = 1000;
        #endregion

        private NDID[] m_Ndids;

        #region Constructors
        public IpPpk()
        {
        }

        public IpPpk(Byte[] data)
            : base(data)
        {
            InitNdids();
        }

        public IpPpk(UInt16 serial)
            : base(new HardwareID(HARDWARETYPE.HT_PPK, serial))
        {
        }
        #endregion

        #region Overriden properties
        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();

            // Goes through the Interval setter, so this default must stay at 100 or above.
            Interval = DEFAULTINTERVAL;
            RemotePort = DEFAULTPORT;
            InitNdids();
        }

        private void InitNdids()
        {
            Ndids = new NDID[IPPPK_MAXIMIM_AREAS];

            try
            {
                // Entries are built only when the buffer is exactly 144 bytes long. Otherwise, or
                // if construction throws, the array keeps 32 null slots.
                if (this.Data != null && this.Data.Length == IpPpk.DATALENGTH + 4)
                {
                    for (Int32 i = 0; i < IPPPK_MAXIMIM_AREAS; i++)
                    {
                        // Entry i starts at 16 + 4i: entry 0 at 16, entry 31 at 140, ending on the
                        // last byte.
                        Ndids[i] = new NDID(this.Data, STARTINDEX + 12 + i * 4);
                    }
                }
            }
            catch { }
        }

        public override Byte[] Data
        {
            get { return base.Data; }
            // Rebuilding after the assignment points the NDID views at the new array instead of
            // the old one.
            set { base.Data = value; InitNdids(); }
        }

        protected override Int32 DataLength
        {
            get { return base.DataLength + DATALENGTH; }
        }

        public override HARDWARETYPE HwType
        {
            get { return HARDWARETYPE.HT_PPK; }
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Ip-адрес удаленного устройства.
        /// </summary>
        public IPAddress RemoteIp
        {
            get
            {
                Byte[] ip = new Byte[4];
                CopyArray(Data, ip, 0 + STARTINDEX, 0, ip.Length);
                return new IPAddress(ip);
            }

            set
            {
                CopyArray(value.GetAddressBytes(), Data, 0, 0 + STARTINDEX);
            }
        }

        /// <summary>
        /// Интервал опроса.
        /// </summary>
        public UInt32 Interval
        {
            get { return BitConverter.ToUInt32(Data, 4 + STARTINDEX); }
            set
            {
                // Values below 100 throw; 100 itself is accepted.
                if (value < 100)
                    throw new ArgumentOutOfRangeException("value", "Значение 'Интервал опроса' должно быть больше 100 мс.");

                CopyArray(BitConverter.GetBytes(value), Data, 0, 4 + STARTINDEX);
            }
        }

        /// <summary>
        /// UDP-порт удаленного порта
        /// </summary>
        public UInt16 RemotePort
        {
            get { return BitConverter.ToUInt16(Data, 8 + STARTINDEX); }
            set { CopyArray(BitConverter.GetBytes(value), Data, 0, 8 + STARTINDEX); }
        }

        UInt16 Rezerv
        {
            get { return BitConverter.ToUInt16(Data, 10 + STARTINDEX); }
            set { CopyArray(BitConverter.GetBytes(value), Data, 0, 10 + STARTINDEX); }
        }

        public NDID[] Ndids
        {
            get { return m_Ndids; }
            private set { m_Ndids = value; }
        }
        #endregion
    }
}
