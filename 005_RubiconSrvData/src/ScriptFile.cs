/*
 * Adapts a Script to the AbstractFile interface so it can be handled as a binary file. FileData
 * links the two: reading it serializes the script through SaveData, and assigning it replaces the
 * script's bytes and parses them with LoadData. The file ID follows the script ID through the
 * 0x3000 tag.
 */
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public class ScriptFile : AbstractFile
    {
        FILEIDS m_FileID;
        Script m_Script;
        ushort m_FileDataSize;
        public Script Script
        {
            get
            {
                return m_Script;
            }
        }
        /// <summary>
        /// Starts at 1 and changes only through the FileVersion setter.
        /// </summary>
        ushort m_FileVersion = 1;

        /// <summary>Конструктор для сохранения скрипта на сервере.</summary>
        /// <param name="script">Скрипт для сохранения</param>
        public ScriptFile(Script script)
        {
            m_Script = script;
        }

        /// <summary>Конструктор для сохранения скрипта на приборе.</summary>
        /// <param name="data">Файл скрипта</param>
        public ScriptFile(byte[] data)
        {
            // Starts from a script with ID 1, then passes this instance and the bytes to
            // RubiconLink.GetFileHeader.
            m_Script = new Script(1);
            RubiconLink.GetFileHeader(this, data);
        }

        public override FILETYPE FileType
        {
            get
            {
                // Данные для настройки скрипта
                return FILETYPE.FILE_TYPE_BIN;
            }
            set
            {
            }
        }

        public override ushort FileVersion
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
        /// The getter recomputes the value from the script on every read, overwriting the stored
        /// field. The setter keeps only the low 8 bits as the script ID, so 0x3007 sets ID 7.
        /// </summary>
        public override FILEIDS FileID
        {
            get
            {
                m_FileID = (FILEIDS)m_Script.FileID;
                return m_FileID;
            }
            set
            {
                m_FileID = value;
                m_Script.ID = (byte)(ushort)m_FileID;
            }
        }

        /// <summary>
        /// Fixed at 0xFFFF; assignments are ignored, as they are for FileType.
        /// </summary>
        public override ushort FileHID
        {
            get
            {
                return 0xFFFF;
            }
            set
            {
            }
        }

        public override ushort FileDataSize
        {
            get
            {
                return m_FileDataSize;
            }
            set
            {
                m_FileDataSize = value;
            }
        }

        /// <summary>
        /// Reading serializes first, so the returned bytes reflect the current Name and
        /// Instructions.
        /// </summary>
        public override byte[] FileData
        {
            get
            {
                m_Script.SaveData();
                return m_Script.Data;
            }
            set
            {
                m_Script.Data = value;
                m_Script.LoadData();
            }
        }

        public override string Description
        {
            get
            {
                return m_Script.ToString();
            }
        }

    }
}
