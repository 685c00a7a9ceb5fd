/*
 * Base configuration object for an IP device; its buffer is wrapped by a HardwareID that carries
 * type and serial number. Subclasses extend the layout through DataLength and report their type
 * through HwType. File IDs for these devices are expected between FirstFileIndex and
 * LastFileIndex.
 */
using System;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Объект описывает IP-устройство.
    /// </summary>
    public class IpHardware : ConfigObject
    {
        public const Int32 DATALENGTH = 4;
        public const UInt16 FirstFileIndex = 0x7001;
        public const UInt16 LastFileIndex = 0x7FFF;

        private HardwareID m_Hid;

        public IpHardware()
        {
            // Stamps the value of the virtual HwType, so a subclass override such as HT_PPK in
            // IpPpk is what gets stored.
            Hid = new HardwareID(this.Data);
            Hid.HardwareType = HwType;
        }

        public IpHardware(Byte[] data)
            : base(data)
        {
            Hid = new HardwareID(data);
        }

        public IpHardware(HardwareID serialHid)
        {
            Hid = new HardwareID(this.Data);
            Hid.HardwareType = serialHid.HardwareType;
            Hid.SerialNumber = serialHid.SerialNumber;
        }

        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();
        }

        protected override Int32 DataLength
        {
            get { return DATALENGTH; }
        }

        public HardwareID Hid
        {
            get { return m_Hid; }
            set { m_Hid = value; }
        }

        public UInt16 Serial
        {
            get { return Hid.SerialNumber; }
            set { Hid.SerialNumber = value; }
        }

        public virtual HARDWARETYPE HwType { get; protected set; }

        /// <summary>
        /// Not part of the buffer; IpHardwareFile copies the file ID here.
        /// </summary>
        public UInt16 FileId { get; set; }

        public override string ToString()
        {
            return Hid.ToString();
        }

    }
}
