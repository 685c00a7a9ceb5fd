/*
 * Holds a PPK record identified by a firmware base version, with handler 0, a hardware ID of type
 * HT_PPK and number 0, two wiring settings and a periphery configuration.
 */
using System;

namespace RubiconSrv.Data
{
    public class PPK : Hardware
    {
        private WireSettings m_WireSetting1;
        private WireSettings m_WireSetting2;

        private PeripheryConf m_PeripheryConf;

        /// <summary>
        /// Chains to the parameterless base constructor, then sets the version, handler 0 and the
        /// ID itself.
        /// </summary>
        public PPK(Links.RubiconLink.FirmwareVersion.HW_BASE_VERSION version)
        {
            this.Version = version;
            this.HandlerID = 0;
            this.ID = new HardwareID(HARDWARETYPE.HT_PPK, 0);
        }
        public PPK(byte[] data)
            : base(data, 0)
        {
            this.HandlerID = 0;
        }

        /// <summary>
        /// Assigns the ID and two empty wiring settings; PeripheryConf is left unassigned here.
        /// </summary>
        protected override void SetDefaultProperties()
        {
            this.ID = new HardwareID(HARDWARETYPE.HT_PPK, 0);

            this.m_WireSetting1 = new WireSettings();
            this.m_WireSetting2 = new WireSettings();
        }

        public WireSettings WireSetting1
        {
            get { return this.m_WireSetting1; }
            set { this.m_WireSetting1 = value; }
        }
        public WireSettings WireSetting2
        {
            get { return this.m_WireSetting2; }
            set { this.m_WireSetting2 = value; }
        }

        public PeripheryConf PeripheryConf
        {
            get { return m_PeripheryConf; }
            set { m_PeripheryConf = value; }
        }

        public Links.RubiconLink.FirmwareVersion.HW_BASE_VERSION Version { get; set; }
    }
}
