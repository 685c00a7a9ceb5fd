/*
 * Packs a list of UserDB records into the user database file body and unpacks it again. The body
 * is a 4-byte count followed by 52-byte records back to back. The getters fix the file type, ID
 * and HID, while the version and data size are stored as set.
 */
using System;
using System.Collections.Generic;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Файл базы пользователей 0x1040: [количество u32][записи UserDB]
    /// </summary>
    public class UserDBFile : AbstractFile
    {
        private FILETYPE m_FileType;
        private ushort m_FileHID;
        private ushort m_FileDataSize;
        private ushort m_FileVersion = 1;

        public UserDBFile(List<UserDB> users)
        {
            Users = users;
        }

        public UserDBFile(byte[] data)
        {
            RubiconLink.GetFileHeader(this, data);
        }

        public List<UserDB> Users { get; private set; }

        public override FILETYPE FileType
        {
            get { return FILETYPE.FILE_TYPE_BIN; }
            set { m_FileType = value; }
        }

        public override FILEIDS FileID
        {
            get { return FILEIDS.ID_USERDB_FILE; }
            set { }
        }

        public override ushort FileHID
        {
            get { return 0xFFFF; }
            set { m_FileHID = value; }
        }

        public override ushort FileVersion
        {
            get { return m_FileVersion; }
            set { m_FileVersion = value; }
        }

        public override ushort FileDataSize
        {
            get { return m_FileDataSize; }
            set { m_FileDataSize = value; }
        }

        public override byte[] FileData
        {
            get
            {
                // For example, two users give 4 + 2 * 52 = 108 bytes; the count is written as an
                // int in BitConverter byte order.
                byte[] res = new byte[sizeof(int) + Users.Count * UserDB.DATALENGTH];
                BitConverter.GetBytes(Users.Count).CopyTo(res, 0);
                for (int i = 0; i < Users.Count; i++)
                    Array.Copy(Users[i].Data, 0, res, sizeof(int) + i * UserDB.DATALENGTH, UserDB.DATALENGTH);
                return res;
            }
            set
            {
                Users = new List<UserDB>();
                // The count prefix is skipped and not checked. Records are read while a whole 52
                // bytes remain, so a trailing partial record is dropped.
                for (int i = sizeof(int); i + UserDB.DATALENGTH <= value.Length; i += UserDB.DATALENGTH)
                {
                    byte[] user = new byte[UserDB.DATALENGTH];
                    // Each record is copied into its own fresh array before a UserDB is built from
                    // it.
                    Array.Copy(value, i, user, 0, user.Length);
                    Users.Add(new UserDB(user));
                }
            }
        }

        public override string Description
        {
            get { return "База пользователей"; }
        }
    }
}
