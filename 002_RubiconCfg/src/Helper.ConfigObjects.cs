/*
 * Keeps a configuration tree of RubiconVisualObject nodes consistent. Each node's Content holds
 * one configuration object. The helpers collect child contents into typed lists and refresh the
 * display names of link and TCO nodes from the objects they point to. They also pick the lowest
 * free number for new IDs, and load or save each device's settings as an XML file in a directory
 * named after its serial number. IsExistPPK reads the shared MainWindow._objects collection, and
 * RefreshAllTCODevice calls NewNotSaved to flag unsaved edits. CreateNewConfig must load the saved
 * settings before it builds the link, because the link takes the loaded version.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using RubiconCfg.Properties;
using RubiconSrv;
using RubiconSrv.Data;
using RubiconSrv.Links;
using RCF = RubiconSrv.Links.RubiconLink.FirmwareVersion;
using TimeZone = RubiconSrv.Data.TimeZone;

namespace RubiconCfg
{
	internal static partial class Helper
	{
		/// <summary>
		/// Builds the list in the order of the children. Contents are taken with an as-cast, so a
		/// child whose Content is not a Script adds a null entry rather than being skipped. The
		/// same pattern is used by the next two methods and by GetUserList.
		/// </summary>
		private static List<Script> GetScripts(RubiconVisualObject rvo)
		{
			List<Script> list = new List<Script>();
			foreach (RubiconVisualObject child in rvo.Children)
			{
				list.Add(child.Content as Script);
			}
			return list;
		}
		private static List<TimeZone> GetTimeZones(RubiconVisualObject rvo)
		{
			List<TimeZone> list = new List<TimeZone>();
			foreach (RubiconVisualObject child in rvo.Children)
			{
				list.Add(child.Content as TimeZone);
			}
			return list;
		}
		private static List<AccessLevel> GetAccessLevels(RubiconVisualObject rvo)
		{
			List<AccessLevel> list = new List<AccessLevel>();
			foreach (RubiconVisualObject child in rvo.Children)
			{
				list.Add(child.Content as AccessLevel);
			}
			return list;
		}
		/// <summary>
		/// Pairs each area node's Area with the result of GetTCOs for that same node, one AreaFile
		/// per child, in child order.
		/// </summary>
		private static List<AreaFile> GetAreaFiles(RubiconVisualObject item)
		{
			List<AreaFile> list = new List<AreaFile>();
			foreach (RubiconVisualObject acr in item.Children)
			{
				list.Add(new AreaFile((acr.Content as Area), GetTCOs(acr)));
			}
			return list;
		}

		/// <summary>
		/// Works in two passes. The first pass indexes every ScriptLink node under the area nodes
		/// by its ID. The second pass finds the scripts folder among the siblings of rvoAreas. For
		/// each Script whose FileID matches an indexed ID, it copies script.ToString() into both
		/// the node's Name and the link's NameEditable.
		/// </summary>
		internal static void RefreshScriptLinkNames(RubiconVisualObject rvoAreas)
		{
			Dictionary<ushort, RubiconVisualObject> dictionary = new Dictionary<ushort, RubiconVisualObject>();
			ScriptLink scriptLink;

			foreach (RubiconVisualObject virtArea in rvoAreas.Children)
			{
				foreach (RubiconVisualObject tco in virtArea.Children)
				{
					if (!(tco.Content is ScriptLink)) continue;
					scriptLink = tco.Content as ScriptLink;
					// Only the first node with a given ID is indexed, so later links sharing that
					// ID keep their old names.
					if (!dictionary.ContainsKey(scriptLink.ID)) dictionary.Add(scriptLink.ID, tco);
				}
			}

			Script script;
			RubiconVisualObject rvoScripts = null;
			foreach (RubiconVisualObject acr in rvoAreas.Parent.Children)
			{
				// The is-check must come before the unboxing cast, which would throw on any other
				// content type.
				if (!(acr.Content is VIRTOBJECTTYPE) || (VIRTOBJECTTYPE)acr.Content != VIRTOBJECTTYPE.VOT_SCRIPTS) continue;
				rvoScripts = acr;
				break;
			}
			// With no scripts folder there is nothing to take names from, so every link keeps its
			// current name.
			if (rvoScripts == null) return;
			foreach (RubiconVisualObject script2 in rvoScripts.Children)
			{
				script = script2.Content as Script;
				if (!dictionary.ContainsKey(script.FileID)) continue;
				dictionary[script.FileID].Name = script.ToString();
				(dictionary[script.FileID].Content as ScriptLink).NameEditable = script.ToString();
			}
		}
		/// <summary>
		/// For each AreaLink under the area nodes, decides whether the link points into this same
		/// configuration. If it does, the link's Area takes the NameEditable of the local area with
		/// the same AreaID. A link without SNID matches when ND equals RemoteFileID, or, when
		/// RemoteFileID is 0, when ND is 0. A link with SNID matches on the config serial when
		/// RemoteFileID &gt; 0, and always matches when RemoteFileID is 0.
		/// </summary>
		internal static void RefreshAreaLinkNames(RubiconVisualObject rvoAreas, RubiconConfig config,
			ushort RemoteFileID)
		{
			Dictionary<ushort, RubiconVisualObject> dictionary = new Dictionary<ushort, RubiconVisualObject>();
			AreaLink areaLink;
			string result;
			foreach (RubiconVisualObject rubiconVisualObject in rvoAreas.Children)
			{
				foreach (RubiconVisualObject rubiconVisualObject2 in rubiconVisualObject.Children)
				{
					if (rubiconVisualObject2.Content is AreaLink)
					{
						areaLink = (rubiconVisualObject2.Content as AreaLink);
						result = "";
						if (areaLink.WithoutSnid)
						{
							if (RemoteFileID > 0)
							{
								if (areaLink.ND == RemoteFileID)
								{
									// Keeps only children that hold an Area, casts them, filters
									// by AreaID and takes the first name. If no area has that ID,
									// FirstOrDefault yields null, which is not "" and so is
									// assigned below.
									result = (from x in rvoAreas.Children
											  where x.Content is Area
											  select x into area
											  select area.Content as Area into area
											  where area.AreaID == areaLink.Area.AreaID
											  select area).Select(delegate(Area x)
											  {
												  return x.NameEditable;
											  }).FirstOrDefault<string>();
								}
							}
							else if (areaLink.ND == 0)
							{
								result = (from x in rvoAreas.Children
										  where x.Content is Area
										  select x into area
										  select area.Content as Area into area
										  where area.AreaID == areaLink.Area.AreaID
										  select area).Select(delegate(Area x)
										  {
											  return x.NameEditable;
										  }).FirstOrDefault<string>();
							}
						}
						else if (RemoteFileID > 0)
						{
							if (areaLink.ObjSNID.SerialNumber == config.SerialNumber)
							{
								result = (from x in rvoAreas.Children
										  where x.Content is Area
										  select x into area
										  select area.Content as Area into area
										  where area.AreaID == areaLink.Area.AreaID
										  select area).Select(delegate(Area x)
										  {
											  return x.NameEditable;
										  }).FirstOrDefault<string>();
							}
						}
						else
						{
							result = (from x in rvoAreas.Children
									  where x.Content is Area
									  select x into area
									  select area.Content as Area into area
									  where area.AreaID == areaLink.Area.AreaID
									  select area).Select(delegate(Area x)
									  {
										  return x.NameEditable;
									  }).FirstOrDefault<string>();
						}
						// The empty string marks "link not matched", and in that case the link's
						// stored area name is left as it was.
						if (result != "")
						{
							areaLink.Area.NameEditable = result;
						}
						// Name is rebuilt for every AreaLink, matched or not, so the node text
						// always reflects the link's current fields.
						rubiconVisualObject2.Name = areaLink.ToString();
						// Records only the first link node per AreaID, which the second pass below
						// uses.
						if (!dictionary.ContainsKey(areaLink.Area.AreaID))
						{
							dictionary.Add(areaLink.Area.AreaID, rubiconVisualObject2);
						}
					}
				}
			}
			// Renames the recorded link node for each local area again. The cast assumes every
			// child of rvoAreas holds an Area.
			Area area2;
			foreach (RubiconVisualObject rubiconVisualObject3 in rvoAreas.Children)
			{
				area2 = (rubiconVisualObject3.Content as Area);
				if (dictionary.ContainsKey(area2.AreaID))
				{
					dictionary[area2.AreaID].Name = (dictionary[area2.AreaID].Content as AreaLink).ToString();
				}
			}
		}

		/// <summary>
		/// Runs only for a WireSettingsMerge node. It climbs to the configuration-level node: three
		/// levels up under a KA2, two under an AISettings, and otherwise it stops. There it finds
		/// the child whose VIRTOBJECTTYPE value is 0. RefreshTCOSisAddr is then called for every
		/// TCO node below that child's area nodes, with the area node passed along.
		/// </summary>
		internal static void RefreshAllTCOSisAddr(RubiconVisualObject rvoWire)
		{
			if (!(rvoWire.Content is WireSettingsMerge)) return;
			RubiconVisualObject rvoVirtArea = null;
			RubiconVisualObject rvoParent = null;
			if (rvoWire.Parent.Content is KA2)
				rvoParent = rvoWire.Parent.Parent.Parent;
			else
				if (rvoWire.Parent.Content is AISettings)
					rvoParent = rvoWire.Parent.Parent;
			if (rvoParent == null) return;
			foreach (RubiconVisualObject rvoChild in rvoParent.Children)
			{
				// Checks the type before unboxing and compares the enum by its integer value 0.
				if (rvoChild.Content is VIRTOBJECTTYPE && (int)(VIRTOBJECTTYPE)rvoChild.Content == 0)
				{
					rvoVirtArea = rvoChild;
					break;
				}
			}
			if (rvoVirtArea == null) return;
			foreach (RubiconVisualObject rvoVA in rvoVirtArea.Children)
			{
				foreach (RubiconVisualObject rvo in rvoVA.Children)
				{
				    if (!(rvo.Content is TCO)) continue;
				    RefreshTCOSisAddr((TCO)rvo.Content, rvo, rvoVA);
				}
			}
		}
		/// <summary>
		/// Repoints every TCO that references oldHW to newHW. With updateOnly false, it returns at
		/// once when the ComplexIDs are equal. Otherwise it also marks each changed node and its
		/// parent as not saved and calls NewNotSaved once per TCO. With updateOnly true, it runs
		/// even when the IDs are equal and only refreshes names.
		/// </summary>
		internal static void RefreshAllTCODevice(Hardware oldHW, Hardware newHW, RubiconVisualObject rvoVirtArea, bool updateOnly)
		{
			if (!updateOnly && oldHW.ID.ComplexID == newHW.ID.ComplexID) return;
			TCO tco;

			foreach (RubiconVisualObject rvoVA in rvoVirtArea.Children)
			{
				foreach (RubiconVisualObject rvo in rvoVA.Children)
				{
					if (!(rvo.Content is TCO)) continue;
					tco = rvo.Content as TCO;
					// TCOs without SNID refer to hardware by file ID (ND against oldHW.FileID) and
					// keep the device text in LastName. The others refer by DeviceID and get
					// newHW.ID itself.
					if (tco.WithoutSnid)
					{
						if (tco.ND != oldHW.FileID) continue;
						tco.LastName = newHW.ID.ToString();
						rvo.Name = tco.ToString();
						if (updateOnly) continue;
						rvo.Parent.State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED;
						rvo.State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED;
						NewNotSaved();
					}
					else
					{
						if (tco.DeviceID.ComplexID != oldHW.ID.ComplexID) continue;
						tco.DeviceID = newHW.ID;
						rvo.Name = tco.ToString();
						if (updateOnly) continue;
						rvo.Parent.State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED;
						rvo.State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED;
						NewNotSaved();
					}
				}
			}
		}

		internal static List<UserDB> GetUserList(RubiconVisualObject parent)
		{
			List<UserDB> list = new List<UserDB>();
			foreach (var child in parent.Children)
			{
				list.Add(child.Content as UserDB);
			}
			return list;
		}

		/// <summary>
		/// Returns the lowest serial number from 1 upward that no configuration in the collection
		/// uses. After each hit the scan restarts from the start, because the list is unsorted and
		/// the next candidate may appear earlier. Example: serials {2,1,4} give a hit for 1, then
		/// for 2, then no hit for 3, so 3 is returned.
		/// </summary>
		private static uint FindEmptyNumber(ObservableCollection<RubiconVisualObject> _objects)
		{
			uint n = 1;
			bool isfind;
			do
			{
				isfind = false;
				foreach (RubiconVisualObject rco in _objects)
				{
					if ((rco.Content as RubiconConfig).SerialNumber != n) continue;
					n++;
					isfind = true;
					break;
				}
			} while (isfind);
			return n;
		}
		/// <summary>
		/// Reports a clash only with a different configuration, compared through Equals, that has
		/// the same SerialNumber. This lets rc sit in the collection without clashing with itself.
		/// </summary>
		public static bool IsExistPPK(ObservableCollection<RubiconVisualObject> _objects, RubiconConfig rc)
		{
			foreach (RubiconVisualObject rco in _objects)
			    if (!rco.Content.Equals(rc) && (rco.Content as RubiconConfig).SerialNumber == rc.SerialNumber)
			        return true;
			return false;
		}
		/// <summary>
		/// Same restart-on-hit search as FindEmptyNumber, over area IDs starting at 0x4001. IDs
		/// {0x4001,0x4002} yield 0x4003.
		/// </summary>
		private static ushort FindEmptyAreaID(RubiconVisualObject areasRVO)
		{
			ushort n = (ushort)0x4001;
			bool isfind;
			do
			{
				isfind = false;
				foreach (RubiconVisualObject rco in areasRVO.Children)
				{
					if ((rco.Content as Area).AreaID != n) continue;
					n++;
					isfind = true;
					break;
				}
			} while (isfind);
			return n;
		}
		/// <summary>
		/// Starts at 0x5001, or at 0x8001 for PPKE9 configurations. It searches the FileIDs of
		/// hardware under every RS485Line or RS485Settings child. The break after the inner loop
		/// also leaves the outer loop, so after a hit the search restarts from the first line and a
		/// number used on any line is skipped.
		/// </summary>
		public static ushort FindEmptyHardFileID(RubiconVisualObject parent)
		{
			ushort n = (ushort)0x5001;
			if ((parent.Content as RubiconConfig).Version == RCF.HW_BASE_VERSION.PPKE9)
				n = (ushort)0x8001;

			bool isfind;
			do
			{
				isfind = false;
				foreach (RubiconVisualObject rco in parent.Children)
				{
					if (rco.Content is RS485Line || rco.Content is RS485Settings)
					{
						RubiconVisualObject line = rco;
						foreach (RubiconVisualObject data in line.Children)
						{
							if ((data.Content as Hardware).FileID != n) continue;
							n++;
							isfind = true;
							break;
						}
					}
					if (isfind) break;
				}
			} while (isfind);
			return n;
		}
		/// <summary>
		/// Same search over IpHardware file IDs starting at 0x7001. Children of other types are
		/// ignored.
		/// </summary>
		private static ushort FindEmptyIpHardFileID(RubiconVisualObject parent)
		{
			ushort n = (ushort)0x7001;
			bool isfind;
			do
			{
				isfind = false;
				foreach (RubiconVisualObject rco in parent.Children)
				{
					if (!(rco.Content is IpHardware)) continue;
					if ((rco.Content as IpHardware).FileId != n) continue;
					n++;
					isfind = true;
					break;
				}
			} while (isfind);
			return n;
		}
		/// <summary>
		/// A serial is taken only when a hardware of the same type already uses it. Example: with
		/// A-type serial 1 and B-type serial 2, a search for type B returns 1.
		/// </summary>
		private static ushort FindEmptyHardID(RubiconVisualObject parent, HARDWARETYPE type)
		{
			ushort n = 1;
			bool isfind;
			do
			{
				isfind = false;
				foreach (RubiconVisualObject rco in parent.Children)
				{
					if ((rco.Content as Hardware).SerialNumber != n ||
						(rco.Content as Hardware).ID.HardwareType != type) continue;
					n++;
					isfind = true;
					break;
				}
			} while (isfind);
			return n;
		}
		/// <summary>
		/// Same per-type serial search as FindEmptyHardID, limited to IpHardware children.
		/// </summary>
		private static ushort FindEmptyIpSerial(RubiconVisualObject parent, HARDWARETYPE type)
		{
			ushort n = 1;
			bool isfind;
			do
			{
				isfind = false;
				foreach (RubiconVisualObject rco in parent.Children)
				{
					if (!(rco.Content is IpHardware)) continue;
					if ((rco.Content as IpHardware).Serial != n ||
						(rco.Content as IpHardware).Hid.HardwareType != type) continue;
					n++;
					isfind = true;
					break;
				}
			} while (isfind);
			return n;
		}
		private static ushort FindEmptyUsID(RubiconVisualObject parent)
		{
			ushort n = 1;
			bool isfind;
			do
			{
				isfind = false;
				foreach (RubiconVisualObject rco in parent.Children)
				{
					if ((rco.Content as UserDB).Number != n) continue;
					n++;
					isfind = true;
					break;
				}
			} while (isfind);
			return n;
		}
		/// <summary>
		/// The counter is a byte widened to ushort on return. Unless overflow checking is enabled,
		/// it wraps from 255 to 0 when IDs 1 to 255 are all taken.
		/// </summary>
		private static ushort FindEmptyScriptID(RubiconVisualObject parent)
		{
			byte n = 1;
			bool isfind;
			do
			{
				isfind = false;
				foreach (RubiconVisualObject rco in parent.Children)
				{
					if ((rco.Content as Script).ID != n) continue;
					n++;
					isfind = true;
					break;
				}
			} while (isfind);
			return n;
		}
		/// <summary>
		/// Byte-sized search for the lowest unused access level ID from 1.
		/// </summary>
		private static byte FindEmptyALID(RubiconVisualObject parent)
		{
			byte n = 1;
			bool isfind;
			do
			{
				isfind = false;
				foreach (RubiconVisualObject rco in parent.Children)
				{
					if ((rco.Content as AccessLevel).ID != n) continue;
					n++;
					isfind = true;
					break;
				}
			} while (isfind);
			return n;
		}
		/// <summary>
		/// Byte-sized search for the lowest unused time zone number from 1.
		/// </summary>
		private static byte FindEmptyTZID(RubiconVisualObject parent)
		{
			byte n = 1;
			bool isfind;
			do
			{
				isfind = false;
				foreach (RubiconVisualObject rco in parent.Children)
				{
					if ((rco.Content as TimeZone).Number != n) continue;
					n++;
					isfind = true;
					break;
				}
			} while (isfind);
			return n;
		}

		#region Config Object Loading

		/// <summary>
		/// Builds a config-only configuration for serial num and creates its directory if needed.
		/// The version starts as -1 cast to the version enum and stays that way unless the saved
		/// settings supply one. Settings are loaded before the RubiconLink is built so that the
		/// link gets the loaded version. The link shares the directory, and this class's handlers
		/// are attached for connection, log and status events.
		/// </summary>
		internal static RubiconConfig CreateNewConfig(uint num)
		{
			string tmpDirectory = GetRubiconDirectory(num);
			if (!Directory.Exists(tmpDirectory)) Directory.CreateDirectory(tmpDirectory);
			RubiconConfig rc = new RubiconConfig(unchecked((RCF.HW_BASE_VERSION)(-1)));
			rc.SDCardPath = tmpDirectory;
			rc.SerialNumber = num;
			LoadPPKSettingsFromDisk(rc);
			RubiconLink rubLink = new RubiconLink(2, (ushort)num, num, rc.Version);
			rubLink.IsOnlyConfigMode = true;
			rubLink.SDCardPath = tmpDirectory;
			rc.Rubicon = rubLink;
			rubLink.ConnectStateChanged += link_ConnectStateChanged;
			rubLink.NewLogEvent += link_NewLogEvent;
			rubLink.NewStatuses += link_NewstatusesEvent;
			rubLink.NewStatusesV4 += link_NewstatusesEventV4;
			return rc;
		}

		/// <summary>
		/// Reads the settings file named Resources.FolderName plus the serial plus ".xml". A
		/// missing or unreadable file leaves every property unchanged. Setting XmlResolver to null
		/// stops the loader from fetching external DTDs or entities.
		/// </summary>
		internal static void LoadPPKSettingsFromDisk(RubiconConfig rubCfg)
		{
			string tmpDirectory = GetRubiconDirectory(rubCfg.SerialNumber);
			string xmlFile = Path.Combine(tmpDirectory, Resources.FolderName + rubCfg.SerialNumber + ".xml");
			if (!File.Exists(xmlFile)) return;

			XmlDocument xd = new XmlDocument();
			xd.XmlResolver = null;
			try
			{
				xd.Load(xmlFile);
			}
			catch
			{
				return;
			}

			// The five project flags are reset to false only when the file has content. A flag
			// absent from the file therefore ends up false, not at its previous value.
			if (xd.DocumentElement.HasChildNodes)
			{
				int val = 0;
				rubCfg.ProjectAreaEnableNumbers = false;

				rubCfg.ProjectCompareConfig = false;
				rubCfg.PacketWriteConfig = false;
				rubCfg.ProjectViewStatistic = false;
				rubCfg.ProjectViewAreaStatus = false;

				bool isProjectAreaEnableNumbers = false;
				bool isProjectCompareConfig = true;
				bool isPacketWriteConfig = false;
				bool isProjectViewStatistic = false;
				bool isProjectViewAreaStatus = false;
				bool isFlag = false;

				XmlNode nodeSetting = xd.DocumentElement.FirstChild;

				// Non-element nodes such as comments have null Attributes, so reading stops at the
				// first one. Each element's value is taken from its first attribute, whatever its
				// name.
				while (nodeSetting != null && nodeSetting.Attributes != null)
				{
					val = 0;
					switch (nodeSetting.Name)
					{
						case NODE_NAME: rubCfg.Name = nodeSetting.Attributes[0].Value; break;
						// A failed int.TryParse skips the assignment, so numeric properties keep
						// their earlier values.
						case NODE_COM: if (int.TryParse(nodeSetting.Attributes[0].Value, out val)) rubCfg.PortNumber = val; break;
						case NODE_SPEED: if (int.TryParse(nodeSetting.Attributes[0].Value, out val)) rubCfg.BoudRate = val; break;
						// Casting through sbyte keeps the value within a signed byte. A saved -1
						// reads back as -1, while 200 would become -56.
						case NODE_VERSION: if (int.TryParse(nodeSetting.Attributes[0].Value, out val)) rubCfg.Version = (RubiconLink.FirmwareVersion.HW_BASE_VERSION)(sbyte)val; break;
						case NODE_CONTYPE: if (int.TryParse(nodeSetting.Attributes[0].Value, out val)) rubCfg.ConnType = (RubiconLink.CONNECTIONKIND)val; break;
						case NODE_HOSTNAME: rubCfg.HostName = nodeSetting.Attributes[0].Value; break;
						case NODE_HOSTPORT: if (int.TryParse(nodeSetting.Attributes[0].Value, out val)) rubCfg.HostPort = val; break;
						case NODE_INCOMINGTYPE: if (int.TryParse(nodeSetting.Attributes[0].Value, out val)) rubCfg.IncomingType = (RubiconLink.INTERNETCONNECTIONKIND)val; break;
						// If parsing fails, the break skips the assignment and the flag keeps the
						// false set above.
						case NODE_PROJECTAREAENABLENUMBERS: if (!bool.TryParse(nodeSetting.Attributes[0].Value, out isProjectAreaEnableNumbers)) break;
							rubCfg.ProjectAreaEnableNumbers = isProjectAreaEnableNumbers; break;
						case NODE_PROJECTCOMPARECONFIG:
							// Here an unparsable value means true, unlike the view flags below,
							// where it means false.
							if (bool.TryParse(nodeSetting.Attributes[0].Value, out isProjectCompareConfig))
								rubCfg.ProjectCompareConfig = isProjectCompareConfig;
							else
								rubCfg.ProjectCompareConfig = true;
							break;
						case NODE_PACKETLOADINGCONFIG:
							if (bool.TryParse(nodeSetting.Attributes[0].Value, out isPacketWriteConfig))
								rubCfg.PacketWriteConfig = isPacketWriteConfig;
							else
								rubCfg.PacketWriteConfig = true;
							break;
						case NODE_PROJECTVIEWSTATISTIC:
							if (bool.TryParse(nodeSetting.Attributes[0].Value, out isProjectViewStatistic))
								rubCfg.ProjectViewStatistic = isProjectViewStatistic;
							else
								rubCfg.ProjectViewStatistic = false;
							break;
						case NODE_PROJECTVIEWAREASTATUS:
							if (bool.TryParse(nodeSetting.Attributes[0].Value, out isProjectViewAreaStatus))
								rubCfg.ProjectViewAreaStatus = isProjectViewAreaStatus;
							else
								rubCfg.ProjectViewAreaStatus = false;
							break;
						case "PacketFile": rubCfg.PacketFile = nodeSetting.Attributes[0].Value; break;
						case "PacketFileSrcVar": if (int.TryParse(nodeSetting.Attributes[0].Value, out val)) rubCfg.PacketFileSrcVar = val; break;
						case "PacketWriteConfigArea": if (bool.TryParse(nodeSetting.Attributes[0].Value, out isFlag)) rubCfg.PacketWriteConfigArea = isFlag; break;
						case "PacketWriteConfigAreaI": if (int.TryParse(nodeSetting.Attributes[0].Value, out val)) rubCfg.PacketWriteConfigAreaI = val; break;
						case "PacketWriteConfigAreaState": if (bool.TryParse(nodeSetting.Attributes[0].Value, out isFlag)) rubCfg.PacketWriteConfigAreaState = isFlag; break;
						case "PacketWriteConfigClear": if (bool.TryParse(nodeSetting.Attributes[0].Value, out isFlag)) rubCfg.PacketWriteConfigClear = isFlag; break;
						case "PacketWriteConfigUser": if (bool.TryParse(nodeSetting.Attributes[0].Value, out isFlag)) rubCfg.PacketWriteConfigUser = isFlag; break;
						case "ComparePath": rubCfg.ComparePath = nodeSetting.Attributes[0].Value; break;
						case "JSONPath": rubCfg.JSONPath = nodeSetting.Attributes[0].Value; break;
						case "ProjectInfLog": if (bool.TryParse(nodeSetting.Attributes[0].Value, out isFlag)) rubCfg.ProjectInfLog = isFlag; break;
					}
					nodeSetting = nodeSetting.NextSibling;
				}
			}
		}

		/// <summary>
		/// Applies a changed serial number. If another configuration already has it, the serial is
		/// reset to oldHW.SerialNumber, a warning is shown and nothing is saved. Otherwise the
		/// device directory is moved or created under the new serial, the path and link ID are
		/// updated, and the settings are written.
		/// </summary>
		internal static void ApplyPPKSettings(RubiconConfig rCfg, HardwareID oldHW)
		{
			string oldpath = rCfg.SDCardPath;
			// newpath is computed from the new serial before the clash check, and the value is
			// truncated to ushort.
			string newpath = GetRubiconDirectory((ushort)rCfg.SerialNumber);

			if (IsExistPPK(MainWindow._objects, rCfg))
			{
			    rCfg.SerialNumber = (uint)oldHW.SerialNumber;
			    MessageBox.Show(RubiconVisualObject.m_ParentWindow, RubiconCfg.Properties.Resources.DeviceAllreadyExist + ".", RubiconVisualObject.m_ParentWindow.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			if (oldpath != newpath)
			{
				// Removes the settings file named after the old folder before the move. Saving
				// writes a file under the new serial's name, so the old file would otherwise be
				// carried along beside it.
				string tmp_file = Path.Combine(oldpath, Path.GetFileName(oldpath) + ".xml");
				if (File.Exists(tmp_file)) File.Delete(tmp_file);
				if (Directory.Exists(oldpath))
				{
					Directory.Move(oldpath, newpath);
				}
				else
				{
					Directory.CreateDirectory(newpath);
				}
				rCfg.SDCardPath = newpath;
				rCfg.Rubicon.ID = rCfg.SerialNumber;
			}
			SavePPKSettingsToDisk(rCfg);
		}
		/// <summary>
		/// Writes nothing when the serial's directory does not exist. The XML is UTF-16, with a
		/// "Settings" root and one element per setting holding a "value" attribute, using the names
		/// LoadPPKSettingsFromDisk reads. Booleans are written by ToString as True or False, which
		/// bool.TryParse accepts. Enums are written as their integer values.
		/// </summary>
		internal static void SavePPKSettingsToDisk(RubiconConfig rubCfg)
		{
			string tmpDirectory = GetRubiconDirectory(rubCfg.SerialNumber);
			if (!Directory.Exists(tmpDirectory)) return;

			string xmlFile = Path.Combine(tmpDirectory, Resources.FolderName + rubCfg.SerialNumber + ".xml");
			// Creates an empty file first if none exists. The writer then opens the path and
			// replaces any earlier contents.
			if (!File.Exists(xmlFile)) File.Create(xmlFile).Close();

			XmlTextWriter xmlWriter = new XmlTextWriter(xmlFile, Encoding.Unicode);
			xmlWriter.WriteStartDocument();
			xmlWriter.WriteStartElement("Settings");

			xmlWriter.WriteStartElement(NODE_NAME);
			xmlWriter.WriteAttributeString("value", rubCfg.Name);
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement(NODE_COM);
			xmlWriter.WriteAttributeString("value", rubCfg.PortNumber.ToString());
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement(NODE_SPEED);
			xmlWriter.WriteAttributeString("value", rubCfg.BoudRate.ToString());
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement(NODE_VERSION);
			// Written as an int so the sbyte cast on load gets back the same value, including -1.
			xmlWriter.WriteAttributeString("value", ((int)rubCfg.Version).ToString());
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement(NODE_CONTYPE);
			xmlWriter.WriteAttributeString("value", ((int)rubCfg.ConnType).ToString());
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement(NODE_HOSTNAME);
			xmlWriter.WriteAttributeString("value", rubCfg.HostName.ToString());
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement(NODE_HOSTPORT);
			xmlWriter.WriteAttributeString("value", rubCfg.HostPort.ToString());
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement(NODE_INCOMINGTYPE);
			xmlWriter.WriteAttributeString("value", ((int)rubCfg.IncomingType).ToString());
			xmlWriter.WriteEndElement();
		
			xmlWriter.WriteStartElement(NODE_PROJECTAREAENABLENUMBERS);
			xmlWriter.WriteAttributeString("value", rubCfg.ProjectAreaEnableNumbers.ToString());
			xmlWriter.WriteEndElement();
		
			xmlWriter.WriteStartElement(NODE_PROJECTCOMPARECONFIG);
			xmlWriter.WriteAttributeString("value", rubCfg.ProjectCompareConfig.ToString());
			xmlWriter.WriteEndElement();
			
			xmlWriter.WriteStartElement(NODE_PACKETLOADINGCONFIG);
			xmlWriter.WriteAttributeString("value", rubCfg.PacketWriteConfig.ToString());
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement(NODE_PROJECTVIEWSTATISTIC);
			xmlWriter.WriteAttributeString("value", rubCfg.ProjectViewStatistic.ToString());
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement(NODE_PROJECTVIEWAREASTATUS);
			xmlWriter.WriteAttributeString("value", rubCfg.ProjectViewAreaStatus.ToString());
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("PacketFile");
			xmlWriter.WriteAttributeString("value", rubCfg.PacketFile);
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("PacketFileSrcVar");
			xmlWriter.WriteAttributeString("value", rubCfg.PacketFileSrcVar.ToString());
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("PacketWriteConfigArea");
			xmlWriter.WriteAttributeString("value", rubCfg.PacketWriteConfigArea.ToString());
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("PacketWriteConfigAreaI");
			xmlWriter.WriteAttributeString("value", rubCfg.PacketWriteConfigAreaI.ToString());
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("PacketWriteConfigAreaState");
			xmlWriter.WriteAttributeString("value", rubCfg.PacketWriteConfigAreaState.ToString());
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("PacketWriteConfigClear");
			xmlWriter.WriteAttributeString("value", rubCfg.PacketWriteConfigClear.ToString());
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("PacketWriteConfigUser");
			xmlWriter.WriteAttributeString("value", rubCfg.PacketWriteConfigUser.ToString());
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("ComparePath");
			xmlWriter.WriteAttributeString("value", rubCfg.ComparePath);
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("JSONPath");
			xmlWriter.WriteAttributeString("value", rubCfg.JSONPath);
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("ProjectInfLog");
			xmlWriter.WriteAttributeString("value", rubCfg.ProjectInfLog.ToString());
			xmlWriter.WriteEndElement();

			// Closes the Settings root element. The writer must be closed for the document to be
			// flushed to disk.
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndDocument();
			xmlWriter.Close();
		}

		#endregion

    }
}
