/*
 * Represents a TCO that links to an Area. For versions below 4, Data is built fresh on each read
 * from the area's 6-byte SNID plus its use case, padded to 12 bytes. From version 4 on, Data is
 * the stored base buffer, and setting an area that is WithoutSnid copies that area's NDID into the
 * buffer's first 4 bytes. ToString prefers an explicit name and otherwise shows the area name,
 * adding LastName when the link carries a nonzero device identity.
 */
using RubiconSrv.Links;
using System.Collections.Generic;
using System;

namespace RubiconSrv.Data
{
    public class AreaLink : TCO
    {
        private Area m_Area = null;
        /// <summary>
        /// Every link record is 12 bytes long.
        /// </summary>
        public static readonly int DATALENGTH = 12;
        
        public AreaLink(ushort version)
            : base(version)
        {
        }

        public AreaLink(Area area, byte[] data)
            : base(area.Version)
        {
            // When the area is WithoutSnid, the supplied bytes, or 12 zero bytes if none are
            // given, become the base data before Area is assigned.
            if (area.WithoutSnid)
            {
                base.Data = data != null
                    ? data
                        : new byte[DATALENGTH];
            }

            Area = area;
        }

        protected override void SetDefaultProperties()
        {
            Usecase = Usecase.ID_USECASE_AREA;
            base.SetDefaultProperties();
        }

        public override RubiconSrv.Data.TCO.TCOTYPE TCOType
        {
            get
            {
                return TCO.TCOTYPE.AREA_LINK;
            }
            set
            {
                base.TCOType = value;
            }
        }

        protected override int DataLength
        {
            get
            {
                return DATALENGTH;
            }
        }

        public Area Area
        {
            get
            {
                return m_Area;
            }
            set
            {
                m_Area = value;
                // value must not be null, because WithoutSnid is read on it.
                if (value.WithoutSnid)
                {
                    Array.Copy(value.ObjNDID.Data, 0, Data, 0, 4);
                }
            }
        }

        public override byte[] Data
        {
            get
            {
                if (Version < 4)
                {
                    // Bytes 0..5 hold the SNID and 6..7 hold the area's UCase; bytes 8..11 stay
                    // zero. A missing area is replaced by a new default Area as a side effect of
                    // this read.
                    byte[] data = new byte[DATALENGTH];
                    if (m_Area == null)
                    {
                        m_Area = new Area(Version, (ushort)1);
                    }
                    Array.Copy(m_Area.ObjSNID.Data, 0, data, 0, 6);
                    BitConverter.GetBytes((ushort)Area.UCase).CopyTo(data, 6);
                    return data;
                }
                return base.Data;
            }
            set
            {
                // Only 12-byte arrays are accepted; arrays of any other length are ignored without
                // an error.
                if (value.Length != DATALENGTH)
                {
                    return;
                }
                Array.Copy(value, 0, Data, 0, value.Length);
            }
        }

        public override string ToString()
        {
            if (Area == null)
            {
                return "[Неизвестная ссылка]";
            }

            string linkDetails = "";
            // A non-empty m_Name takes precedence over both the area name and the suffix.
            if (!string.IsNullOrEmpty(m_Name))
            {
                return m_Name;
            }

            // LastName is added only when the link names a nonzero ND (NDID form) or serial number
            // (SNID form) and LastName is present.
            if (WithoutSnid)
            {
                if (ObjNDID.ND != 0 && LastName != null)
                {
                    linkDetails = " / " + LastName;
                }
            }
            else if (ObjSNID.SerialNumber != 0 && LastName != null)
            {
                linkDetails = " / " + LastName;
            }

            return Area.Name + linkDetails;
        }

        public override string GetFirstName()
        {
            if (Area == null)
            {
                return "[Неизвестная ссылка]";
            }

            return Area.Name;
        }
    }
}
