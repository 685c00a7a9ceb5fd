/*
 * Maps the RS-485 device table: an 8-byte header (Speed at 0, device count at 2, TimeOut at 4, a
 * reserved word at 6) followed by one 4-byte hardware ID per device. GetDevicesByData parses the
 * buffer into the Devices list, and SetDataByDevices rebuilds the buffer from that list.
 * m_HardwareCount drives DataLength, so it must be updated before a new buffer is sized.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RubiconSrv.Data
{
    [Serializable]
    public class RS485Settings : ConfigObject
    {
        private UInt16 m_HardwareCount;
        private UInt16 m_Res;

        public RS485Settings(UInt16 hardwareCount)
        {
            // This writes the count into bytes 2-3 but creates no Devices list or device entries.
            HardwareCount = hardwareCount;
        }

        public RS485Settings(UInt16 speed, List<Hardware> hardwares)
        {
            Speed = speed;
            // The caller's list is adopted itself, so the PC entry that SetDataByDevices may
            // append also shows up in that list.
            Devices = hardwares;
            SetDataByDevices();
        }

        public RS485Settings(byte[] data)
            : base(data)
        {
            GetDevicesByData();
        }

        /// <summary>
        /// Leaves Devices as it is when Data is null. Reads the count at offset 2 and cuts one
        /// 4-byte slice per device from offset 8; e.g. a count of 2 reads bytes 8-11 and 12-15.
        /// Entries typed HT_KA2 are rebuilt as KA2. m_HardwareCount is not updated here.
        /// </summary>
        public void GetDevicesByData() //Всегда берутся из PPK (ID не выставляется, хотя ID шаблон выставлен)
        {
            if (Data == null) return;
            Devices = new List<Hardware>();
            UInt16 devCount = BitConverter.ToUInt16(Data, 2);
            int startIndex = 8;
            for (UInt16 i = 0; i < devCount; i++)
            {
                byte[] data = new byte[4];
                Array.Copy(Data, startIndex + i * 4, data, 0, data.Length);
                Hardware hard = new Hardware(data, 0x5000);
                if (hard.ID.HardwareType == HARDWARETYPE.HT_KA2)
                {
                    hard = new KA2(data, 0x5000);
                }
                Devices.Add(hard);
            }
        }

        protected override CONFIGTYPE ConfigType { get { return CONFIGTYPE.CONFIGTYPE_PPK; } }

        protected override void SetDefaultProperties()
        {
            Devices = new List<Hardware>();
            Speed = 19200;
            TimeOut = 100;
        }

        private void Devices_ListChanged()
        {
            HardwareCount = (ushort)Devices.Count;
            SetDataByDevices();
        }

        /// <summary>
        /// Makes sure a PC entry with serial 0 exists, appending one if it is missing, then
        /// rebuilds Data. The count and reserved word are written into the old buffer first, so the
        /// 8-byte header copy carries them. For example, three devices give a 20-byte buffer with
        /// IDs at offsets 8, 12 and 16.
        /// </summary>
        public void SetDataByDevices()
        {
            if (Devices == null) Devices = new List<Hardware>();
            bool found = false;
            foreach (Hardware hd in Devices)
            {
                if (hd.ID.HardwareType == HARDWARETYPE.HT_PC && hd.SerialNumber == 0)
                {
                    found = true;
                    break;
                }
            }
            if (!found) Devices.Add(new Hardware() {ID = new HardwareID(HARDWARETYPE.HT_PC, 0)});

            // This must precede the DataLength read below, which sizes the new buffer from this
            // count.
            m_HardwareCount = (ushort)Devices.Count;
            {
                byte[] newData = new byte[DataLength];
                // Rewrites bytes 6-7 from m_Res, which is set only through Res.
                Res = this.m_Res;
                this.HardwareCount = (ushort)Devices.Count;

                int headerlength = 8;
                int i = 0;
                Array.Copy(Data, 0, newData, 0, headerlength);
                foreach (Hardware hd in Devices)
                {
                    Array.Copy(hd.ID.Data, 0, newData, headerlength + i * 4, 4);
                    i++;
                }
                this.Data = newData;
            }
        }

        protected override int DataLength
        {
            // The length is 8 header bytes plus 4 per device.
            get { return 8 + m_HardwareCount * 4; }
        }

        [System.ComponentModel.DisplayName("Скорость (бод)")]
        public UInt16 Speed
        {
            get
            {
                return BitConverter.ToUInt16(Data, 0);
            }
            set
            {
                BitConverter.GetBytes(value).CopyTo(Data, 0);
            }
        }

        [System.ComponentModel.DisplayName("Таймаут ответа (мс)")]
        public UInt16 TimeOut
        {
            get
            {
                return BitConverter.ToUInt16(Data, 4);
            }
            set
            {
                BitConverter.GetBytes(value).CopyTo(Data, 4);
            }
        }

        private UInt16 Res
        {
            get
            {
                return BitConverter.ToUInt16(Data, 6);
            }
            set
            {
                this.m_Res = value;
                BitConverter.GetBytes(value).CopyTo(Data, 6);
            }
        }

        
        private UInt16 HardwareCount
        {
            get { return this.m_HardwareCount; }
            set
            {
                this.m_HardwareCount = value;
                BitConverter.GetBytes(value).CopyTo(Data, 2);
            }
        }

        [System.ComponentModel.Browsable(false)]
        public List<Hardware> Devices { get; private set; } //Устройства на линии
    }
}
