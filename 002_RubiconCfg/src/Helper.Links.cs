/*
 * Keeps the link children of an area node in the configuration tree in step with check lists, and
 * gathers per-device data from sibling configs. RefreshScriptLinks and RefreshLinks each make two
 * passes over the area's children. The first drops links whose entry is unchecked. The second adds
 * a node for each checked entry that has no matching link, marks the new node and the area not
 * saved, and calls NewNotSaved. Areas are matched by AreaID plus either ND (WithoutSnid areas) or
 * serial number. FindRecursive follows area links backward, GetStatistic fills a config's
 * counters, and GetPpkIps and GetPpkAreas map other configs' serial numbers to their IP or area
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using RubiconSrv.Data;
using RubiconSrv.Links;
using RubiconServerCtrls;
using RubiconSrv;

namespace RubiconCfg
{
    internal static partial class Helper
    {
        /// <summary>
        /// Returns true when area is parentArea, or when a sibling area holding a link to
        /// parentArea leads back to area in the same way. For example, if B links to C and A links
        /// to B, FindRecursive(A, C) finds B's link and recurses with B. It then finds A's link to
        /// B, recurses with A and matches.
        /// </summary>
        static bool FindRecursive(RubiconVisualObject area, RubiconVisualObject parentArea)
        {
            // The recursion passes rvo.Parent here, so a null parent ends that branch without a
            // match.
            if (null == parentArea)
                return false;
            // Only area's WithoutSnid flag chooses the identity test, AreaID plus ND or AreaID
            // plus serial number, for every comparison in this call, link targets included.
            bool WSNID = (area.Content as Area).WithoutSnid;
            if (WSNID)
            {
                if (((area.Content as Area).AreaID == (parentArea.Content as Area).AreaID) &&
                    (((area.Content as Area).ObjNDID.ND == (parentArea.Content as Area).ObjNDID.ND)))
                {
                    return true;
                }
            }
            else
            {
                if (((area.Content as Area).AreaID == (parentArea.Content as Area).AreaID) &&
                    (((area.Content as Area).ObjSNID.SerialNumber == (parentArea.Content as Area).ObjSNID.SerialNumber)))
                {
                    return true;
                }
            }
            // Scans every area under the same parent as area, area included, and each of their
            // children, looking for links that target parentArea.
            foreach (RubiconVisualObject item in area.Parent.Children)
            {
                foreach (RubiconVisualObject rvo in item.Children)
                {
                    if (rvo.Content is AreaLink)
                    {
                        AreaLink al = rvo.Content as AreaLink;
                        if (WSNID)
                        {
                            if (((al.Area.AreaID == (parentArea.Content as Area).AreaID) &&
                                 (al.Area.ObjNDID.ND == (parentArea.Content as Area).ObjNDID.ND)))
                            {
                                // rvo.Parent is the area that holds the link, so the search moves
                                // one step back along the chain of links.
                                if (FindRecursive(area, rvo.Parent))
                                {
                                    return true;
                                }
                            }
                        }
                        else
                            if (((al.Area.AreaID == (parentArea.Content as Area).AreaID) &&
                                 (al.Area.ObjSNID.SerialNumber == (parentArea.Content as Area).ObjSNID.SerialNumber)))
                        {
                            if (FindRecursive(area, rvo.Parent))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Matches ScriptLink children to entries by ID; entries missing from selectedLinks leave
        /// their existing links untouched.
        /// </summary>
        internal static void RefreshScriptLinks(List<RubiconServerCtrls.CheckNameElement> selectedLinks, RubiconVisualObject rvoArea)
        {           
            //del not selected
            foreach (CheckNameElement cne in selectedLinks)
            {
                foreach (RubiconVisualObject rvo in rvoArea.Children)
                {
                    if (rvo.Content is ScriptLink)
                    {
                        ScriptLink sl = rvo.Content as ScriptLink;
                        if (cne.ID == sl.ID)
                        {
                            if (!cne.IsChecked)
                            {
                                // Removing from Children while enumerating it would break the
                                // enumerator, so the inner loop stops at once, and only the first
                                // matching link per entry is removed.
                                rvoArea.Children.Remove(rvo);
                                break;
                            }
                        }
                    }
                }
            }
            //add selected
            foreach (CheckNameElement cne in selectedLinks)
            {
                // A checked entry whose ID already has a ScriptLink adds nothing, so duplicates in
                // selectedLinks create only one link.
                bool containLink = false;
                foreach (RubiconVisualObject rvo in rvoArea.Children)
                {
                    if (rvo.Content is ScriptLink)
                    {
                        ScriptLink sl = rvo.Content as ScriptLink;
                        if (cne.ID == sl.ID)
                        {
                            containLink = true;
                            break;
                        }
                    }
                }
                if (!containLink)
                {
                    if (cne.IsChecked)
                    {
                        // The new link takes the area's version, the entry ID narrowed to ushort,
                        // and a PPK hardware ID built from the serial number, narrowed to ushort,
                        // of the object two levels above the area, which must hold a
                        // RubiconConfig.
                        ScriptLink sl = new ScriptLink((rvoArea.Content as Area).Version, (ushort)(cne.ID),
                            new HardwareID(HARDWARETYPE.HT_PPK,
                                (ushort)(rvoArea.Parent.Parent.Content as RubiconConfig).SerialNumber).ComplexID /*hardware ipblock*/, cne.Name);
                        rvoArea.Children.Add(new RubiconVisualObject(sl.ToString(), sl, rvoArea) { State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED });
                        rvoArea.State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED;
                        NewNotSaved();
                    }
                }
            }
        }

        /// <summary>
        /// Applies the local selection and the per-device remote selections to the AreaLink
        /// children of rvoArea; content other than an Area makes the call do nothing.
        /// </summary>
        internal static void RefreshLinks(List<RubiconServerCtrls.CheckNameElement> selectedLinks, Dictionary<RubiconServerCtrls.NameElement, List<RubiconServerCtrls.CheckNameElement>> remoteLinks, RubiconVisualObject rvoArea)
        {
            if (!(rvoArea.Content is Area))
                return;

            Dictionary<RubiconServerCtrls.NameElement, List<RubiconServerCtrls.CheckNameElement>> mergeLinks = new Dictionary<RubiconServerCtrls.NameElement, List<RubiconServerCtrls.CheckNameElement>>();
             // The local list goes under a new NameElement, and the loops below treat a key ID of
             // 0 as local; Add throws if remoteLinks holds a key equal to it.
             mergeLinks.Add(new NameElement(), selectedLinks);
            //merge remote
            foreach (KeyValuePair<RubiconServerCtrls.NameElement, List<RubiconServerCtrls.CheckNameElement>> kvp in remoteLinks)
            {
                mergeLinks.Add(kvp.Key, kvp.Value);
            }

            //del not selected from  mergeLinks
            //add selected    from mergeLinks 
            Area area = rvoArea.Content as Area;
            foreach (KeyValuePair<RubiconServerCtrls.NameElement, List<RubiconServerCtrls.CheckNameElement>> kvp in mergeLinks)
            {               
                //del not selected
                foreach (CheckNameElement cne in kvp.Value)
                {
                    foreach (RubiconVisualObject rvo in rvoArea.Children)
                    {
                        if (rvo.Content is AreaLink)
                        {
                            AreaLink al = rvo.Content as AreaLink;
                            // For WithoutSnid areas a remote key is compared with the link's ND,
                            // otherwise with the serial number of the linked area.
                            if (area.WithoutSnid)
                            {
                                if (!cne.IsChecked)
                                {
                                    // A key ID of 0 matches on AreaID alone, so an unchecked local
                                    // entry for area 5 removes the first link to area 5 whatever
                                    // device it names.
                                    if (cne.ID == (al.Area as Area).AreaID)
                                        if (kvp.Key.ID == 0 || (kvp.Key.ID != 0  && kvp.Key.ID == (al as TCO).ND))
                                        {
                                            // Same early break as in the removal pass: the
                                            // collection changes, so enumeration must stop.
                                            rvoArea.Children.Remove(rvo);
                                            break;
                                        }
                                }
                            }
                            else
                            {
                                if (!cne.IsChecked)
                                {
                                    if (cne.ID == (al.Area as Area).AreaID)
                                        if (kvp.Key.ID == 0 || (kvp.Key.ID != 0 && kvp.Key.ID == (al.Area as Area).ObjSNID.SerialNumber))
                                        {
                                            rvoArea.Children.Remove(rvo);
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }
                //add selected
                foreach (CheckNameElement cne in kvp.Value)
                {
                    // Presence uses the same AreaID and key test as removal, so a checked entry
                    // adds nothing while any matching link remains.
                    bool containLink = false;
                    foreach (RubiconVisualObject rvo in rvoArea.Children)
                    {
                        if (rvo.Content is AreaLink)
                        {
                            AreaLink al = rvo.Content as AreaLink;
                            if (area.WithoutSnid)
                            {
                                if (cne.ID == (al.Area as Area).AreaID)
                                    if (kvp.Key.ID == 0 || (kvp.Key.ID != 0 && kvp.Key.ID == (al as TCO).ND))
                                    {
                                        containLink = true;
                                        break;
                                    }
                            }
                            else
                            {
                                if (cne.ID == (al.Area as Area).AreaID)
                                    if (kvp.Key.ID == 0 || (kvp.Key.ID != 0 && kvp.Key.ID == (al.Area as Area).ObjSNID.SerialNumber))
                                    {
                                        containLink = true;
                                        break;
                                    }
                            }
                        }
                    }
                    if (!containLink)
                    {
                        if (cne.IsChecked)
                        {
                            AreaLink al = null;
                            if (area.WithoutSnid)
                            {
                                if (kvp.Key.ID == 0)
                                {
                                    // A local link wraps the entry's own Area object, with ND set
                                    // to 0 from the key.
                                    al = new AreaLink(cne.Addition as Area, null);
                                    (al as TCO).ND = (ushort)kvp.Key.ID;
                                }
                                else
                                {
                                    // A remote link gets a new Area with this area's version and
                                    // the entry's AreaID. Its ObjNDID is then built from the
                                    // FileId of the IpHardware whose ComplexID equals the key ID,
                                    // paired with the AreaID. If none matches, ObjNDID keeps what
                                    // the constructor set.
                                    Area ar = new Area(area.Version, (cne.Addition as Area).AreaID);
                                    al = new AreaLink(ar, null);
                                    (al as TCO).ND = 0;
                                    foreach (var item in rvoArea.Parent.Parent.Children)
                                    {
                                        if (item.Content is IPDeviceSettings)                                     
                                        {
                                            foreach (var ipBlocks in item.Children)
                                            {
                                                if(ipBlocks.Content is IpHardware)
                                                    if ((ipBlocks.Content as IpHardware).Hid.ComplexID == kvp.Key.ID)
                                                    {
                                                        ConfigObject.NDID Oid = new ConfigObject.NDID((ipBlocks.Content as IpHardware).FileId, ar.AreaID);
                                                        ar.ObjNDID = Oid;
                                                        break;
                                                    }
                                            }
                                            // Only the first IPDeviceSettings child of the config
                                            // is searched, whether or not a block matched.
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With serial numbers, the linked area gets the local PPK hardware
                                // ID for key 0, otherwise the key ID converted to uint.
                                al = new AreaLink(cne.Addition as Area, null);
                                if (kvp.Key.ID == 0)
                                    al.Area.ObjSNID.SerialNumber = new HardwareID(HARDWARETYPE.HT_PPK,
                                        (ushort)(rvoArea.Parent.Parent.Content as RubiconConfig).SerialNumber).ComplexID;
                                else
                                    al.Area.ObjSNID.SerialNumber = (uint)kvp.Key.ID;
                            }
                            rvoArea.Children.Add(new RubiconVisualObject(al.ToString(), al, rvoArea) { State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED });
                            rvoArea.State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED;
                            NewNotSaved();
                        }
                    }
                }
            }
        }

       

        /// <summary>
        /// Counts objects under VisualObject with RubiconCounter and stores one count per condition
        /// in the config's Stats; VisualObject must hold a RubiconConfig or reading Stats fails.
        /// </summary>
        internal static void GetStatistic(RubiconVisualObject VisualObject)
        {            
            RubiconCounter counter = new RubiconCounter(VisualObject);
            RubiconConfig.Statistic stat = (VisualObject.Content as RubiconConfig).Stats;
            stat.Area.Value = counter.OnGetCurrentParam(global::RubiconSrv.Links.RubiconManager.Condition.AREA);
            stat.Cfg.Value = counter.OnGetCurrentParam(global::RubiconSrv.Links.RubiconManager.Condition.CFG);
            stat.File.Value = counter.OnGetCurrentParam(global::RubiconSrv.Links.RubiconManager.Condition.FILE);
            stat.KA2.Value = counter.OnGetCurrentParam(global::RubiconSrv.Links.RubiconManager.Condition.KA);
            stat.Nets.Value = counter.OnGetCurrentParam(global::RubiconSrv.Links.RubiconManager.Condition.NET);
            stat.Node.Value = counter.OnGetCurrentParam(global::RubiconSrv.Links.RubiconManager.Condition.NODE);
            stat.User.Value = counter.OnGetCurrentParam(global::RubiconSrv.Links.RubiconManager.Condition.USER);
        }

               

         /// <summary>
         /// Maps the ushort serial number of each config in collection other than exept to the IP
         /// text of its first IPDeviceSettings child; configs without one are left out.
         /// </summary>
         internal static Dictionary<ushort, string> GetPpkIps(RubiconVisualObject exept, ObservableCollection<RubiconVisualObject> collection)
        {
            Dictionary<ushort, string> ips = new Dictionary<ushort, string>();
            // Any exception, such as a repeated serial number after narrowing or a node that is
            // not a RubiconConfig, ends the scan silently, and the entries gathered so far are
            // returned.
            try
            {
                foreach (RubiconVisualObject rvo in collection)
                {
                    if (rvo != exept)
                    {
                        foreach (RubiconVisualObject rvoSettings in rvo.Children)
                        {
                            if (rvoSettings.Content is RubiconSrv.Data.IPDeviceSettings)
                            {
                                ips.Add((ushort)(rvo.Content as RubiconConfig).SerialNumber, (rvoSettings.Content as RubiconSrv.Data.IPDeviceSettings).Ip.ToString());
                                break;
                            }
                        }
                    }
                }
            }
            catch
            { }
            return ips;
        }
        /// <summary>
        /// Maps each other config's serial number to NameElements for the areas in its first
        /// virtual child named by the Areas resource, each carrying the AreaID as ID and the node
        /// name.
        /// </summary>
        internal static Dictionary<ushort, List<NameElement>> GetPpkAreas(RubiconVisualObject exept, ObservableCollection<RubiconVisualObject> collection)
        {
            Dictionary<ushort, List<NameElement>> ips = new Dictionary<ushort, List<NameElement>>();
            // As in GetPpkIps, a failure stops the scan and returns the partial dictionary.
            try
            {
                foreach (RubiconVisualObject rvo in collection)
                {
                    if (rvo != exept)
                    {
                        foreach (RubiconVisualObject complex in rvo.Children)
                        {
                            if (complex.Content is VIRTOBJECTTYPE && complex.Name == Properties.Resources.Areas)
                            {
                                List<NameElement> nes = new List<NameElement>();
                                foreach (RubiconVisualObject area in complex.Children)
                                {
                                    nes.Add(new NameElement() { ID = (ulong)(area.Content as RubiconSrv.Data.Area).AreaID, Name = area.Name });
                                }
                                // Configs without that child get no entry, while an empty area
                                // group yields an empty list.
                                ips.Add((ushort)(rvo.Content as RubiconConfig).SerialNumber, nes);
                                break;
                            }
                        }
                    }
                }
            }
            catch
            { }
            return ips;
        }
        
    }
}
