/*
 * Maps an 8-byte record onto two typed settings: byte 0 holds the topology code and byte 1 the
 * power mode, both read and written in place on the Data buffer inherited from ConfigObject.
 * SetDefaultProperties runs the base defaults first and then fills both bytes. The File* members
 * report the same fixed header values as AISettingsFile.
 */
using System;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    [Serializable]
    public class AISettings : ConfigObject
    {
        /// <summary>
        /// Each named power mode sets a different single bit of the byte, from 0x01 up to 0x80.
        /// </summary>
        public enum BUSTER : byte
        {
            AI_POWER_AUTO = 0x01,
            AI_POWER_AUTO40MA = 0x02,
            AI_POWER_AUTO100MA = 0x04,
            AI_POWER_20V40MA = 0x08,
            AI_POWER_20V100MA = 0x10,
            AI_POWER_40V40MA = 0x20,
            AI_POWER_40V100MA = 0x40,
            AI_POWER_40VAUTO = 0x80,
        };

        /// <summary>
        /// The codes with bit 7 set (0x80, 0x81) pair with the ring and two-ray codes 0x00 and
        /// 0x01.
        /// </summary>
        public enum TOPOLOGY : byte
        {
            AI_TOPOLOGY_RING = 0x00,
            AI_TOPOLOGY_2RAYS = 0x01,
            AI_TOPOLOGY_RING_CURRENT = 0x80,
            AI_TOPOLOGY_2RAYS_CURRENT = 0x81,
            AI_TOPOLOGY_OFF = 0x02,
            AI_TOPOLOGY_PLUS = 0x03,
            AI_TOPOLOGY_2RAYS_STOP = 0x04,
        };

        public const int DATALENGTH = 8; //v2

        byte rzrv1;
        byte rzrv2;
        byte rzrv3;
        byte rzrv4;
        byte rzrv5;
        byte rzrv6;

        public AISettings()
            : base() { }

        public AISettings(byte[] data)
            : base(data)
        { }

        protected override CONFIGTYPE ConfigType { get { return CONFIGTYPE.CONFIGTYPE_PPK; } }

        protected override int DataLength
        {
            get { return DATALENGTH; }
        }

        public TOPOLOGY Topology
        {
            // The cast does no range check, so a byte with no named member comes back as an
            // unnamed TOPOLOGY value.
            get { return (TOPOLOGY)Data[0]; }
            set
            {
                Data[0] = (byte)value;
            }
        }

        public BUSTER Buster_mode
        {
            get { return (BUSTER)Data[1]; }
            set
            {
                Data[1] = (byte)value;
            }
        }        

        /// <summary>
        /// After the base defaults, byte 0 becomes 0x00 (ring) and byte 1 becomes 0x08 (20V40MA).
        /// </summary>
        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();
            this.Topology = TOPOLOGY.AI_TOPOLOGY_RING;
            this.Buster_mode = BUSTER.AI_POWER_20V40MA;
        }

        FILETYPE m_FileType;
        ushort m_FileID;//User define ID (not used)
        ushort m_FileHID;//Must be set as 0xFFFF
        ushort m_FileDataSize;//Original Config Data Size

        /// <summary>
        /// FileType, FileID and FileHID return fixed values from their getters; assigned values are
        /// kept in the private fields only.
        /// </summary>
        public FILETYPE FileType
        {
            get { return FILETYPE.FILE_TYPE_BIN; }
            set { this.m_FileType = value; }
        }
        public FILEIDS FileID
        {
            get { return FILEIDS.ID_AI_CONF; }
            set { this.m_FileID = (ushort)value; }
        }
        public ushort FileHID
        {
            get { return 0xFFFF; }
            set { this.m_FileHID = value; }
        }
        public byte[] FileData
        {
            get { return this.Data; }
            set { this.Data = value; }
        }
        public ushort FileDataSize
        {
            get { return m_FileDataSize; }
            set { m_FileDataSize = value; }
        }
    }
}
