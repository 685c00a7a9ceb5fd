/*
 * Holds the settings for one device: its identity, connection parameters, project and
 * packet-loading options, and per-version capacity limits. Setting Version rebuilds Stats with
 * each Min set to 0 and each Max taken from RubiconManager for that version, and forwards the
 * version to Rubicon when Rubicon is not null; SDCardPath is forwarded the same way. The
 * constructor always assigns Version, so Stats is never null after construction. Name falls back
 * to DefaultName, which is built from the version and SerialNumber.
 */
using RubiconSrv.Links;
using System;

namespace RubiconSrv.Data
{
    public class RubiconConfig : ConfigObject
    {
        private string m_SDCardPath;
        private string m_Name;
        private RubiconLink.FirmwareVersion.HW_BASE_VERSION m_Version;

        #region Свойства rub файла
        public uint SerialNumber { get; set; }
        public string SDCardPath 
        { 
            get
            {
                return m_SDCardPath;
            }
            set
            {
                m_SDCardPath = value;

                if (Rubicon != null)
                {
                    Rubicon.SDCardPath = value;
                }
            }
        }
        #endregion
        #region Свойства /ini файла

        public string Name
        {
            get
            {
                // A null or empty stored name yields DefaultName, so Name never returns an empty
                // string.
                return string.IsNullOrEmpty(m_Name) 
                    ? DefaultName 
                        : m_Name;
            }
            set
            {
                m_Name = value;
            }
        }
        public string DefaultName
        {
            get
            {
                // With no version known, the name is "ППК" followed by the serial number; serial 5
                // gives "ППК 5". Otherwise the version string and the serial number are joined
                // with a space.
                return this.Version == RubiconLink.FirmwareVersion.HW_BASE_VERSION.NONE
                    ? "ППК " + SerialNumber
                        : string.Format("{0} {1}", RubiconLink.FirmwareVersion.ConvertHwVersionToString(Version), SerialNumber);
            }
            // The setter discards any value, because the name is always derived.
            set { }
        }

        public string LastError { get; set; }
        public int PortNumber { get; set; }
        public int BoudRate { get; set; }
        public bool Active { get; set; }
        public RubiconLink.CONNECTIONKIND ConnType { get; set; }
        public RubiconLink.INTERNETCONNECTIONKIND IncomingType { get; set; }

        #endregion
        #region Config cfg, config drv
        public SNID IButtonReader { get; set; }
        public SNID WiegandReader { get; set; }

        public RubiconLink.FirmwareVersion.HW_BASE_VERSION Version
        {
            get {return m_Version;}
            set
            {
                m_Version = value;
                if (Rubicon != null)
                {
                    Rubicon.InitVersion = value;
                }

                // Stats is replaced as a whole, so every Value counter goes back to 0 whenever the
                // version changes.
                Stats = new Statistic(value);
                Stats.Cfg.Min = 0;
                Stats.Cfg.Max = RubiconManager.GetMaxCfgSize(value);
                
                Stats.Nets.Min = 0;
                Stats.Nets.Max = RubiconManager.GetMaxNetDeviceCount(value);
                
                Stats.KA2.Min = 0;
                Stats.KA2.Max = RubiconManager.GetMaxKa2DeviceCount(value);
                
                Stats.Area.Min = 0;
                Stats.Area.Max = RubiconManager.GetMaxAreaCount(value);
                
                Stats.File.Min = 0;
                Stats.File.Max = RubiconManager.GetMaxFileCount(value);
                
                Stats.Node.Min = 0;
                Stats.Node.Max = RubiconManager.GetMaxNodeCount(value);
                
                Stats.User.Min = 0;
                Stats.User.Max = RubiconManager.GetMaxUserCount(value);
            }
        }

        public Statistic Stats { get; private set; }
        #endregion
        #region Network
        public int HostPort { get; set; }
        public string HostName { get; set; }
        #endregion
        #region Проект
        public bool ProjectAreaEnableNumbers { get; set; }
        public bool ProjectCompareConfig { get; set; }
        public bool ProjectViewStatistic { get; set; }
        public bool ProjectViewAreaStatus { get; set; }
        public bool PacketWriteConfig { get; set; }
        //пакетная загрузка: файл пакета и его версия (0 - V3, 1 - V4), что загружать
        public string PacketFile { get; set; } = "";
        public int PacketFileSrcVar { get; set; }
        public bool PacketWriteConfigArea { get; set; }
        public int PacketWriteConfigAreaI { get; set; }
        public bool PacketWriteConfigAreaState { get; set; }
        public bool PacketWriteConfigClear { get; set; }
        public bool PacketWriteConfigUser { get; set; }
        //сравнение конфигурации: куда сохранять XML и JSON ("" - не сохранять), сообщать о сравнении
        public string ComparePath { get; set; } = "";
        public string JSONPath { get; set; } = "";
        public bool ProjectInfLog { get; set; }
        #endregion

        /// <summary>
        /// Assigning through the Version property, not the field, is what creates Stats and its
        /// limits.
        /// </summary>
        public RubiconConfig(RubiconLink.FirmwareVersion.HW_BASE_VERSION version = RubiconLink.FirmwareVersion.HW_BASE_VERSION.NONE)
        {
            Version = version;
        }

        protected override void SetDefaultProperties()
        {
            ConnType = RubiconLink.CONNECTIONKIND.CN_RS485;
            IncomingType = RubiconLink.INTERNETCONNECTIONKIND.ON;
            PortNumber = 1;
            BoudRate = 19200;
            SerialNumber = 1;
            // Goes through the property, so the path also reaches Rubicon when Rubicon is already
            // set. Version is not touched here.
            SDCardPath = "RubiconCfg";
            HostName = string.Empty;
        }

        /// <summary>
        /// Groups one Min/Max/Value triple per counted resource: configuration size, net devices,
        /// KA2 devices, areas, files, nodes and users.
        /// </summary>
        public class Statistic
        {
            public Statistic(RubiconLink.FirmwareVersion.HW_BASE_VERSION version)
            {
                Cfg = new CfgObject();
                Nets = new NetsObject();
                KA2 = new KA2Object();
                Area = new AreaObject();
                File = new FileObject();
                Node = new NodeObject();
                User = new UserObject();
                Version = version;
            }

            public RubiconLink.FirmwareVersion.HW_BASE_VERSION Version { get; private set; }
            public CfgObject Cfg { get; private set; }
            public NetsObject Nets { get; private set; }
            public KA2Object KA2 { get; private set; }
            public AreaObject Area { get; private set; }
            public FileObject File { get; private set; }
            public NodeObject Node { get; private set; }
            public UserObject User { get; private set; }
        }

        /// <summary>
        /// Only Min and Max are filled by the Version setter; callers fill Value.
        /// </summary>
        public abstract class MaxMinObject
        {
            public double Value { get; set; }
            public double Min { get; set; }
            public double Max { get; set; }
        }

        /// <summary>
        /// The subclasses add no members and differ only in type.
        /// </summary>
        public class CfgObject : MaxMinObject
        {
        }

        public class NetsObject : MaxMinObject
        {
        }

        public class KA2Object : MaxMinObject
        {
        }

        public class AreaObject : MaxMinObject
        {
        }

        public class FileObject : MaxMinObject
        {
        }

        public class NodeObject : MaxMinObject
        {
        }

        public class UserObject : MaxMinObject
        {
        }
    }
}
