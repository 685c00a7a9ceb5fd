/*
 * Represents the configuration file of one hardware unit. RubiconLink.GetFileHeader fills the
 * header fields. When FileData is assigned, its bytes are split into a hardware id, a payload and
 * an optional name, and the hardware type chooses which Hardware subclass to build. Once Hardware
 * exists, FileID and FileData read through to it.
 */
using System;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public class HardwareFile : AbstractFile
    {
        /// <summary>
        /// Handler ranges are 0x5000-0x5fff, and 0x8000-0x8fff in the V4 form. FirstIndex also
        /// selects the short layout in the FileData setter.
        /// </summary>
        public new const UInt16 FirstIndex = 0x5000;
        public new const UInt16 LastIndex = 0x5fff;
        public new const UInt16 FirstIndexV4 = 0x8000;
        public new const UInt16 LastIndexV4 = 0x8fff;

        private FILETYPE m_FileType;
        private UInt16 m_FileVersion;
        private FILEIDS m_FileID;
        private UInt16 m_FileHID;
        private UInt16 m_FileDataSize;


        public override FILETYPE FileType
        {
            get
            {
                return m_FileType;
            }
            set
            {
                m_FileType = value;
            }
        }

        public override UInt16 FileVersion
        {
            get
            {
                return m_FileVersion;
            }
            set
            {
                m_FileVersion = value;
            }
        }

        /// <summary>
        /// Reads the Hardware's id when one is loaded and nonzero, otherwise the local field.
        /// Writes go to the Hardware when present, so m_FileID changes only before FileData is
        /// assigned.
        /// </summary>
        public override FILEIDS FileID { get { return this.Hardware != null && this.Hardware.FileID != 0 ? (FILEIDS)this.Hardware.FileID : m_FileID; } set { if (this.Hardware == null) m_FileID = value; else this.Hardware.FileID = (UInt16)value; } }

        public override UInt16 FileHID
        {
            get { return m_FileHID; }
            set { m_FileHID = value; }
        }

        public override UInt16 FileDataSize
        {
            get { return m_FileDataSize; }
            set { m_FileDataSize = value; }
        }

        /// <summary>
        /// Returns the loaded Hardware's bytes, or null before any accepted FileData assignment.
        /// </summary>
        public override Byte[] FileData { 
            get
            {
                if (this.Hardware != null)
                    return this.Hardware.Data;
                else
                    return null;
            }
            set
            {
                // Fewer than four bytes cannot hold a hardware id, so the assignment is ignored
                // and the previous Hardware stays.
                if (value == null || value.Length < 4)
                    return;

                Byte[] data = new byte[4];
                Byte[] fullData = value;
                string name = "";
                
                // FileHID must already be set because it picks the layout. At 0x5000 the id is the
                // first four bytes and the whole array is the payload.
                if (this.FileHID == HardwareFile.FirstIndex)
                    Array.Copy(value, data, 4);
                else
                {
                    // Other handlers need at least 12 bytes: a length at 4-7 and the id at 8-11.
                    if (value.Length < 12)
                        return;

                    Array.Copy(value, 8, data, 0, 4);

                    int al = (int)BitConverter.ToUInt32(value, 4);

                    // A length above 8 that leaves at least two more bytes marks a named file: the
                    // first al bytes are the payload and the name is read from offset al. With 100
                    // bytes and al = 80, bytes 0-79 go to the Hardware and the name starts at 80.
                    // Otherwise the whole array is the payload and the name is empty.
                    if (al > 8 && al + 2 < value.Length)
                    {
                        fullData = new byte[al];
                        Array.Copy(value, fullData, fullData.Length);
                        name = RubiconConfigObject.GetNillTerminatedString(value, al);
                    }
                }

                // HID is replaced before the type check, so an unrecognised type leaves the new
                // HID beside the previous Hardware.
                HID = new HardwareID(data);
                switch (HID.HardwareType)
                {
                    case HARDWARETYPE.HT_KA2:
                        Hardware = new KA2(fullData, FileHID); break;
                    case HARDWARETYPE.HT_KD2:
                        Hardware = new KD2(fullData, FileHID); break;
                    case HARDWARETYPE.HT_SKIU01:
                        Hardware = new SKIU01(fullData, FileHID); break;
                    case HARDWARETYPE.HT_SKIU02:
                        Hardware = new SKIU02(fullData, FileHID); break;
                    case HARDWARETYPE.HT_BISR:
                        Hardware = new BISR(fullData, FileHID); break;
                    case HARDWARETYPE.HT_BIS01:
                        Hardware = new BIS01(fullData, FileHID); break;
                    case HARDWARETYPE.HT_PUO3_DEVICE:
                        Hardware = new PU03(fullData, FileHID); break;
                    case HARDWARETYPE.HT_PUO3R_DEVICE:
                        Hardware = new PUO03r(fullData, FileHID); break;
                    case HARDWARETYPE.HT_PPD01_DEVICE:
                        Hardware = new PPD(fullData, FileHID); break;
                    case HARDWARETYPE.HT_SKSHS01_DEVICE:
                        Hardware = new SKSHS01(fullData, FileHID); break;
                    case HARDWARETYPE.HT_SKSHS02_DEVICE:
                        Hardware = new SKSHS02(fullData, FileHID); break;
                    case HARDWARETYPE.HT_SKSHS04_DEVICE:
                        Hardware = new SKSHS04(fullData, FileHID); break;
                    case HARDWARETYPE.HT_TI_DEVICE:
                        Hardware = new TI(fullData, FileHID); break;
                    case HARDWARETYPE.HT_RK_DEVICE:
                        Hardware = new RkLadoga(fullData, FileHID); break;
                    case HARDWARETYPE.HT_SKUP01_DEVICE:
                        Hardware = new SKUP(fullData, FileHID); break;
                    case HARDWARETYPE.HT_PPO01_DEVICE:
                        Hardware = new PPO(fullData, FileHID); break;
                    case HARDWARETYPE.HT_SKIU06:
                        Hardware = new SKIU06(fullData, FileHID); break;
                    case HARDWARETYPE.HT_SKSHS16_DEVICE:
                        Hardware = new SKSHS16(fullData, FileHID); break;
                    case HARDWARETYPE.HT_IBP_DEVICE:
                        Hardware = new IBP(fullData, FileHID); break;
                    default:
                        return;
                }

                // This runs after Hardware is replaced, so the FileID getter consults the new
                // object first and falls back to m_FileID when its id is 0.
                Hardware.FileID = (UInt16)this.FileID;
                Hardware.NameEditable = name;
            }
        }

        public override string Description
        {
            get
            {
                // FileID in lowercase hex, so 0x5a01 gives "5a01".
                return "Файл СУ " + ((UInt16)FileID).ToString("x");
            }
        }

        public HardwareID HID { get; private set; }

        public Hardware Hardware { get; private set; }

        /// <summary>
        /// Header parsing is delegated to RubiconLink.GetFileHeader with this instance as the
        /// target.
        /// </summary>
        public HardwareFile(byte[] data)
        {
            RubiconLink.GetFileHeader(this, data);
        }

    }
}
