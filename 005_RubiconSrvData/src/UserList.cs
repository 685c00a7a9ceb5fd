/*
 * Serialises a list of User records as a file: a 4-byte int count followed by one 8-byte record
 * per user. Reading goes through RubiconLink.GetFileHeader, after which the raw payload is
 * expected in m_FileData, which only the FileData setter assigns. GetUsers then cuts that payload
 * into records by its length, not by the stored count. Reading FileData builds the payload anew
 * from Users each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    class UserList : AbstractFile
    {
        private FILETYPE m_FileType;
        private byte[] m_FileData;
        private ushort m_FileID;
        private ushort m_FileHID;
        private ushort m_FileDataSize;
        private ushort m_FileVersion;

        public UserList(List<User> users)
        {
            Users = users;
        }

        public UserList(byte[] data)
        {
            Users = GetUsers(data);
        }

        private List<User> GetUsers(byte[] fileData)
        {
            List<User> users = new List<User>();
            RubiconLink.GetFileHeader(this, fileData);
            byte[] data = m_FileData;
            // A null payload or one under 4 bytes gives an empty list.
            if (data == null || data.Length < 4) return users;
            // Records start after the 4-byte count and are taken until the payload ends; a 20-byte
            // payload gives users at offsets 4 and 12. A trailing piece shorter than 8 bytes makes
            // the inner copy index past the end and throw.
            for(int i = sizeof(int); i < data.Length; i += User.DATALENGTH)
            {
                byte[] userData = new byte[User.DATALENGTH];
                for (int j = 0; j < User.DATALENGTH; j++)
                {
                    userData[j] = data[i + j];
                }
                users.Add(new User(userData));
            }
            return users;
        }

        public List<User> Users
        {
            get;
            private set;
        }

        #region AbstractFile

        public override FILETYPE FileType
        {
            get { return FILETYPE.FILE_TYPE_BIN; }
            set { m_FileType = value; }
        }

        public override FILEIDS FileID
        {
            get { return FILEIDS.ID_LIST_OF_USERS; }
            set { m_FileID = (ushort)value; }
        }

        public override ushort FileHID
        {
            get { return 0xFFFF; }
            set { m_FileHID = value; }
        }

        /// <summary>
        /// Reading serialises Users; writing only stores raw bytes for GetUsers and leaves Users
        /// unchanged.
        /// </summary>
        public override byte[] FileData
        {
            get { return GetData(); }
            set { m_FileData = value; }
        }

        public override ushort FileVersion
        {
            get { return m_FileVersion; }
            set { m_FileVersion = value; }
        }

        private byte[] GetData()
        {
            // Three users give 3 × 8 + 4 = 28 bytes, with 3 written as a 4-byte int at offset 0.
            byte[] usersListData = new byte[Users.Count * (User.DATALENGTH) + sizeof(int)];
            BitConverter.GetBytes((int)Users.Count).CopyTo(usersListData, 0);
            int i = sizeof(int);
            foreach (User user in Users)
            {
                user.Data.CopyTo(usersListData, i);
                i += User.DATALENGTH;
            }
            return usersListData;
        }

        public override ushort FileDataSize
        {
            get { return m_FileDataSize; }
            set { m_FileDataSize = value; }
        }

        public override string Description
        {
            get { return "Список пользователей"; }
        }
        #endregion
    }
}
