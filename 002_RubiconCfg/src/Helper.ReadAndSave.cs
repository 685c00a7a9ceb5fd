/*
 * Links the configurator's node tree to the device link. It decides which tree nodes are shown for
 * each hardware base version. It also maps a selected node to the link, request kind and numeric
 * parameter that identify its data, and uses that mapping to read from or write to disk or the
 * device. GetObjectToRead climbs Parent to the node holding a RubiconConfig, to a depth fixed by
 * the node's content type, and both read methods start from it. The save methods hand their
 * working values to GetObjectToSave by reference and then write. Results are strings, an empty one
 * counting as success when saving, and node State values change only after successful disk writes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Collections.ObjectModel;

using RubiconSrv.Data;
using RubiconSrv.Links;

using RubiconCfg.Properties;

using TimeZone = RubiconSrv.Data.TimeZone;


namespace RubiconCfg {
		#region ConfigHelper
		static internal partial class Helper {
				/// <summary>
				/// Looks only at the direct children of rvo and sorts them by content type. When
				/// several children share a type, the last one found is the one kept.
				/// </summary>
				internal static void ShowAndHideVisualTree(RubiconVisualObject rvo, RubiconLink.FirmwareVersion.HW_BASE_VERSION version) {
						RubiconVisualObject rvoIntIntrfc = null;
						RubiconVisualObject rvoModem = null;
						RubiconVisualObject rvoEth = null;
						RubiconVisualObject rvoPUDP = null;
						RubiconVisualObject rvoScripts = null;
						RubiconVisualObject rvoService = null;
            RubiconVisualObject rvoPeripheries = null;
            // RS485Line children are collected in a list because there can be several, and they
            // are hidden as a group.
            List<RubiconVisualObject> rs485Lines = new List<RubiconVisualObject>();
            RubiconVisualObject rvoRS485 = null;

						foreach (RubiconVisualObject child in rvo.Children) {
								// Content holding a boxed VIRTOBJECTTYPE marks a virtual grouping
								// node; only the scripts group is picked out here.
								if (child.Content is VIRTOBJECTTYPE) {
										VIRTOBJECTTYPE vot = (VIRTOBJECTTYPE) child.Content;
										switch (vot) {
										case VIRTOBJECTTYPE.VOT_SCRIPTS:
												rvoScripts = child;
                        break;
										}
                }
                else if (child.Content is AISettings )
                {
                  rvoIntIntrfc = child;
                }
                else if (child.Content is IPDeviceSettings)
                {
                  rvoEth = child;
                }
                else if (child.Content is RS232Settings )
                {
                  rvoModem = child;
                }
                else if (child.Content is SMSCommands )
                {
                  rvoService = child;
                }
                else if (child.Content is PeripheryConf)
                {
                  rvoPeripheries = child;
                }
                else if (child.Content is UDPServerSettings)
                {
                  rvoPUDP = child;
                }
                else if (child.Content is RS485Line )
                {
                  rs485Lines.Add(child);
                }
                else if (child.Content is RS485Settings)
                {
                  rvoRS485 = child;
                }
						}

						// If any of these seven nodes is absent the tree is left untouched. The
						// RS485 settings node and the RS485 lines are not part of this check.
						if (rvoIntIntrfc == null || rvoModem == null || rvoEth == null || rvoScripts == null || rvoService == null || rvoPeripheries == null || rvoPUDP == null) return;
						// Versions not listed below leave all visibility unchanged. Each listed
						// case sets all seven required nodes explicitly, so none of them keeps a
						// state from an earlier call.
						switch (version) {
            // For PPK, the internal interface node is the only one of these left visible;
            // everything else, including the RS485 lines, is collapsed.
            case RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPK:
                rvoIntIntrfc.Visible = Visibility.Visible;
                rvoModem.Visible = Visibility.Collapsed;
                rvoEth.Visible = Visibility.Collapsed;
                rvoScripts.Visible = Visibility.Collapsed;
                rvoService.Visible = Visibility.Collapsed;
                rvoPeripheries.Visible = Visibility.Collapsed;
                rvoPUDP.Visible = Visibility.Collapsed;
                foreach (var l in rs485Lines)
                {
                  l.Visible = Visibility.Collapsed;
                }
								break;

            case RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKM:
                rvoIntIntrfc.Visible = Visibility.Visible;
                rvoModem.Visible = Visibility.Collapsed;
                rvoEth.Visible = Visibility.Collapsed;
                rvoScripts.Visible = Visibility.Visible;
                rvoService.Visible = Visibility.Collapsed;
                rvoPeripheries.Visible = Visibility.Collapsed;
                rvoPUDP.Visible = Visibility.Collapsed;
                foreach (var l in rs485Lines)
                {
                  l.Visible = Visibility.Collapsed;
                }
								break;

						// PPKE shows all seven nodes but still collapses every RS485 line.
						case RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE:
                rvoIntIntrfc.Visible = Visibility.Visible;
                rvoModem.Visible = Visibility.Visible;
                rvoEth.Visible = Visibility.Visible;
                rvoScripts.Visible = Visibility.Visible;
                rvoService.Visible = Visibility.Visible;
                rvoPeripheries.Visible = Visibility.Visible;
                rvoPUDP.Visible = Visibility.Visible;
                foreach (var l in rs485Lines)
                {
                  l.Visible = Visibility.Collapsed;
                }
								break;

            // PPKTEBOX differs from PPKE by collapsing the internal interface and peripheries
            // nodes.
            case RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKTEBOX:
                rvoIntIntrfc.Visible = Visibility.Collapsed;
                rvoModem.Visible = Visibility.Visible;
                rvoEth.Visible = Visibility.Visible;
                rvoScripts.Visible = Visibility.Visible;
                rvoService.Visible = Visibility.Visible;
                rvoPeripheries.Visible = Visibility.Collapsed;
                rvoPUDP.Visible = Visibility.Visible;
                foreach (var l in rs485Lines)
                {
                  l.Visible = Visibility.Collapsed;
                }
								break;

            // PPKE9 matches PPKTEBOX for the seven nodes, but collapses the RS485 settings node
            // itself rather than the individual lines, which keep their current visibility.
            case RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9:
                rvoIntIntrfc.Visible = Visibility.Collapsed;
                rvoModem.Visible = Visibility.Visible;
                rvoEth.Visible = Visibility.Visible;
                rvoScripts.Visible = Visibility.Visible;
                rvoService.Visible = Visibility.Visible;
                rvoPeripheries.Visible = Visibility.Collapsed;
                rvoPUDP.Visible = Visibility.Visible;
                rvoRS485.Visible = Visibility.Collapsed;
                break;
						}
				}

				/// <summary>
				/// Resolves, for one node, the link that owns it, the request kind and a numeric
				/// parameter. link and prm are cleared first, but req is overwritten only on a
				/// matched branch. A caller's default (ALL_V2 in this file) therefore survives when
				/// nothing assigns it, for example for an RS485Line whose Line is outside 1–3. link
				/// stays null for unrecognised node types, which callers treat as nothing to read.
				/// </summary>
				internal static void GetObjectToRead(RubiconVisualObject rvo, out RubiconLink link, ref RubiconLink.CONFIGURATIONREQUEST req, ref ulong prm, string param = "") {
						link = null; prm = 0;
						// The root node holds the RubiconConfig itself; PPKE9 devices use the V4
						// full-configuration request and every other version uses V2.
						if (rvo.Content is RubiconConfig) {
								link = ((ConfigObject) (rvo.Content as RubiconConfig)).Rubicon;
								if (link.InitVersion == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9) {
										req = RubiconLink.CONFIGURATIONREQUEST.ALL_V4;
								}
								else {
										req = RubiconLink.CONFIGURATIONREQUEST.ALL_V2;
								}
						}
            else if (rvo.Content is AISettings || rvo.Content is RS485Settings || rvo.Content is RS485Line || rvo.Content is CommonSettings ||
              rvo.Content is Calendar || rvo.Content is IPDeviceSettings || rvo.Content is RS232Settings ||
              rvo.Content is SMSCommands || rvo.Content is UDPServerSettings || rvo.Content is PeripheryConf) {
								// These settings nodes sit directly under the root, so the link
								// comes from the parent's RubiconConfig.
								link = ((ConfigObject) (rvo.Parent.Content as RubiconConfig)).Rubicon;
                // PeripheryConf is assigned here and then matches nothing in the else-if chain
                // below, so PERIPHERYCONF stands.
                if (rvo.Content is PeripheryConf)
                {
                  req = RubiconLink.CONFIGURATIONREQUEST.PERIPHERYCONF;
                }
                if (rvo.Content is AISettings )
                {
                  req = RubiconLink.CONFIGURATIONREQUEST.AISETTINGS;
				}
				else if (rvo.Content is RS485Settings) {
						req = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS;
				}
				else if (rvo.Content is RS485Line) {
						RS485Line l = rvo.Content as RS485Line;
						switch (l.Line) {
						case 1:
								req = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS_1;
								break;
						case 2:
								req = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS_2;
								break;
						case 3:
								req = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS_3;
								break;
						}
				}
				else if (rvo.Content is CommonSettings) {
						req = RubiconLink.CONFIGURATIONREQUEST.COM_SETTINGS;
				}
				else if (rvo.Content is Calendar) {
						req = RubiconLink.CONFIGURATIONREQUEST.CALENDAR;
				}
				else if (rvo.Content is IPDeviceSettings) {
				    // Only the exact string "all" selects the full IP device list; the default
				    // empty param reads the IP settings block.
				    if(param=="all")
				    {
				        req = RubiconLink.CONFIGURATIONREQUEST.IP_DEVICES;
				    }
				    else
				    {
				      req = RubiconLink.CONFIGURATIONREQUEST.IPSETTINGS;
				    }
				}
				else if (rvo.Content is RS232Settings) {
						req = RubiconLink.CONFIGURATIONREQUEST.RS232_SETTINGS;
				}
				else if (rvo.Content is SMSCommands) {
						req = RubiconLink.CONFIGURATIONREQUEST.SMS;
				}
				else if (rvo.Content is UDPServerSettings) {
						req = RubiconLink.CONFIGURATIONREQUEST.UDPSETTINGS;
				}
				}
				else if (rvo.Content is VIRTOBJECTTYPE) {
						VIRTOBJECTTYPE vot = (VIRTOBJECTTYPE) rvo.Content;
						// Only these four virtual groups resolve to a link; any other group value
						// leaves link null.
						switch (vot) {
						case VIRTOBJECTTYPE.VOT_AREAS:
						case VIRTOBJECTTYPE.VOT_AL:
						case VIRTOBJECTTYPE.VOT_USERS:
						case VIRTOBJECTTYPE.VOT_SCRIPTS:
								link = ((ConfigObject) (rvo.Parent.Content as RubiconConfig)).Rubicon;

								switch (vot) {
								case VIRTOBJECTTYPE.VOT_AREAS:
										if (link.InitVersion == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9) {
												req = RubiconLink.CONFIGURATIONREQUEST.ALL_AREAS_V4;
										}
										else {
												req = RubiconLink.CONFIGURATIONREQUEST.ALL_AREAS_V2;
										}
										break;
								case VIRTOBJECTTYPE.VOT_AL:
										if (link.InitVersion == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9) {
												req = RubiconLink.CONFIGURATIONREQUEST.ACCESSLEVELS_V4;
										}
										else {
												req = RubiconLink.CONFIGURATIONREQUEST.ACCESSLEVELS;
										}
										break;
								case VIRTOBJECTTYPE.VOT_USERS:
										if (link.InitVersion == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9) {
												req = RubiconLink.CONFIGURATIONREQUEST.USERS_V4;
										}
										else {
												req = RubiconLink.CONFIGURATIONREQUEST.USERS_V2;
										}
										break;
								case VIRTOBJECTTYPE.VOT_SCRIPTS:
										req = RubiconLink.CONFIGURATIONREQUEST.SCRIPTS;
										break;
								}
								break;
						}
				}
				else if (rvo.Content is Area || rvo.Content is AccessLevel || rvo.Content is Script || rvo.Content is UserDB || rvo.Content is TimeZone || (rvo.Content is WireSettingsMerge && rvo.Parent.Content is AISettings)) {
						link = ((ConfigObject) (rvo.Parent.Parent.Content as RubiconConfig)).Rubicon;
						if (rvo.Content is Area) {
								req = RubiconLink.CONFIGURATIONREQUEST.ONE_AREA;
								prm = (rvo.Content as Area).AreaID;
						}
						else if (rvo.Content is AccessLevel) {
								if (link.InitVersion == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9) {
										req = RubiconLink.CONFIGURATIONREQUEST.ACCESSLEVELS_V4;
								}
								else {
										req = RubiconLink.CONFIGURATIONREQUEST.ACCESSLEVELS;
								}
								// The parameter selects the single access level, with FullId cast
								// to ulong.
								prm = (ulong) (rvo.Content as AccessLevel).FullId;
						}
						else if (rvo.Content is Script) {
								req = RubiconLink.CONFIGURATIONREQUEST.SCRIPTS;
								prm = (rvo.Content as Script).FileID;
						}
						else if (rvo.Content is UserDB) {
								if (link.InitVersion == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9) {
										req = RubiconLink.CONFIGURATIONREQUEST.USERS_V4;
								}
								else {
										req = RubiconLink.CONFIGURATIONREQUEST.USERS_V2;
								}
								// Users are requested as a whole, with no item parameter,
								// whichever UserDB node is selected.
								prm = 0;
						}
						else if (rvo.Content is TimeZone) {
								req = RubiconLink.CONFIGURATIONREQUEST.TIMEZONE;
								// The time zone number is ORed into a fixed base, so number 3
								// gives 0x6203.
								prm = (ulong) (0x6200 | (rvo.Content as TimeZone).Number);
						}
						else if (rvo.Content is WireSettingsMerge) {
								req = RubiconLink.CONFIGURATIONREQUEST.WIRESETTINGS_V2;
								// The wire index comes from the node's display name: a name
								// containing the Resources.Wire1 text gives 1, and any other name
								// gives 2.
								prm = (rvo.Name.IndexOf(Resources.Wire1) >= 0) ? 1UL : 2UL;
						}
				}
				else if (rvo.Content is TCO || rvo.Content is AreaLink) {
						// TCO and AreaLink nodes use their parent's request. The optional param is
						// not passed on in this recursive call.
						Helper.GetObjectToRead(rvo.Parent, out link, ref req, ref prm);
				}
				else if (rvo.Content is Hardware) {
						// Hardware keyed by FileID reads as one networked device when under an
						// RS485 line, and reads the RS485 settings under any other parent.
						link = ((ConfigObject) (rvo.Parent.Parent.Content as RubiconConfig)).Rubicon;
						prm = (rvo.Content as Hardware).FileID;
						if (rvo.Parent.Content is RS485Line) {
								req = RubiconLink.CONFIGURATIONREQUEST.RS485_NDEVICE;
						}
						else {
								req = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS;
						}
				}
                else if (rvo.Content is IpHardware)
                {
                    link = ((ConfigObject)(rvo.Parent.Parent.Content as RubiconConfig)).Rubicon;
                    req = RubiconLink.CONFIGURATIONREQUEST.IP_DEVICES;
                    prm = (rvo.Content as IpHardware).FileId;
                }
                else if (rvo.Content is WireSettingsMerge && rvo.Parent.Content is KA2) {
						// A WireSettingsMerge under KA2 is resolved through its KA2 parent.
						Helper.GetObjectToRead(rvo.Parent, out link, ref req, ref prm);
				}
		}

				/// <summary>
				/// Returns the link's result string. When the node maps to no link, it returns null
				/// and rc stays null. A fresh RubiconContent tagged with the link's version
				/// receives the data.
				/// </summary>
				internal static string ReadObjectFromDisk(RubiconVisualObject rvo, out RubiconLink.RubiconContent rc) {
						string ret = null;
						RubiconLink link = null;
						RubiconLink.CONFIGURATIONREQUEST req = RubiconLink.CONFIGURATIONREQUEST.ALL_V2;
						ulong prm = 0;

						Helper.GetObjectToRead(rvo, out link, ref req, ref prm);
						rc = null;
						if (link != null) {
								rc = new RubiconLink.RubiconContent(link.InitVersion);
								ret = link.ReadConfigurationFromDisk(req, prm, rc);
						}

						return ret;
				}

				/// <summary>
				/// Works like the disk read but goes over the link with progress reporting.
				/// Exceptions from resolution or from the read are returned as their message
				/// instead of being rethrown, so callers must inspect the string.
				/// </summary>
				internal static string ReadObjectFromDevice(RubiconVisualObject rvo, out RubiconLink.RubiconContent rc, RubiconLink.OnProgressChanged progress, string param = "") {
						string ret = null;
						rc = null;
						try {
								RubiconLink link = null;
								RubiconLink.CONFIGURATIONREQUEST req = RubiconLink.CONFIGURATIONREQUEST.ALL_V2;
								ulong prm = 0;

								Helper.GetObjectToRead(rvo, out link, ref req, ref prm, param: param);
								rc = null;
								// Without a link the node cannot be read, and both ret and rc stay
								// null.
								if (link != null) {
										// A selected UserDB reads itself through DoRead, and rc is
										// built to hold just that object, so callers get the same
										// list shape as a bulk user read.
										if (rvo != null && rvo.Content is UserDB &&
												(req == RubiconLink.CONFIGURATIONREQUEST.USERS_V2 || req == RubiconLink.CONFIGURATIONREQUEST.USERS_V4)) {
												RETCODE code = (rvo.Content as UserDB).DoRead(link);
												ret = RubiconLink.ConvertRetCodeToString(code);
												rc = new RubiconLink.RubiconContent(link.InitVersion);
												rc.ListofUsers_v2 = new List<UserDB>();
												rc.ListofUsers_v2.Add(rvo.Content as UserDB);
										}
										else {
												rc = new RubiconLink.RubiconContent(link.InitVersion);
												ret = link.ReadConfiguration(req, prm, rc, progress);
										}
								}
						}
						catch (Exception e) { ret = e.Message; }
						return ret;
				}

				/// <summary>
				/// For an addressable analog TCO, finds the wire settings of its line. When an
				/// entry with the TCO's address exists, it copies that entry's Type into sisAddr
				/// and renames the tree node. Non-addressable TCOs and unmatched addresses leave
				/// everything unchanged.
				/// </summary>
				internal static void RefreshTCOSisAddr(TCO tco, RubiconVisualObject rvoTCO, RubiconVisualObject rvoArea) {
						if (TCO.isAddrAnalogTCO(tco.ID)) {
								WireSettings ws = null;
								byte lineNum = TCO.addrGetLineNumber(tco.ID);
								if (tco.WithoutSnid) {
										// Without a serial id, ND 0 selects the internal
										// interface's wires; any other ND is the FileID of a KA2
										// under an RS485 line.
										if (tco.ND == 0) {
												// rvoArea.Parent.Parent is the config root, two
												// levels above the area node.
												foreach (RubiconVisualObject rvo in rvoArea.Parent.Parent.Children) {
														if (rvo.Content is AISettings) {
														        WireSettingsMerge ms = rvo.Children[lineNum-1].Content as WireSettingsMerge;
														        // If the child at that index is not a
														        // WireSettingsMerge, the search stops with ws still
														        // null, so nothing is renamed.
														        if(ms == null)break;
                                    ws = ms.WireSettingsLocal;
                                    break;
														}
												}
										}
										else {
												foreach (RubiconVisualObject rvoL in rvoArea.Parent.Parent.Children) {
														if (rvoL.Content is RS485Line) {
																foreach (RubiconVisualObject rvoK in rvoL.Children) {
																		if (rvoK.Content is KA2 && ((KA2) (rvoK.Content as KA2)).FileID == tco.ND) {
                                        WireSettingsMerge ms = rvoK.Children[lineNum-1].Content as WireSettingsMerge;
                                        if(ms == null)break;
                                        ws = ms.WireSettingsLocal;
                                        break;
																		}
																}
														}
												}
										}
								}
								else if (tco.DeviceID.HardwareType == HARDWARETYPE.HT_PPK) {
										foreach (RubiconVisualObject rvoI in rvoArea.Parent.Parent.Children) {
												if (rvoI.Content is AISettings ) {
													WireSettingsMerge ms = rvoI.Children[lineNum-1].Content as WireSettingsMerge;
													if(ms == null)break;
                          ws = ms.WireSettingsLocal;
                          break;
												}
										}
								}
								else if (tco.DeviceID.HardwareType == HARDWARETYPE.HT_KA2) {
										foreach (RubiconVisualObject rvoL in rvoArea.Parent.Parent.Children) {
												if (rvoL.Content is RS485Settings) {
														foreach (RubiconVisualObject rvoK in rvoL.Children) {
																// KA2 units here are matched by ComplexID, not by
																// FileID as in the serial-less case.
																if (rvoK.Content is KA2 && ((KA2) (rvoK.Content as KA2)).ID.ComplexID == tco.DeviceID.ComplexID) {
                                  WireSettingsMerge ms = rvoK.Children[lineNum-1].Content as WireSettingsMerge;
                                  if(ms == null)break;
                                  ws = ms.WireSettingsLocal;
                                  break;
																}
														}
														// Only the first RS485Settings node is searched,
														// whether or not a matching KA2 was found in it.
														break;
												}
										}
								}
								if (ws != null) {
										byte addr = TCO.addrGetAddress(tco.ID);
										foreach (WireSettings.SNElement e in ws.SerialNumbers) {
												if (e.Address == addr) {
														tco.sisAddr = e.Type;
														// A user-edited name is used only for TCOs without a
														// serial id, and only when it is non-empty;
														// otherwise the name is rebuilt from ToString.
														if (tco.WithoutSnid && tco.NameEditable != "") {
																rvoTCO.Name = tco.NameEditable;
														}
														else {
																rvoTCO.Name = tco.ToString();
														}
														break;
												}
										}
								}
						}
				}

				/// <summary>
				/// Returns the full names of all nodes in OS_NOTSAVED state anywhere in the given
				/// collection and below it. They come in depth-first order, each parent before its
				/// children. An empty list means nothing is pending.
				/// </summary>
				internal static List<string> IsNeedSaved(ObservableCollection<RubiconVisualObject> objects) {
						List<string> res = new List<string>();

						FindNotSaveObjects(objects, ref res);

						return res;
				}

				static void FindNotSaveObjects(ObservableCollection<RubiconVisualObject> objects, ref List<string> res) {
						foreach (RubiconVisualObject rvo in objects) {
								if (rvo.State == RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED) {
										res.Add(rvo.FullName);
								}
								// Recursion runs for every node regardless of its own state, so
								// unsaved descendants of saved nodes are still reported.
								FindNotSaveObjects(rvo.Children, ref res);
						}
				}

				/// <summary>
				/// When rvo is the root config node, its link and full-configuration request are
				/// preset. When rvo is null, a prm of "PPKE9" is the only way to pick the V4
				/// request. GetObjectToSave then receives all working values by reference and can
				/// change rvo, link, req, rc, ret and e before the write.
				/// </summary>
				internal static string SaveObjectToDisk(RubiconVisualObject rvo, RubiconVisualObject parent, object content, ref RubiconLink.RubiconContent rc, string prm) {
						RubiconLink link = null;
						string ret = null;
						RubiconLink.CONFIGURATIONREQUEST req = RubiconLink.CONFIGURATIONREQUEST.ALL_V2;

						if (rvo != null) {
								if (rvo.Content is RubiconConfig) {
										link = ((ConfigObject) (rvo.Content as RubiconConfig)).Rubicon;
										if (link.InitVersion == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9) {
												req = RubiconLink.CONFIGURATIONREQUEST.ALL_V4;
										}
								}
						}
						else {
								if (prm == "PPKE9") {
										req = RubiconLink.CONFIGURATIONREQUEST.ALL_V4;
								}
						}

						// e carries the numeric item parameter that is passed to the write.
						ulong e = 0;

						GetObjectToSave(ref rvo, parent, content, ref rc, prm, ref link, ref ret, ref req, ref e);

						if (link != null) {
								// rc must be non-null once a link is found, since its Version is
								// set to the link's version just before writing.
								rc.Version = link.InitVersion;
								ret = link.WriteConfigurationToDisk(req, e, rc);
								// An empty result string means the write succeeded; only then are
								// node states updated.
								if (ret == "") {
										if (req == RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS) {
												if (rvo != null && ret == "") {
														rvo.State = RubiconVisualObject.OBJECTSTATE.OS_SAVED;
												}
										}
										// After all areas are written, every area child is marked
										// written, but the areas node itself is left unchanged.
										if (req == RubiconLink.CONFIGURATIONREQUEST.ALL_AREAS_V2 || req == RubiconLink.CONFIGURATIONREQUEST.ALL_AREAS_V4) {
												if (rvo != null && ret == "") {
														foreach (RubiconVisualObject rvoObj in rvo.Children) {
																rvoObj.State = RubiconVisualObject.OBJECTSTATE.OS_WRITED;
														}
												}
										}
										if (req == RubiconLink.CONFIGURATIONREQUEST.USERS_V2 || req == RubiconLink.CONFIGURATIONREQUEST.USERS_V4) {
												if (rvo != null && ret == "") {
														// When a single UserDB is selected, its parent users
														// node and all of that node's children are marked
														// written, since users are written as a whole.
														var users = rvo.Content is UserDB ? rvo.Parent : rvo;
														users.State = RubiconVisualObject.OBJECTSTATE.OS_WRITED;
														foreach (RubiconVisualObject rvoObj in users.Children) {
																rvoObj.State = RubiconVisualObject.OBJECTSTATE.OS_WRITED;
														}
												}
										}
								}
						}
						if (rvo != null) {
								// Regardless of request kind, a successful save marks a
								// file-packable node as saved. When no link was found, ret is
								// whatever GetObjectToSave left, which starts as null.
								if (ret == "" && rvo.isFilepackable()) {
										rvo.State = RubiconVisualObject.OBJECTSTATE.OS_SAVED;
								}
						}

						return ret;
				}

				/// <summary>
				/// Resolves the same way as the disk save but writes over the link with progress
				/// reporting. Unlike the disk save, it has no prm fallback when rvo is null and
				/// changes no node states. Exceptions are turned into their message.
				/// </summary>
				internal static string SaveObjectToDevice(RubiconVisualObject rvo, RubiconVisualObject parent, object content, ref RubiconLink.RubiconContent rc, string prm, RubiconLink.OnProgressChanged progress) {
						RubiconLink link = null;
						string ret = null;
						RubiconLink.CONFIGURATIONREQUEST req = RubiconLink.CONFIGURATIONREQUEST.ALL_V2;

						if (rvo != null) {
								if (rvo.Content is RubiconConfig) {
										link = ((ConfigObject) (rvo.Content as RubiconConfig)).Rubicon;
										if (link.InitVersion == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9) {
												req = RubiconLink.CONFIGURATIONREQUEST.ALL_V4;
										}
								}
						}

						ulong e = 0;

						try {
								GetObjectToSave(ref rvo, parent, content, ref rc, prm, ref link, ref ret, ref req, ref e);
								if (link != null) {
										if (rvo != null && rvo.Content is UserDB &&
												(req == RubiconLink.CONFIGURATIONREQUEST.USERS_V2 || req == RubiconLink.CONFIGURATIONREQUEST.USERS_V4)) {
												// Users are written through DoWrite on the selected
												// UserDB, mirroring the device read path.
												RETCODE code = (rvo.Content as UserDB).DoWrite(link);
												ret = RubiconLink.ConvertRetCodeToString(code);
										}
										else {
												rc.Version = link.InitVersion;
												// The link's result is returned directly from inside
												// the try, skipping the shared return below.
												return link.WriteConfiguration(req, e, rc, progress);
										}
								}
						}
						catch (Exception i) { ret = i.Message; }
						return ret;
				}
		}
		#endregion
}
