/*
 * Models a device record laid out as the Hardware header, eight bytes of analog input settings, a
 * two-byte wiring format number, a two-byte offset, and up to two variable-length wiring blocks,
 * and wraps it as a data file. Load splits an existing Data array into AISettings and the two
 * WireSettings objects. SaveWireSettings rebuilds Data from them, sized by the overridden
 * DataLength. KA2File calls SaveWireSettings on every FileData read, so edits to the settings
 * objects appear in the payload without a separate save.
 */
using System;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public class KA2 : Hardware
    {
        /// <summary>
        /// Format number written into the wiring header on save; it is separate from Version, which
        /// the file wrapper reports as the file version.
        /// </summary>
        private const ushort wires_version = 1;

        public const ushort Version = 2;
        
        private AISettings m_AISettings;

        private WireSettings m_WireSetting1;
        private WireSettings m_WireSetting2;
        
        /// <summary>
        /// The 12 given to GetDataLen is the fixed part of the payload: 8 bytes of input settings,
        /// 2 for the wiring format and 2 for the offset, with no wiring blocks yet.
        /// </summary>
        public KA2(int line)
            : base(HARDWARETYPE.HT_KA2, Hardware.GetDataLen(line, 12), line) 
        {
            this.AISettings = new AISettings();
        }
        public KA2(byte[] data, ushort handler)
            : base(data, handler)
        {
            Load();
        }

        protected override void SetDefaultProperties(int line)
        {
            base.SetDefaultProperties(line);

            this.AISettings = new AISettings();

            this.WireSetting1 = new WireSettings();
            this.WireSetting2 = new WireSettings();
        }

        public override HARDWARETYPE HWType
        {
            get { return HARDWARETYPE.HT_KA2; }
        }

        /// <summary>
        /// Parses Data front to back and stops at the first section the array does not reach, so
        /// after the byte constructor the later properties stay null. The offset word is an
        /// absolute index into Data where WireSetting2 begins, or 0 when there is none.
        /// WireSetting1 takes everything between the fixed part and that point. Example with header
        /// size H, Data length H+28 and offset H+22: WireSetting2 gets the last 6 bytes and
        /// WireSetting1 gets the 10 bytes from H+12.
        /// </summary>
        private void Load()
        {
            int offset = 0;
            byte[] dataRaw = new byte[HeaderSize];

            System.Array.Copy(this.Data, offset, dataRaw, 0, dataRaw.Length);
            offset += dataRaw.Length;

            if (this.Data.Length <= offset)
                return;

            dataRaw = new byte[8];
            System.Array.Copy(this.Data, offset, dataRaw, 0, dataRaw.Length);
            this.AISettings = new AISettings(dataRaw);
            offset += dataRaw.Length;

            if (this.Data.Length <= offset)
                return;

            // Both header words use BitConverter's host byte order, the same order
            // SaveWireSettings writes them in.
            UInt16 wiresVersion = BitConverter.ToUInt16(this.Data, offset);
            offset += 2;

            UInt16 wiresOffset1 = BitConverter.ToUInt16(this.Data, offset);
            offset += 2;

            if (this.Data.Length <= offset)
                return;

            if (wiresOffset1 != 0)
            {
                dataRaw = new byte[this.Data.Length - wiresOffset1];
                System.Array.Copy(this.Data, wiresOffset1, dataRaw, 0, dataRaw.Length);
                this.WireSetting2 = new WireSettings(dataRaw);
            }
            else
                dataRaw = new byte[0];

            // If WireSetting2 was absent, dataRaw is empty at this point, so WireSetting1 runs to
            // the end of Data.
            dataRaw = new byte[this.Data.Length - offset - dataRaw.Length];
            System.Array.Copy(this.Data, offset, dataRaw, 0, dataRaw.Length);
            this.WireSetting1 = new WireSettings(dataRaw);
            offset += dataRaw.Length;
        }

        /// <summary>
        /// Builds a new array: the header copied from the old Data, the 8 AISettings bytes,
        /// wires_version, the offset word, then WireSetting1 and WireSetting2 back to back. The
        /// offset slot is reserved first and filled in once the length of WireSetting1 is known; it
        /// stays 0 unless WireSetting2 has data. With H header bytes and a 10-byte WireSetting1,
        /// the offset written is H+12+10 = H+22, exactly where Load looks. AISettings must not be
        /// null here.
        /// </summary>
        public void SaveWireSettings()
        {
            byte[] newData = new byte[this.DataLength];
            int offset = 0;

            System.Array.Copy(this.Data, 0, newData, offset, this.HeaderSize);
            offset += this.HeaderSize;

            System.Array.Copy(this.AISettings.Data, 0, newData, offset, 8);
            offset += 8;

            BitConverter.GetBytes(wires_version).CopyTo(newData, offset);
            offset += 2;
            offset += 2;

            UInt16 wiresOffset1 = 0;
            if (this.WireSetting2 != null && this.WireSetting2.Data != null)
                wiresOffset1 = (UInt16)(offset + 
                    (WireSetting1 != null ? WireSetting1.Data.Length : 0)
                    );
            BitConverter.GetBytes(wiresOffset1).CopyTo(newData, offset - 2);

            if (this.WireSetting1 != null && this.WireSetting1.Data != null)
            {
                System.Array.Copy(this.WireSetting1.Data, 0, newData, offset, this.WireSetting1.Data.Length);
                offset += this.WireSetting1.Data.Length;
            }
            if (this.WireSetting2 != null && this.WireSetting2.Data != null)
            {
                System.Array.Copy(this.WireSetting2.Data, 0, newData, offset, this.WireSetting2.Data.Length);
                offset += this.WireSetting2.Data.Length;
            }

            this.Data = newData;
        }

        /// <summary>
        /// Size of the buffer that SaveWireSettings allocates; a wiring block without data counts
        /// as 0 bytes, matching the copy steps that skip it.
        /// </summary>
        protected override int DataLength
        {
            get
            {
                int length = 8 + // Настройки входов AI1-AI4
                             2 + //версия проводов
                             2 + //смещение проводов1
                             (this.WireSetting1 != null && this.WireSetting1.Data != null ? this.WireSetting1.Data.Length : 0) +
                             (this.WireSetting2 != null && this.WireSetting2.Data != null ? this.WireSetting2.Data.Length : 0);
                
                return length + this.HeaderSize;
            }
        }

        public AISettings AISettings
        {
            get { return m_AISettings; }
            set { m_AISettings = value; }
        }

        public WireSettings WireSetting1
        {
            get { return m_WireSetting1; }
            set { m_WireSetting1 = value; }
        }
        public WireSettings WireSetting2
        {
            get { return m_WireSetting2; }
            set { m_WireSetting2 = value; }
        }
    }

    class KA2File : AbstractFile
    {
        private FILEIDS m_FileID;
        private ushort m_FileDataSize;

        public override FILETYPE FileType
        {
            get
            {
                return FILETYPE.FILE_TYPE_DATA;
            }
            set
            {
            }
        }

        public override ushort FileVersion
        {
            get
            {
                return KA2.Version;
            }
            set
            {
            }
        }

        public override FILEIDS FileID
        {
            get
            {
                return this.m_FileID;
            }
            set
            {
                this.m_FileID = value;
            }
        }

        public override ushort FileHID
        {
            get
            {
                return this.KA2.HandlerID;
            }
            set
            {
            }
        }

        public override ushort FileDataSize
        {
            get
            {
                return this.m_FileDataSize;
            }
            set
            {
                this.m_FileDataSize = value;
            }
        }

        public override byte[] FileData
        {
            get
            {
                // Serializes the current settings objects into KA2.Data before returning it, so
                // this getter changes the wrapped hardware's Data.
                this.KA2.SaveWireSettings();

                return this.AddString(this.KA2.Data, KA2.NameEditable, KA2.WithoutSnid);
            }
            set
            {
                this.KA2 = new KA2(value, 20480);
            }
        }

        public override string Description
        {
            get
            {
                return this.KA2.ID.ToString();
            }
        }

        public KA2File(KA2 ka2)
        {
            this.KA2 = ka2;
        }

        public KA2File(byte[] data)
        {
           RubiconLink.GetFileHeader(this, data);
        }

        public KA2 KA2 { get; private set; }
    }
}
