/*
 * Represents a TCO that links to a script output, stored as 12 bytes of data. For versions below 4
 * the link's identity is read as an SNID from the start of Data, and otherwise as an NDID. When no
 * name is given, the name is taken from the ToString of a Script built from the link's ID. Bytes
 * 8..11 of Data are exposed as AdditionParams.
 */
using System;
using System.Collections.Generic;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public class ScriptLink : TCO
    {
        public const int DATALENGTH = 12;

        public ScriptLink(ushort version, ushort scriptFullID, uint deviceID, string name = "")
            : base(version, TCO.TCOTYPE.TCO_SCRIPT)
        {
            ID = scriptFullID;

            // The device number is applied only for versions below 4; from version 4 on, ND is set
            // to 0 and deviceID is ignored.
            if (version < 4)
            {
                ObjSNID.SerialNumber = deviceID;
            }
            else
            {
                ObjNDID.ND = 0;
            }

            if (!string.IsNullOrEmpty(name))
            {
                m_Name = name;
            }
            else
            {
                Script script = new Script(scriptFullID);
                m_Name = script.ToString();
            }
        }

        public ScriptLink(ushort version, byte[] data, string name = "")
            : base(version, data)
        {
            if (version < 4)
            {
                // Re-reads the identity from the first bytes of the data passed to the base
                // constructor.
                ObjSNID = new ConfigObject.SNID(Data, 0);
            }
            else
            {
                ObjNDID = new ConfigObject.NDID(Data, 0);
            }

            if (!string.IsNullOrEmpty(name))
            {
                m_Name = name;
            }
            else
            {
                Script script = new Script(ID);
                m_Name = script.ToString();
            }
        }

        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();

            // The object identity is rebuilt from Data, and the use case switches to its V4
            // variant from version 4 on.
            if (Version < 4)
            {
                ObjSNID = new ConfigObject.SNID(Data, 0);
                Usecase = Usecase.ID_USECASE_OUTPUT;
            }
            else
            {
                ObjNDID = new ConfigObject.NDID(Data, 0);
                Usecase = Usecase.ID_USECASE_OUTPUT_V4;
            }
        }

        protected override int DataLength
        {
            get
            {
                return DATALENGTH;
            }
        }

        public override List<Usecase> AllowUseCases
        {
            get
            {
                // A script link allows only its own current use case.
                return new List<Usecase> { this.Usecase };
            }
        }

        public override string ToString()
        {
            return m_Name;
        }

        public override string GetFirstName()
        {
            return ToString();
        }

        public override TCOTYPE TCOType
        {
            get
            {
                return TCOTYPE.TCO_SCRIPT;
            }
            set
            {
                base.TCOType = value;
            }
        }

        public byte[] AdditionParams 
        { 
            get
            {
                // Always returns 4 bytes, all zero when Data is shorter than 12 bytes.
                byte[] addParams = new byte[4];
                if (Data.Length > 11)
                {
                    Array.Copy(Data, 8, addParams, 0, 4);
                }

                return addParams;
            }
            set
            {
                // The assignment is ignored unless Data has at least 12 bytes and the value at
                // least 4; only the first 4 bytes of the value are copied.
                if (Data.Length > 11 && value.Length > 3)
                {
                    Array.Copy(value, 0, Data, 8, 4);
                }
            }
        }
    }
}
