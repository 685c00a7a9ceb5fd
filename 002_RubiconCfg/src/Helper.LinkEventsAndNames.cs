/*
 * Keeps the device configuration tree in step with a connected device and answers lookups over
 * that tree. When a device connects, a worker thread can upload an area, access level and user
 * from a packet file, reload and save the device configuration for comparison, or request area
 * statuses. The status request lists are built by walking the tree in a V3 (SNID) or V4 (NDID)
 * form. The lookup helpers each find a group node under a device node and turn its children into
 * name/ID lists for the dialogs. Window updates go through MainWindow._Window, and tree changes
 * made from the worker are marshalled to the window's Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using RubiconSrv.Data;
using RubiconSrv.Links;

namespace RubiconCfg
{
	static partial class Helper
	{	
		/// <summary>
		/// Replaces each node's content with a fresh default object of the same kind, walking the
		/// whole subtree. Nodes whose children are cleared here are left with no children, so the
		/// recursive call at the end of the loop does nothing for them. The if/else chain stops at
		/// the first type that matches. Content of any other type is kept, and the walk goes on
		/// into its children.
		/// </summary>
		internal static void ClearConfigurationRecurcive(ObservableCollection<RubiconVisualObject> list)
		{
			foreach (RubiconVisualObject item in list)
			{
				if (item.Content is CommonSettings)
					item.Content = new CommonSettings();
				else
					if (item.Content is AISettings)
						item.Content = new AISettings();
				else
					if (item.Content is RS485Settings)
					{
						item.Content = new RS485Settings(0);
						item.Children.Clear(); //clear child
					}
				else
					if (item.Content is RS485Line)
					{
						// The line number is read before the content is replaced, so the reset
						// node stays bound to the same RS485 line.
						int line = (item.Content as RS485Line).Line;
						item.Content = new RS485Line(line);
						item.Children.Clear(); //clear child
					}
				else
					if (item.Content is Calendar)
					{
						item.Content = new Calendar();
						item.Children.Clear(); //clear child
					}
				else
					if (item.Content is VIRTOBJECTTYPE)
					{
						// Virtual group nodes keep their content. The areas, access-level and
						// users groups lose all their children, and every other group kind is only
						// descended into.
						switch ((VIRTOBJECTTYPE)item.Content)
						{
							case VIRTOBJECTTYPE.VOT_AREAS:
							case VIRTOBJECTTYPE.VOT_AL:
							case VIRTOBJECTTYPE.VOT_USERS:
								item.Children.Clear(); //clear child
								break;
						}
					}
				else
					if (item.Content is WireSettingsMerge)
						item.Content = new WireSettingsMerge(new WireSettings(), null);
				else
					if (item.Content is Area)
					{
						// The new Area keeps the old AreaID, so the node still stands for the same
						// area after the reset.
						item.Content = new Area(2, (item.Content as Area).AreaID);
						item.Children.Clear(); //clear child
					}
				// Runs after the reset, so it only reaches children that were kept.
				ClearConfigurationRecurcive(item.Children);
			}
		}

		/// <summary>
		/// Joins the configured base path with the resource folder name followed by the number. For
		/// example, a base path "D:\cfg" and num 7 give "D:\cfg\&lt;FolderName&gt;7".
		/// </summary>
		internal static String GetRubiconDirectory(UInt32 num)
		{
			String _path = RubiconCfg.Properties.Settings.Default.Path;
			String resPath = System.IO.Path.Combine(_path, RubiconCfg.Properties.Resources.FolderName + num);
			return resPath;
		}

		/// <summary>
		/// This handler and the two below pass the device id and the received array straight to the
		/// main window.
		/// </summary>
		internal static void link_NewLogEvent(RubiconSrv.Data.LogEvent[] evt,ulong id)
		{
			MainWindow._Window.NewEvents(id, evt);
		}

		internal static void link_NewstatusesEvent(RubiconSrv.Data.RequestedStatus[] statuses, ulong id)
		{
			MainWindow._Window.NewStatuses(id, statuses);
		}

		internal static void link_NewstatusesEventV4(RubiconSrv.Data.RequestedStatusV4[] statuses, ulong id)
		{
			MainWindow._Window.NewStatusesV4(id, statuses);
		}

		/// <summary>
		/// Adds one entry for each direct TCO child of an area node. Each entry is tagged with the
		/// given area SNID and carries the TCO's own SNID and text. Other children are skipped and
		/// the walk does not recurse.
		/// </summary>
		internal static void FillRequestTCOStrcut(List<RubiconLink.RequestStruct> list, RubiconVisualObject item, ConfigObject.SNID areasnid)
		{
			foreach (RubiconVisualObject tco in item.Children)
			{
				if (tco.Content is TCO)
				{
					TCO tcoimp = (TCO)tco.Content;
					Area arimp = (Area)item.Content;
					list.Add(new RubiconLink.RequestStruct { areaSNID = areasnid, technicSNID = tcoimp.ObjSNID, Name = tcoimp.ToString() });
				}
			}
		}

		/// <summary>
		/// Walks the device tree to build V3 status requests. Every entry it adds at this level has
		/// areaSNID (0,0). The sn parameter is the serial that areas are keyed under: it starts as
		/// the device's complex ID and switches to a module's complex ID below a Hardware node.
		/// Nodes of any other type are descended into with the same sn.
		/// </summary>
		internal static void FillRequestAreaStruct(List<RubiconLink.RequestStruct> list, RubiconVisualObject item, uint sn)
		{
			foreach (RubiconVisualObject child in item.Children)
			{
				if (child.Content is WireSettingsMerge)
				{
					WireSettingsMerge wtco = (WireSettingsMerge)child.Content;
					// Wire nodes are told apart only by a substring of their name: Wire1 gives
					// node 0xA000 and Wire2 gives 0xB000. A name containing both matches Wire1,
					// and a name containing neither adds nothing.
					if (child.Name.IndexOf(RubiconCfg.Properties.Resources.Wire1) >= 0)
						list.Add(new RubiconLink.RequestStruct { areaSNID = new ConfigObject.SNID(0, 0), technicSNID = new ConfigObject.SNID(sn, (ushort)0xA000), Name = "" });
					else
						if (child.Name.IndexOf(RubiconCfg.Properties.Resources.Wire2) >= 0)
							list.Add(new RubiconLink.RequestStruct { areaSNID = new ConfigObject.SNID(0, 0), technicSNID = new ConfigObject.SNID(sn, (ushort)0xB000), Name = "" });
				}
				else
					if (child.Content is Hardware)
				{
					Hardware hard = (Hardware)child.Content;
					// The module itself is requested with second part 0, and areas beneath it are
					// keyed by the module's complex ID, not by the device's.
					ConfigObject.SNID snid = new ConfigObject.SNID(hard.ID.ComplexID, 0);
					list.Add(new RubiconLink.RequestStruct { areaSNID = new ConfigObject.SNID(0, 0), technicSNID = snid, Name = "" });
					FillRequestAreaStruct(list, child, hard.ID.ComplexID);
				}
				else
					if (child.Content is Area)
				{
					Area ar = (Area)child.Content;
					// For example, with sn = S and area ID 3, SNID(S,3) is the area's own entry
					// and also the areaSNID of every TCO under it.
					ConfigObject.SNID snid = new ConfigObject.SNID(sn, ar.ObjSNID.ID);
					list.Add(new RubiconLink.RequestStruct { areaSNID = new ConfigObject.SNID(0, 0), technicSNID = snid, Name = ar.Name });
					FillRequestTCOStrcut(list, child, snid);
				}
				else
					FillRequestAreaStruct(list, child, sn);
			}
		}

		/// <summary>
		/// The V4 form of the TCO collector: each direct TCO child adds its NDID under the given
		/// area NDID.
		/// </summary>
		internal static void FillRequestTCOStrcutV4(List<RubiconLink.RequestStructV4> list, RubiconVisualObject item, ConfigObject.NDID ndid)
		{
			foreach (RubiconVisualObject tco in item.Children)
			{
				if (tco.Content is TCO)
				{
					TCO tcoimp = (TCO)tco.Content;
					Area arimp = (Area)item.Content;
					list.Add(new RubiconLink.RequestStructV4() { area = ndid, node = tcoimp.ObjNDID, Name = tcoimp.ToString() });
				}
			}
		}

		/// <summary>
		/// The V4 form of the area walk. A Hardware node is keyed by its FileID. An area is keyed
		/// by NDID(0, AreaID) whatever sn is, so sn only reaches the wire entries.
		/// </summary>
		internal static void FillRequestAreaStructV4(List<RubiconLink.RequestStructV4> list, RubiconVisualObject item, ushort sn)
		{
			foreach (RubiconVisualObject child in item.Children)
			{
				if (child.Content is WireSettingsMerge)
				{
					WireSettingsMerge wtco = (WireSettingsMerge)child.Content;
					if (child.Name.IndexOf(RubiconCfg.Properties.Resources.Wire1) >= 0)
						list.Add(new RubiconLink.RequestStructV4 { area = new ConfigObject.NDID(0, 0), node = new ConfigObject.NDID(sn, (ushort)0xA000), Name = "" });
					else
						if (child.Name.IndexOf(RubiconCfg.Properties.Resources.Wire2) >= 0)
							list.Add(new RubiconLink.RequestStructV4 { area = new ConfigObject.NDID(0, 0), node = new ConfigObject.NDID(sn, (ushort)0xB000), Name = "" });
				}
				else
					if (child.Content is Hardware)
				{
					Hardware hard = (Hardware)child.Content;
					ConfigObject.NDID ndid = new ConfigObject.NDID(hard.FileID, 0);
					list.Add(new RubiconLink.RequestStructV4 { area = new ConfigObject.NDID(0, 0), node = ndid, Name = "" });
					FillRequestAreaStructV4(list, child, hard.FileID);
				}
				else
					if (child.Content is Area)
				{
					Area ar = (Area)child.Content;
					ConfigObject.NDID ndid = new ConfigObject.NDID(0, ar.AreaID);
					list.Add(new RubiconLink.RequestStructV4 { area = new ConfigObject.NDID(0, 0), node = ndid, Name = ar.Name });
					FillRequestTCOStrcutV4(list, child, ndid);
				}
				else
					FillRequestAreaStructV4(list, child, sn);
			}
		}

		/// <summary>
		/// Handles a connect or disconnect report for the device whose serial number equals id. It
		/// first clears LastError and refreshes the icon. If an error message is given, it is
		/// stored, shown in the status line and shown in a message box. A connect starts the
		/// background work chosen by the project flags, and a disconnect resets the area statuses.
		/// </summary>
		internal static void link_ConnectStateChanged(bool state, ulong id, String err)
		{
			foreach (RubiconVisualObject item in MainWindow._objects)
			{
				// Every entry in MainWindow._objects has to hold a RubiconConfig. Otherwise the
				// as-cast gives null and reading SerialNumber throws.
				if ((item.Content as RubiconSrv.Data.RubiconConfig).SerialNumber == id)
				{
					(item.Content as RubiconConfig).LastError = "";
					// Raised after LastError is cleared so that the bound icon is read again.
					item.ChangeProperty("ImgUri");
					if (!String.IsNullOrEmpty(err))
					{
						(item.Content as RubiconConfig).LastError = err;
						MainWindow._Window.ChangeStatus(100, (item.Content as RubiconConfig).Name + ": " + err, "", -1, true);
						// BeginInvoke queues the message box on the window thread and returns at
						// once, so the caller is not held while the box is open.
						MainWindow._Window.Dispatcher.BeginInvoke((Action)delegate()
						{
							RubiconSrv.Win32.MessageBox.Show(MainWindow._Window, err, "Ошибка", RubiconSrv.Win32.MessageBox.Buttons.OK, RubiconSrv.Win32.MessageBox.Icon.Error);
						});
					}
					else
					{
						MainWindow._Window.ChangeStatus(100, (item.Content as RubiconConfig).Name + (state ? ": Подключено!" : ": Отключено!"), "", 3000, false);
						if (state)
						{
							RubiconSrv.Data.RubiconConfig cfg = item.Content as RubiconSrv.Data.RubiconConfig;
							cfg.Rubicon.ResetEventIndex();
							// Background work starts only when at least one of the four project
							// flags is set; otherwise the status just reads connected.
							if (cfg != null)
								if (cfg.ProjectCompareConfig || cfg.ProjectViewAreaStatus || cfg.ProjectViewStatistic || cfg.PacketWriteConfig)
								{
									// Only one status text is shown. Packet write comes first,
									// then compare, then area status. A connection with only the
									// statistic flag gets no specific text here.
									if (cfg.PacketWriteConfig)
										MainWindow._Window.ChangeStatus(100, (item.Content as RubiconConfig).Name + ": Подключена, пакетная загрузка  конфигурации...", "", 20000, false);
									else
										if (cfg.ProjectCompareConfig)
											MainWindow._Window.ChangeStatus(100, (item.Content as RubiconConfig).Name + ": Подключено, сравнение конфигурации...", "", 20000, false);
										else
											if (cfg.ProjectViewAreaStatus)
												MainWindow._Window.ChangeStatus(100, (item.Content as RubiconConfig).Name + ": Подключено, запрос статусов...", "", 20000, false);
									// Both lists are built on the calling thread before the worker
									// starts, and they stay empty unless area statuses are
									// requested.
									List<RubiconLink.RequestStruct> request = new List<RubiconLink.RequestStruct>();
									List<RubiconLink.RequestStructV4> requestV4 = new List<RubiconLink.RequestStructV4>();
									if (cfg.ProjectViewAreaStatus)
									{
										// WithoutSnid picks the V4 walk, which starts with serial
										// 0. The V3 walk starts from the complex ID of an HT_PPK
										// hardware ID made from the device's serial number.
										if (cfg.Rubicon.WithoutSnid)
											FillRequestAreaStructV4(requestV4, item, 0);
										else
											FillRequestAreaStruct(request, item, new HardwareID(HARDWARETYPE.HT_PPK, (ushort)cfg.SerialNumber).ComplexID);
									}

									// The worker runs up to three stages in order: packet upload,
									// then either configuration compare or one status request.
									// Tree changes that must happen on the window thread are sent
									// through Dispatcher.Invoke.
									new System.Threading.Thread(delegate()
									{
										if (cfg.PacketWriteConfig)
										{
											System.IO.FileStream fs = null;
											try
											{
												// A file that cannot be opened is ignored here.
												// PacketWriteConfig is then turned off, so the
												// compare stage below does only one pass and takes
												// the non-packet branches.
												fs = new System.IO.FileStream(cfg.PacketFile, System.IO.FileMode.Open);
											}
											catch (Exception)
											{
											}
											if (fs == null)
											{
												cfg.PacketWriteConfig = false;
											}
											else
											{
												// Loads the file into a T38Visitors of the chosen
												// variant: PacketFileSrcVar 0 uses TempPortV3, any
												// other value uses TempPortV4. The first loaded area
												// and access level then replace the tree slots at
												// index PacketWriteConfigAreaI and are sent to the
												// device inside one RequestStart/RequestDone
												// bracket.
												if (cfg.PacketWriteConfigArea)
												{
													cfg.Rubicon.RequestStart();
													T38Visitors myvis = new T38Visitors(cfg.PacketFileSrcVar, cfg.PacketFileSrcVar == 0 ? RubiconCfg.Properties.Resources.TempPortV3 : RubiconCfg.Properties.Resources.TempPortV4, 0, 0);
													myvis.Level = 0;

													ConfigurationXMLLoader loader = new ConfigurationXMLLoader(myvis);
													loader.Load(fs);

													RubiconVisualObject areas;
													RubiconVisualObject tcos;
													RubiconVisualObject accessLevels;
													RubiconVisualObject access;
													// First throws if the device node has no areas group
													// or access-level group, and the indexers throw if
													// PacketWriteConfigAreaI is beyond their children.
													areas = item.Children.First(x => x.Content is VIRTOBJECTTYPE && (VIRTOBJECTTYPE)x.Content == VIRTOBJECTTYPE.VOT_AREAS);
													tcos = areas.Children[(int)cfg.PacketWriteConfigAreaI];
													accessLevels = item.Children.First(x => x.Content is VIRTOBJECTTYPE && (VIRTOBJECTTYPE)x.Content == VIRTOBJECTTYPE.VOT_AL);
													access = accessLevels.Children[(int)cfg.PacketWriteConfigAreaI];

													if (cfg.PacketFileSrcVar == 0)
													{
														if (myvis.Areas.Count > 0)
														{
															Area area = myvis.Areas[0];
															// The loaded area takes the AreaID of the slot it
															// replaces, so it overwrites that area on the device
															// and does not add a new one.
															area.AreaID = (tcos.Content as Area).AreaID;

															tcos.ChangeContent(area);

															// The access level is taken from index 0 without its
															// own count check. It relies on the file holding an
															// access level whenever it holds an area.
															access.ChangeContent(myvis.AccessLevels[0]);
														}
														else
														{
															cfg.PacketWriteConfigAreaState = false;
															MainWindow._Window.ChangeStatus(100, (item.Content as RubiconConfig).Name + ": пакетная загрузка  конфигурации, в файле нет области", "", 20000);
														}
													}
													else
													{
														if (myvis.Areas.Count > 0)
														{
															Area area = myvis.Areas[0];
															area.AreaID = (tcos.Content as Area).AreaID;

															tcos.ChangeContent(area);

															access.ChangeContent(myvis.AccessLevels[0]);
														}
														else
														{
															cfg.PacketWriteConfigAreaState = false;
															MainWindow._Window.ChangeStatus(100, (item.Content as RubiconConfig).Name + ": пакетная загрузка  конфигурации, в файле нет области", "", 20000);
														}
													}

													// The device's non-empty WIDs (variant 0) or AIDs
													// (other variants) are collected into a list first.
													// The sends then run in a second loop, after the
													// enumeration of the device's list has finished.
													if (cfg.PacketFileSrcVar == 0)
													{
														List<WID> toWidDel = new List<WID>();
														WIDList wid = (WIDList)cfg.Rubicon.OtherObjs[(int)MODIFICATIONREQUEST.MR_WIEGANDLIST];
														foreach (WID w in wid.wids)
														{
															if (!w.IsEmpty) toWidDel.Add(w);
														}
														foreach (WID w in toWidDel)
														{
															cfg.Rubicon.SendWID(w, null, false);
														}
													}
													else
													{
														List<AID> toAidDel = new List<AID>();
														AIDList aid = (AIDList)cfg.Rubicon.OtherObjs[(int)MODIFICATIONREQUEST.MR_AIDLISTV4];
														foreach (AID a in aid.aids)
														{
															if (!a.Empty) toAidDel.Add(a);
														}
														foreach (AID a in toAidDel)
														{
															// In this branch PacketFileSrcVar is not 0, so the
															// ternary always gives area 0. Each AID is sent
															// again with the file variant, area 0 and the
															// original UserID.
															cfg.Rubicon.SendAID(new AID(cfg.PacketFileSrcVar, cfg.PacketFileSrcVar == 0 ? a.AreaID : (ushort)0, a.UserID), null, false);
														}
													}

													String errorString;
													// The cached slot is indexed by base plus variant,
													// so variant 1 clears MR_ACCESSLEVEL+1. The access
													// level is sent before the area.
													cfg.Rubicon.OtherObjs[(int)MODIFICATIONREQUEST.MR_ACCESSLEVEL + cfg.PacketFileSrcVar] = null;
													cfg.Rubicon.SDKSendNewConfig(access.Custom as AccessLevel, false, out errorString);
													cfg.Rubicon.OtherObjs[(int)MODIFICATIONREQUEST.MR_AREASCONFIG + cfg.PacketFileSrcVar] = null;
													cfg.Rubicon.SDKSendNewConfig(tcos.Custom as Area, false, out errorString);
													cfg.Rubicon.RequestDone();
												}

												// Loads the file again through a new visitor. The
												// first child of the users group takes the loaded
												// user, and its children are cleared on the window
												// thread before the user is sent.
												if (cfg.PacketWriteConfigUser)
												{
													cfg.Rubicon.RequestStart();

													T38Visitors myvis = new T38Visitors(cfg.PacketFileSrcVar, cfg.PacketFileSrcVar == 0 ? RubiconCfg.Properties.Resources.TempPortV3 : RubiconCfg.Properties.Resources.TempPortV4, 0, 0);
													myvis.Level = 0;

													ConfigurationXMLLoader loader = new ConfigurationXMLLoader(myvis);
													loader.Load(fs);

													RubiconVisualObject users = item.Children.First(x => x.Content is VIRTOBJECTTYPE && (VIRTOBJECTTYPE)x.Content == VIRTOBJECTTYPE.VOT_USERS);
													RubiconVisualObject user = users.Children[0];

													user.ChangeContent(myvis.User);
													MainWindow._Window.Dispatcher.Invoke((Action)delegate() { user.Children.Clear(); });

													// Variant 1 also sends the user's AIDs. The page is
													// NumberL / RecordsForPage; for example, user 130
													// with 64 records per page gives page 2. Each AID
													// from the file gets the user number as ComplexID
													// and UserID, gets ObjIndex 0, 1, 2… in file order,
													// and gets its AreaPosition from the V4 areas config
													// by AreaID.
													if (cfg.PacketFileSrcVar == 1)
													{
														UserDBV4 userV4 = user.Custom as UserDBV4;
														RubiconVisualObject aids = users.Children[1];
														UserDatabaseV4 usersV4 = cfg.Rubicon.OtherObjs[(int)MODIFICATIONREQUEST.MR_USERSCONFIGV4] as UserDatabaseV4;
														usersV4.NowPage = (byte)(userV4.NumberL / usersV4.RecordsForPage);
														ushort devnum = 0;
														List<RubiconSrv.Data.Object> NewAIDToSend = new List<RubiconSrv.Data.Object>();
														foreach (RubiconSrv.Data.Object obj in myvis.Content)
														{
															if (obj is AID)
															{
																obj.ComplexID = userV4.NumberL;
																obj.ObjIndex = devnum++;
																(obj as AID).AreaPosition = (cfg.Rubicon.OtherObjs[(int)MODIFICATIONREQUEST.MR_AREASCONFIGV4] as AreasConfigV4).AreaPosition[(obj as AID).AreaID];
																(obj as AID).UserID = userV4.NumberL;
																// A tree node is built for each AID from the device
																// node found above the aids group and the AID
																// itself.
																RubiconVisualObject root = new RubiconVisualObject(Helper.FindPpkRvo(aids), obj);
																NewAIDToSend.Add(obj);
															}
														}

														foreach (RubiconSrv.Data.AID aid in NewAIDToSend)
														{
															String aidError;
															cfg.Rubicon.SDKSendNewConfig(aid, false, out aidError);
														}

														// The count is cast to byte, so 256 AIDs would be
														// stored as 0. The count is set before the user is
														// sent on the lines below.
														userV4.Aids = (byte)NewAIDToSend.Count;
														userV4.AidsNdid = 0;
													}

													String errorString;
													// The user record is sent last, after its AIDs, with
													// the updated Aids count.
													cfg.Rubicon.SDKSendNewConfig(user.Custom as RubiconSrv.Data.Object, false, out errorString);
													cfg.Rubicon.RequestDone();
												}

												// Invoke waits until the reset has run on the window
												// thread, so the stream is closed only afterwards.
												if (cfg.PacketWriteConfigClear)
												{
													MainWindow._Window.Dispatcher.Invoke((Action)delegate() { Helper.ClearConfigurationRecurcive(item.Children); }); // дерево меняется в потоке окна, после загрузки: она берёт область, уровень доступа и пользователя из дерева
												}
												fs.Close();
											}
										}

										// Reloads the full configuration from the device. With
										// packet upload still on, the loop runs twice: once for
										// index 0 and once for index 1; otherwise only index 1
										// runs. During packet upload pass is null, so per-object
										// messages are not collected and only exceptions and save
										// errors reach sb_errors.
										if (cfg.ProjectCompareConfig)
										{
											ConfigurationXMLLoader loader = new ConfigurationXMLLoader();
											
											StringBuilder sb_errors = new StringBuilder();
											String error;
											RubiconLink.DelegateErrorMessage pass;
											if (cfg.PacketWriteConfig)
												pass = null;
											else
												pass = delegate(String message)
													{
														sb_errors.AppendLine(message);
													};

											System.IO.FileStream fs = null;

											cfg.Rubicon.RequestStart();

											for (int i=0;i<2;i++)
											{
												if (!cfg.PacketWriteConfig && i==0)
													continue;

												List<RubiconSrv.Data.Object> ret;
												String path;

												try
												{
													// The cached request-status slot for this variant is
													// cleared before each reload.
													cfg.Rubicon.OtherObjs[(int)MODIFICATIONREQUEST.MR_REQUESTSTATUS + cfg.PacketFileSrcVar] = null;
													cfg.Rubicon.SDKReloadFullConfig(out ret, pass, out error);
												}
												catch (Exception ex)
												{
													sb_errors.Append(item.Name + ": ");
													sb_errors.AppendLine(ex.Message);
												}
												// The XML goes to
												// ComparePath\<Name><SerialNumber>\_<yyMMdd>_CompareConfiguration.xml.
												// For example, ComparePath "C:\cmp", Name "Obj" and
												// serial 12 give the folder "C:\cmp\Obj12".
												if (cfg.ComparePath != "")
												{
													String workpath = cfg.ComparePath + '\\' + cfg.Name;
													if (item.Content is RubiconConfig)
													{
														RubiconConfig ppkcfg = item.Content as RubiconConfig;
														workpath += ppkcfg.SerialNumber.ToString();
													}

													try
													{
														// A failure to create the folder is ignored here;
														// the Save below then fails and its message is
														// collected.
														System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(workpath);
													}
													catch (Exception)
													{
													}
													path = workpath + "\\_" + System.DateTime.Now.ToString("yyMMdd") + "_CompareConfiguration.xml";
													
													try
													{
														loader.Save(path, Consts.xmlns);
													}
													catch (Exception ex)
													{
														sb_errors.Append(item.Name + ": ");
														// When the inner exception is an
														// InvalidOperationException or IOException that has
														// its own inner exception, the innermost message is
														// reported. In every other case the outer message is
														// reported.
														sb_errors.AppendLine(((ex.InnerException is InvalidOperationException || ex.InnerException is System.IO.IOException) && ex.InnerException.InnerException != null) ? ex.InnerException.InnerException.Message : ex.Message);
													}
												}
												
												if (cfg.JSONPath != "")
												{
													// The JSON name has no serial number, so devices
													// that share a Name write to the same file.
													String path2 = cfg.JSONPath + '\\' + cfg.Name + ".json";

													// A CoderJSON setting of 0 selects UTF-8 output; any
													// other value passes false.
													bool use_utf8_json = (Properties.Settings.Default.CoderJSON == 0);
													loader.SaveToJson(path2, use_utf8_json);
												}
											}
											cfg.Rubicon.RequestDone();
											// The error text says loading failed while the link is
											// still connected and says connection failed
											// otherwise. The collected messages go in the detail
											// argument.
											if (sb_errors.Length>0)
												MainWindow._Window.ChangeStatus(100, (cfg as RubiconConfig).Name + ": Ошибка " + (cfg.Rubicon.IsConnected ? " загрузки конфигурации" : " соединения"), sb_errors.ToString());
											else 
												if (cfg.PacketWriteConfig)
												{
													String errstr;
													// Compares the reloaded configuration held in
													// MR_ALLCONFIG+variant against the uploaded file's
													// name, or against null when no stream was opened. A
													// null errstr means the upload completed.
													RubiconVisualObject.CompareConfiguration(cfg.Rubicon.OtherObjs[(int)MODIFICATIONREQUEST.MR_ALLCONFIG + cfg.PacketFileSrcVar] as T38Visitors, fs == null ? null : System.IO.Path.GetFileName(fs.Name), out errstr);
													MainWindow._Window.ChangeStatus(100, (cfg as RubiconConfig).Name + ": Пакетная загрузка  конфигурации, загрузка конфигурации" + (errstr == null ? " произведена" : " прервана: " + errstr), "", 10000);
												}
												else
													if (cfg.ProjectInfLog)
														MainWindow._Window.ChangeStatus(100, (cfg as RubiconConfig).Name + ": Сравнение конфигурации произведено", "", 10000);
										}
										else
											if (requestV4.Count == 0 && request.Count != 0)
										{
											String error;
											// Taken when only the V3 list has entries. The device
											// itself is put first in the request as SNID(HT_PPK,
											// serial).
											request.Insert(0, new RubiconLink.RequestStruct { areaSNID = new ConfigObject.SNID(0, 0), technicSNID = new ConfigObject.SNID((ushort)HARDWARETYPE.HT_PPK, (ushort)cfg.SerialNumber), Name = "" });
											if (cfg.Rubicon.RequestStatuses(cfg.SerialNumber, request, out error))
											{
												MainWindow._Window.ChangeStatus(100, (cfg as RubiconConfig).Name + ": Запрос статусов произведен");
											}
											else
											{
												MainWindow._Window.ChangeStatus(100, (cfg as RubiconConfig).Name + ": Ошибка при запросе статусов: " + error);
											}
										}
											else
												if (requestV4.Count != 0)
												{
													String error;
													// The device node is put first. For example, serial
													// 5 gives node 5 with WithoutSnid and 0x8005 without
													// it. The ushort cast wraps any sum above 0xFFFF.
													requestV4.Insert(0, new RubiconLink.RequestStructV4() { area = new ConfigObject.NDID(0, 0), node = new ConfigObject.NDID((ushort)(cfg.SerialNumber + (cfg.Rubicon.WithoutSnid ? 0 : 0x8000)), 0), Name = "" });
													if (cfg.Rubicon.RequestStatusesV4(cfg.SerialNumber, requestV4, out error))
													{
														MainWindow._Window.ChangeStatus(100, (cfg as RubiconConfig).Name + ": Запрос статусов произведен");
													}
													else
													{
														MainWindow._Window.ChangeStatus(100, (cfg as RubiconConfig).Name + ": Ошибка при запросе статусов: " + error);
													}
												}
												else
												{
													// Reached when neither list has entries, for example
													// when area statuses were not requested or the
													// device tree has no areas.
													MainWindow._Window.ChangeStatus(100, (cfg as RubiconConfig).Name + ": Подключено");
												}
									}).Start();
								}
								else
								{
									MainWindow._Window.ChangeStatus(100, (item.Content as RubiconConfig).Name + ": Подключено", "", 20000, false);
								}
						}
						else
						{
							// On disconnect the statuses shown under this device are reset.
							ResetConfigurationStatuses(item);
						}
					}
					// Runs once for the matching device. The break then ignores any later entry
					// with the same serial.
					MainWindow._Window.RefreshCommands();
					break;
				}
			}
		}

		/// <summary>Получение списка уровней доступа прибора</summary>
		/// <param name="ppkRVO">Прибор</param>
		internal static List<RubiconServerCtrls.NameElement> GetAccessLevelsNames(RubiconVisualObject ppkRVO, bool isShortNumber = true)
		{
			// Only the first access-level group is used, and every child under it must hold an
			// AccessLevel. isShortNumber picks level.ID over FullId as the element ID. A deny
			// level named "Guard" is listed as "Guard (запр.)", an allow level as "Guard (разр.)".
			List<RubiconServerCtrls.NameElement> items = new List<RubiconServerCtrls.NameElement>();
			RubiconVisualObject idsElementsRVO = null;
			foreach (RubiconVisualObject rvo in ppkRVO.Children)
			{
				if (rvo.Content is VIRTOBJECTTYPE && (VIRTOBJECTTYPE)rvo.Content == VIRTOBJECTTYPE.VOT_AL)
				{
					idsElementsRVO = rvo;
					break;
				}
			}
			if (idsElementsRVO != null)
			{
				foreach (RubiconVisualObject rvo in idsElementsRVO.Children)
				{
					AccessLevel level = rvo.Content as AccessLevel;
					items.Add(new RubiconServerCtrls.NameElement { ID = (ulong)(isShortNumber ? level.ID : level.FullId), Name = String.Format("{0} ({1})", level.Name, level.IsDeny ? "запр." : "разр.") });
				}
			}
			return items;
		}

		/// <summary>Получение списка временных зон прибора</summary>
		/// <param name="ppkRVO">Прибор</param>
		internal static List<RubiconServerCtrls.NameElement> GetTimeZonesNames(RubiconVisualObject ppkRVO)
		{
			// The time-zone group is found by Calendar content, not by a virtual group type. Each
			// child must hold a TimeZone, and its Number becomes the ID.
			List<RubiconServerCtrls.NameElement> items = new List<RubiconServerCtrls.NameElement>();
			RubiconVisualObject idsElementsRVO = null;
			foreach (RubiconVisualObject rvo in ppkRVO.Children)
			{
				if (rvo.Content is Calendar)
				{
					idsElementsRVO = rvo;
					break;
				}
			}
			if (idsElementsRVO != null)
			{
				foreach (RubiconVisualObject rvo in idsElementsRVO.Children)
				{
					RubiconSrv.Data.TimeZone zone = rvo.Content as RubiconSrv.Data.TimeZone;
					items.Add(new RubiconServerCtrls.NameElement { ID = (ulong)zone.Number, Name = zone.Name });
				}
			}
			return items;
		}

		/// <summary>Получение списка областей</summary>
		/// <param name="ppkRVO">Прибор</param>
		internal static List<RubiconServerCtrls.NameElement> GetAreasName(RubiconVisualObject ppkRVO)
		{
			// Goes through GetAreas, so every child of the areas group is read as an Area and
			// listed by AreaID and Name.
			List<RubiconServerCtrls.NameElement> items = new List<RubiconServerCtrls.NameElement>();
			RubiconVisualObject idsElementsRVO = null;
			foreach (RubiconVisualObject rvo in ppkRVO.Children)
			{
				if (rvo.Content is VIRTOBJECTTYPE && (VIRTOBJECTTYPE)rvo.Content == VIRTOBJECTTYPE.VOT_AREAS)
				{
					idsElementsRVO = rvo;
					break;
				}
			}
			if (idsElementsRVO != null)
			{
				List<Area> idsElements = GetAreas(idsElementsRVO);
				foreach (Area area in idsElements)
				{
					items.Add(new RubiconServerCtrls.NameElement { ID = (ulong)area.AreaID, Name = area.Name });
				}
			}
			return items;
		}

		/// <summary>Получение списка пользователей прибора</summary>
		/// <param name="ppkRVO">Прибор</param>
		internal static List<RubiconServerCtrls.NameElement> GetUserNames(RubiconVisualObject ppkRVO)
		{
			// Each child of the users group must hold a UserDB. The ID is the user's Number, and
			// the name is formatted with "{0}", so a null name becomes an empty string.
			List<RubiconServerCtrls.NameElement> items = new List<RubiconServerCtrls.NameElement>();
			RubiconVisualObject idsElementsRVO = null;
			foreach (RubiconVisualObject rvo in ppkRVO.Children)
			{
				if (rvo.Content is VIRTOBJECTTYPE && (VIRTOBJECTTYPE)rvo.Content == VIRTOBJECTTYPE.VOT_USERS)
				{
					idsElementsRVO = rvo;
					break;
				}
			}
			if (idsElementsRVO != null)
			{
				foreach (RubiconVisualObject rvo in idsElementsRVO.Children)
				{
					RubiconSrv.Data.UserDB user = rvo.Content as RubiconSrv.Data.UserDB;
					items.Add(new RubiconServerCtrls.NameElement { ID = (ulong)user.Number, Name = String.Format("{0}", user.Name) });
				}
			}
			return items;
		}

		/// <summary>Получение списка скриптов</summary>
		/// <param name="ppkRVO">Прибор</param>
		internal static List<RubiconServerCtrls.NameElement> GetScriptNames(RubiconVisualObject ppkRVO)
		{
			// Each script is listed under its FileID and the tree node's Name, not the script's
			// own Name as in GetScriptLinksSelected.
			List<RubiconServerCtrls.NameElement> items = new List<RubiconServerCtrls.NameElement>();
			RubiconVisualObject scriptsElementsRVO = null;
			foreach (RubiconVisualObject rvo in ppkRVO.Children)
			{
				if (rvo.Content is VIRTOBJECTTYPE && (VIRTOBJECTTYPE)rvo.Content == VIRTOBJECTTYPE.VOT_SCRIPTS)
				{
					scriptsElementsRVO = rvo;
					break;
				}
			}
			if (scriptsElementsRVO != null)
			{
				if (scriptsElementsRVO != null)
				{
					foreach (RubiconVisualObject rvo in scriptsElementsRVO.Children)
					{
						items.Add(new RubiconServerCtrls.NameElement { ID = (ulong)(rvo.Content as Script).FileID, Name = rvo.Name });
					}
				}
			}
			return items;
		}

		/// <summary>
		/// The Wiegand list and the TM list below both go to the same reader collector, passing 0
		/// and 1.
		/// </summary>
		internal static List<RubiconServerCtrls.ReaderElement> GetWiegandList(RubiconVisualObject ppkRVO)
		{
			return GetReaders(ppkRVO,0);
		}

		/// <summary>
		/// Walks every area under the first areas group and their direct TCO children only. It
		/// keeps TCOs of type READER or SYS_AP, each with its text and SNID.
		/// </summary>
		private static List<RubiconServerCtrls.ReaderElement> GetReaders(RubiconVisualObject ppkRVO, int type)
		{
			List<RubiconServerCtrls.ReaderElement> items = new List<RubiconServerCtrls.ReaderElement>();
			RubiconVisualObject idsElementsRVO = null;
			foreach (RubiconVisualObject rvo in ppkRVO.Children)
			{
				if (rvo.Content is VIRTOBJECTTYPE && (VIRTOBJECTTYPE)rvo.Content == VIRTOBJECTTYPE.VOT_AREAS)
				{
					idsElementsRVO = rvo;
					break;
				}
			}
			if (idsElementsRVO != null)
			{
				foreach (RubiconVisualObject rvo in idsElementsRVO.Children)		//Area
				{
					List<TCO> idsElements = GetTCOs(rvo);							//TCO
					foreach (TCO tco in idsElements)
					{
						if (tco.TCOType == TCO.TCOTYPE.READER || tco.TCOType == TCO.TCOTYPE.SYS_AP)
						{		//Элементы для управления доступом
							items.Add(new RubiconServerCtrls.ReaderElement { Name = tco.ToString(), Snid = tco.ObjSNID });
						}
					}
				}
			}
			return items;
		}

		internal static List<RubiconServerCtrls.ReaderElement> GetTMList(RubiconVisualObject ppkRVO)
		{
			return GetReaders(ppkRVO,1);
		}


		/// <summary>
		/// Only direct TCO children of the area are returned; nested nodes are not searched.
		/// </summary>
		internal static List<TCO> GetTCOs(RubiconVisualObject rvoArea)
		{
			List<TCO> TCOs = new List<TCO>();
			foreach (RubiconVisualObject tco in rvoArea.Children)
			{
				if (tco.Content is TCO)
				{
					TCOs.Add(tco.Content as TCO);
				}
			}
			return TCOs;
		}

		/// <summary>
		/// Every child is converted with as, so a child that is not an Area adds a null entry.
		/// </summary>
		internal static List<Area> GetAreas(RubiconVisualObject rvoVirtAreas)
		{
			List<Area> areas = new List<Area>();
			foreach (RubiconVisualObject area in rvoVirtAreas.Children)
			{
				areas.Add(area.Content as Area);
			}
			return areas;
		}

		/// <summary>
		/// Flattens all areas into one list of (area ID, area name, TCO) entries, in tree order.
		/// </summary>
		internal static List<RubiconServerCtrls.TCOElement> GetAllreadyTCO(RubiconVisualObject rvoVirtAreas)
		{
			List<RubiconServerCtrls.TCOElement> all = new List<RubiconServerCtrls.TCOElement>();
			foreach (RubiconVisualObject area in rvoVirtAreas.Children)
			{
				foreach (RubiconVisualObject tco in area.Children)
				{
					if (tco.Content is TCO)
					{
						all.Add(new RubiconServerCtrls.TCOElement { AreaID = (area.Content as Area).AreaID, AreaName = (area.Content as Area).Name, TCO = tco.Content as TCO });
					}
				}
			}
			return all;
		}

		/// <summary>
		/// The first element is always a PPK made from the device's version and serial number. The
		/// serial is cast to ushort, so 0x10005 becomes 5. Modules from RS485 nodes and an Archer
		/// entry for an RS232 node of that type follow in child order. AISettings and PeripheryConf
		/// children only fill in fields of the PPK.
		/// </summary>
		internal static List<Hardware> GetHardware(RubiconVisualObject rvoPPK)
		{
			List<Hardware> res = new List<Hardware>();
			RubiconConfig cfg = rvoPPK.Content as RubiconConfig;
			PPK ppk = new PPK(cfg.Version);
			ppk.SerialNumber = (ushort)cfg.SerialNumber;
			res.Add(ppk);
			foreach (RubiconVisualObject rvo in rvoPPK.Children)
			{
				if (rvo.Content is AISettings)
				{
					// An AISettings node must have at least two WireSettingsMerge children: index
					// 0 fills wire 1 and index 1 fills wire 2.
					ppk.WireSetting1 = (rvo.Children[0].Content as WireSettingsMerge).WireSettingsLocal;
					ppk.WireSetting2 = (rvo.Children[1].Content as WireSettingsMerge).WireSettingsLocal;
				}
				if (rvo.Content is PeripheryConf)
				{
					ppk.PeripheryConf = rvo.Content as PeripheryConf;
				}
				if (rvo.Content is RS485Settings)
				{
					foreach (RubiconVisualObject rvo1 in rvo.Children)
					{
						// Children whose hardware type equals AnyHardwareType are not returned;
						// every child here must hold a Hardware.
						if ((int)(rvo1.Content as Hardware).ID.HardwareType != AnyHardwareType)
							res.Add(rvo1.Content as Hardware);
					}
				}
				if (rvo.Content is RS485Line)
				{
					foreach (RubiconVisualObject rvo1 in rvo.Children)
					{
						if ((int)(rvo1.Content as Hardware).ID.HardwareType != AnyHardwareType)
							res.Add(rvo1.Content as Hardware);
					}
				}
				if (rvo.Content is RS232Settings)
				{
					if ((rvo.Content as RS232Settings).Type == RS232Settings.RS232_TYPE.RS232_TYPE_ARCHER)
					{
						res.Add(new ArcherRrop((rvo.Content as RS232Settings).Archer, ppk.SerialNumber) as Hardware);
					}
				}
			}
			return res;
		}

		/// <summary>
		/// This collector and the script-link collector below return only the area's direct
		/// children of the matching type.
		/// </summary>
		internal static List<AreaLink> GetLinks(RubiconVisualObject rvoArea)
		{
			List<AreaLink> links = new List<AreaLink>();
			foreach (RubiconVisualObject rvo in rvoArea.Children)
			{
				if (rvo.Content is AreaLink)
				{
					links.Add(rvo.Content as AreaLink);
				}
			}
			return links;
		}

		internal static List<ScriptLink> GetScriptLinks(RubiconVisualObject rvoArea)
		{
			List<ScriptLink> links = new List<ScriptLink>();
			foreach (RubiconVisualObject rvo in rvoArea.Children)
			{
				if (rvo.Content is ScriptLink)
				{
					links.Add(rvo.Content as ScriptLink);
				}
			}
			return links;
		}

		/// <summary>
		/// Candidates are the Area siblings of rvoArea, that is, the children of its parent. Each
		/// candidate starts unchecked and becomes checked when rvoArea already holds a matching
		/// AreaLink.
		/// </summary>
		internal static List<RubiconServerCtrls.CheckNameElement> GetLinksSelected(RubiconVisualObject rvoArea)
		{
			List<RubiconServerCtrls.CheckNameElement> rres = new List<RubiconServerCtrls.CheckNameElement>();
			foreach (RubiconVisualObject rvo in rvoArea.Parent.Children)
			{
				if (rvo.Content is Area)
				{
					if (!FindRecursive(rvo, rvoArea)) //чтобы одну и ту же область не выбрали более одного раза
					{
						Area area = rvo.Content as Area;
						RubiconServerCtrls.CheckNameElement el = new RubiconServerCtrls.CheckNameElement();
						el.Addition = area;
						el.Name = area.Name;
						el.ID = (ulong)area.AreaID;
						el.IsChecked = false;
						CheckExistAreaLinks(rvoArea, area, el);
						rres.Add(el);
					}
				}
			}
			return rres;
		}

		/// <summary>
		/// Sets IsChecked to true when any AreaLink child matches the area and never sets it back
		/// to false. With WithoutSnid both AreaID and ND must match, and a candidate ND of 0
		/// matches any link. Otherwise both AreaID and serial must match, and a candidate serial of
		/// 0 matches any link. For example, area 4 with serial 0 is checked by a link to area 4 on
		/// any device.
		/// </summary>
		private static void CheckExistAreaLinks(RubiconVisualObject rvoArea, Area area, RubiconServerCtrls.CheckNameElement el)
		{
			foreach (RubiconVisualObject rvo in rvoArea.Children)
			{
				if (rvo.Content is AreaLink)
				{
					AreaLink l = rvo.Content as AreaLink;
					if (l.WithoutSnid)
					{
						if (l.Area.AreaID == area.AreaID && (area.ObjNDID.ND == 0 || (area.ObjNDID.ND != 0 && area.ObjNDID.ND == l.Area.ObjNDID.ND)))
						{
							el.IsChecked = true;
						}
					}
					else
					{
						if (l.Area.AreaID == area.AreaID)
						{
							if (area.ObjSNID.SerialNumber == 0 || (area.ObjSNID.SerialNumber != 0 && area.ObjSNID.SerialNumber == l.Area.ObjSNID.SerialNumber))
							{
								el.IsChecked = true;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds one group for each IpPpk under each IPDeviceSettings node, keyed by the remote
		/// device's name and complex ID. Each group lists that device's areas from its NDIDs, and
		/// each area is checked as in the local list.
		/// </summary>
		internal static Dictionary<RubiconServerCtrls.NameElement, List<RubiconServerCtrls.CheckNameElement>> GetLinksSelectedRemote(RubiconVisualObject rvoPpk, RubiconVisualObject rvoArea)
		{
			Dictionary<RubiconServerCtrls.NameElement, List<RubiconServerCtrls.CheckNameElement>> rres = new Dictionary<RubiconServerCtrls.NameElement, List<RubiconServerCtrls.CheckNameElement>>();
			foreach (RubiconVisualObject rvo in rvoPpk.Children)
			{
				if (rvo.Content is IPDeviceSettings)
				{
					foreach (RubiconVisualObject rvo1 in rvo.Children)
					{
						if (rvo1.Content is IpPpk)
						{
							List<RubiconServerCtrls.CheckNameElement> rres1 = new List<RubiconServerCtrls.CheckNameElement>();
							foreach (ConfigObject.NDID ndid in (rvo1.Content as IpPpk).Ndids)
							{
								// NDIDs with ID 0 are skipped and add no entry.
								if (ndid.ID != 0)
								{
									RubiconServerCtrls.CheckNameElement el = new RubiconServerCtrls.CheckNameElement();
									Area area = new Area(3, ndid.ID);
									el.Addition = area;
									area.AreaID = ndid.ID;
									// The remote device's complex ID is set as the serial, so only
									// links to areas on that device match in the serial
									// comparison.
									area.ObjSNID.SerialNumber = (rvo1.Content as IpPpk).Hid.ComplexID;
									el.Name = area.Name;
									el.ID = (ulong)area.AreaID;
									el.IsChecked = false;
									CheckExistAreaLinks(rvoArea, area, el);
									rres1.Add(el);
								}
							}
							rres.Add(new RubiconServerCtrls.NameElement { Name = rvo1.Name, ID = (ulong)(rvo1.Content as IpPpk).Hid.ComplexID }, rres1);
						}
					}
				}
			}
			return rres;
		}

		/// <summary>
		/// The scripts group is looked for under rvoArea's grandparent, and the list is empty when
		/// there is none. A script without a Name shows its DefaultName. It is checked when any
		/// ScriptLink child of the area has an ID equal to the script's FileID.
		/// </summary>
		internal static List<RubiconServerCtrls.CheckNameElement> GetScriptLinksSelected(RubiconVisualObject rvoArea)
		{
			List<RubiconServerCtrls.CheckNameElement> rres = new List<RubiconServerCtrls.CheckNameElement>();
			RubiconVisualObject scripts = null;
			foreach (RubiconVisualObject script in rvoArea.Parent.Parent.Children)
				if (script.Content is VIRTOBJECTTYPE && (VIRTOBJECTTYPE)script.Content == VIRTOBJECTTYPE.VOT_SCRIPTS)
				{
					scripts = script;
					break;
				}
			if (scripts == null)
				return rres;
			foreach (RubiconVisualObject rvo in scripts.Children)
			{
				if (rvo.Content is Script)
				{
					Script scr = rvo.Content as Script;
					RubiconServerCtrls.CheckNameElement el = new RubiconServerCtrls.CheckNameElement();
					el.Addition = scr;
					el.Name = !String.IsNullOrEmpty(scr.Name) ? scr.Name : scr.DefaultName;
					el.ID = (ulong)scr.FileID;
					el.IsChecked = false;
					foreach (RubiconVisualObject rvo1 in rvoArea.Children)
						if (rvo1.Content is ScriptLink)
						{
							ScriptLink l = rvo1.Content as ScriptLink;
							if (l.ID == scr.FileID)
							{
								el.IsChecked = true;
							}
						}
					rres.Add(el);
				}
			}
			return rres;
		}

		/// <summary>
		/// Climbs the parent chain and returns the first node, starting with child itself, whose
		/// content is a RubiconConfig. It returns null when the root is reached without one.
		/// </summary>
		public static RubiconVisualObject FindPpkRvo(RubiconVisualObject child)
		{
			if (child.Content != null && child.Content is RubiconConfig)
				return child;
			if (child.Parent != null)
				return Helper.FindPpkRvo(child.Parent);
			return null;
		}

	}
}
