/*
 * Counts the parts of one configuration tree for each kind of limit named by a Condition value, so
 * callers can compare the current amount against that limit. The counters share the root object
 * given to the constructor and walk its direct children, picking collections by their content type
 * or by a VIRTOBJECTTYPE tag. The size and file-count answers take a different path: they build
 * the packed configuration files through Helper.GetObjectToSave and
 * RubiconLink.GetConfigurationFiles and measure the result. Every counter returns 0 when the root
 * is null.
 */
using RubiconScannerCtrl;
using RubiconSrv.Data;
using RubiconSrv.Links;
using System.Collections.Generic;
using System.IO.Compression;
using Condition = RubiconSrv.Links.RubiconManager.Condition;
using RubiconContent = RubiconSrv.Links.RubiconLink.RubiconContent;
using CONFIGURATIONREQUEST = RubiconSrv.Links.RubiconLink.CONFIGURATIONREQUEST;

namespace RubiconCfg
{
    public class RubiconCounter
    {
        /// <summary>
        /// Root of the configuration tree. GetFiles passes it by ref to Helper.GetObjectToSave, so
        /// that call may reassign it.
        /// </summary>
        private RubiconVisualObject m_Rvo;
        public RubiconCounter(RubiconVisualObject rvo)
        {
            m_Rvo = rvo;
        }

        /// <summary>
        /// Any Condition not listed below yields int.MaxValue rather than a count.
        /// </summary>
        public int OnGetCurrentParam(Condition condition)
        {
            switch (condition)
            {
                case Condition.AREA: return CalcAreaCount();
                case Condition.CFG: return CalcCfgSize();
                case Condition.FILE: return CalcFileCount();
                case Condition.KA: return CalcKa2Count();
                case Condition.NET: return CalcNetDeviceCount();
                case Condition.NODE: return CalcNodeCount();
                case Condition.USER: return CalcUserCount();
                case Condition.AU: return CalcAUCount();
                case Condition.INSTRUCTION: return CalcInstructionCount();
                default: return int.MaxValue;
            }
        }
        /// <summary>
        /// Finds each child tagged VOT_SCRIPTS and adds up the instruction counts of every script
        /// under it. Every grandchild there is read as a Script.
        /// </summary>
        private int CalcInstructionCount()
        {
            int res = 0;
            if (m_Rvo != null)
            {
                foreach (RubiconVisualObject rvo in m_Rvo.Children)
                {
                    if (rvo.Content is VIRTOBJECTTYPE && ((VIRTOBJECTTYPE)(rvo.Content)) == VIRTOBJECTTYPE.VOT_SCRIPTS)
                    {
                        foreach (RubiconVisualObject rvoScript in rvo.Children)
                        {
                            res += (rvoScript.Content as Script).Instructions.Count;
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// For each AISettings child, reads its first two children as WireSettingsMerge and adds
        /// the serial-number counts of their local settings. For example, 3 and 2 serial numbers
        /// give 5.
        /// </summary>
        private int CalcAUCount()
        {
            int res = 0;
            if (m_Rvo != null)
            {
                foreach (RubiconVisualObject rvo in m_Rvo.Children)
                {
                    if (rvo.Content is AISettings)
                    {
                        res += (rvo.Children[0].Content as WireSettingsMerge).WireSettingsLocal.SerialNumbers.Count;
                        res += (rvo.Children[1].Content as WireSettingsMerge).WireSettingsLocal.SerialNumbers.Count;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Adds up the byte lengths of all generated files and skips files with null data. It
        /// returns 0 when GetFiles returns null, so a missing link and an empty configuration give
        /// the same answer.
        /// </summary>
        private int CalcCfgSize()
        {
            List<IFilepackable> files = GetFiles();
            if (files == null) return 0;
            int cfgSize = 0;
            foreach (IFilepackable file in files)
                if(file.FileData != null)
                    cfgSize += file.FileData.Length;
            return cfgSize;
        }

        /// <summary>
        /// Shares GetFiles with CalcCfgSize, so each call builds the files again.
        /// </summary>
        private int CalcFileCount()
        {            
            List<IFilepackable> files = GetFiles();
            if (files == null) return 0;
            return files.Count;
        }

        /// <summary>
        /// Builds the configuration files that would be sent to the device. It returns null when
        /// the root is null or Helper.GetObjectToSave leaves the link null.
        /// </summary>
        private List<IFilepackable> GetFiles()
        {
            if (m_Rvo != null)
            {
                RubiconContent rCont = new RubiconContent((m_Rvo.Content as RubiconConfig).Version);
                RubiconLink rl = null;
                string pw = null;
                // Uses the ALL_V4 request for the PPKE9 hardware base version and ALL_V2 for every
                // other version. Helper.GetObjectToSave may still change the request type.
                CONFIGURATIONREQUEST requestType = rCont.Version == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9 ? CONFIGURATIONREQUEST.ALL_V4 : CONFIGURATIONREQUEST.ALL_V2;
                ulong sn = 0;
                // Fills the link, serial number and request type by ref. Those values then choose
                // what GetConfigurationFiles packs.
                Helper.GetObjectToSave(ref m_Rvo, null, m_Rvo.Content, ref rCont, null, ref rl, ref pw, ref requestType, ref sn);
                if (rl != null)
                {
                    return RubiconLink.GetConfigurationFiles(requestType, sn, rCont);
                }
            }
            return null;
        }

        /// <summary>
        /// Counts grandchildren: the items held by each entry under a VOT_AREAS collection. Entries
        /// with null Children add nothing.
        /// </summary>
        private int CalcNodeCount()
        {
            int res = 0;
            if (m_Rvo == null) return res;
            foreach (RubiconVisualObject collectionObject in m_Rvo.Children)
                if (collectionObject.Content is VIRTOBJECTTYPE && ((VIRTOBJECTTYPE)(collectionObject.Content)) == VIRTOBJECTTYPE.VOT_AREAS)
                {
                    foreach (RubiconVisualObject collectionAreaObject in collectionObject.Children)
                    {
                        if (collectionAreaObject.Children != null)
                            res += collectionAreaObject.Children.Count;
                    }
                }
            return res;
        }

        /// <summary>
        /// Only the first VOT_USERS child counts. The size of the list Helper.GetUserList builds
        /// from it is returned.
        /// </summary>
        private int CalcUserCount()
        {
            if (m_Rvo != null)
            {
                foreach (RubiconVisualObject childRvo in m_Rvo.Children)
                    if (childRvo.Content is VIRTOBJECTTYPE && ((VIRTOBJECTTYPE)(childRvo.Content)) == VIRTOBJECTTYPE.VOT_USERS)
                        return Helper.GetUserList(childRvo).Count;
            } 
            return 0;
        }

        /// <summary>
        /// Adds up the children of every RS485Settings or IPDeviceSettings child and skips those
        /// whose Children is null.
        /// </summary>
        private int CalcNetDeviceCount()
        {
            int res = 0;
            if (m_Rvo != null)
            {
                foreach (RubiconVisualObject childRvo in m_Rvo.Children)
                {
                    if (childRvo.Content is RS485Settings || childRvo.Content is IPDeviceSettings)
                    {
                        if (childRvo.Children != null)
                            res += childRvo.Children.Count;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Counts only KA2 objects found directly under RS485Settings children. KA2 objects under
        /// IP settings are not counted.
        /// </summary>
        private int CalcKa2Count()
        {
            int res = 0;
            if (m_Rvo != null)
            {
                foreach (RubiconVisualObject COMPortObject in m_Rvo.Children)
                {
                    if (COMPortObject.Content is RS485Settings)
                    {
                        foreach (RubiconVisualObject exo in COMPortObject.Children)
                        {
                            if (exo.Content is KA2)
                            {
                                res++;
                            }
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Like CalcUserCount, this stops at the first VOT_AREAS child and returns the size of the
        /// list that Helper.GetAreas returns.
        /// </summary>
        private int CalcAreaCount()
        {
            if (m_Rvo != null)
            {
                foreach (RubiconVisualObject childRvo in m_Rvo.Children)
                    if (childRvo.Content is VIRTOBJECTTYPE && ((VIRTOBJECTTYPE)(childRvo.Content)) == VIRTOBJECTTYPE.VOT_AREAS)
                        return Helper.GetAreas(childRvo).Count;
            }
            return 0;
        }
    }
}
