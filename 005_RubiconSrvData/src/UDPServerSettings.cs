/*
 * Server settings in a 12-byte buffer where only the first two bytes, the port, are mapped. The
 * enabled state is encoded by the port alone: IsUdpEnabled is true for any nonzero port. Setting
 * it writes DEFAULT_PORT or 0, so setting it to true replaces a custom port. Defaults leave the
 * server disabled.
 */
using System;
using System.Text;

namespace RubiconSrv.Data
{
    public class UDPServerSettings : ConfigObject
    {
        #region Constants
        public const Int32 DATALENGTH = 12;
        public const UInt16 DEFAULT_PORT = 2001;
        public const String DESCRIPTION = "Сервер Состояний позволяет другим устройствам узнавать статусы областей этого прибора через Ethernet/Internet";
        #endregion

        #region Constructors
        public UDPServerSettings()
        {
        }

        public UDPServerSettings(Byte[] data)
            : base(data)
        {
        }
        #endregion

        #region Properties and Overrides
        protected override Int32 DataLength
        {
            get { return DATALENGTH; }
        }

        protected override void SetDefaultProperties()
        {
            IsUdpEnabled = false;
        }

        public Boolean IsUdpEnabled
        {
            get { return Port != 0; }

            set
            {
                if (value)
                    Port = DEFAULT_PORT;
                else
                    Port = 0;
            }
        }

        public UInt16 Port
        {
            get { return BitConverter.ToUInt16(this.Data, 0); }
            set { CopyArray(BitConverter.GetBytes(value), this.Data, 0, 0); }
        }

        public String Description
        {
            get { return DESCRIPTION; }
        }
        #endregion
    }
}
