using RubiconSrv.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace RubiconSrv.Links
{
	public partial class RubiconLink
	{
		public List<RequestedStatusV4> RequestStatusV4(List<RequestStructV4> reqStr, ushort userID)
		{
			List<RequestedStatusV4> list = new List<RequestedStatusV4>();
			int num = (reqStr.Count >= 20) ? 20 : reqStr.Count;
			int num2 = 0;
			byte[] array = new byte[1 + 8 * num];
			int num3 = 0;
			while (num != 0)
			{
				RequestStructV4 requestStructV = reqStr[num2 + num3 * 20];
				Array.Copy(requestStructV.area.Data, requestStructV.area.m_Index, array, 1 + 8 * num2, 4);
				Array.Copy(requestStructV.node.Data, requestStructV.node.m_Index, array, 1 + 8 * num2 + 4, 4);
				if (num2 == num - 1)
				{
					array[0] = (byte)num;
					BitConverter.GetBytes(userID).CopyTo(array, 1);
					byte[] array2;
					RETCODE rETCODE = DoBaseCommand(BASECOMMAND.BC_NDID_INFO, array, out array2);
					if (rETCODE != RETCODE.RC_OK || array2 == null || array2.Length < 5)
					{
						break;
					}
					byte[] array3 = array2.Skip(4).ToArray<byte>();
					byte b = array3[0];
					for (int i = 0; i < (int)b; i++)
					{
						byte[] array4 = new byte[RequestedStatusV4.STATUSLENGTH];
						if (array3.Length - 1 - array4.Length * i < array4.Length)
						{
							break;
						}
						Array.Copy(array3, 1 + array4.Length * i, array4, 0, array4.Length);
						list.Add(new RequestedStatusV4(array4));
					}
					if (num != 20)
					{
						break;
					}
					num3++;
					num = ((reqStr.Count - num3 * num >= 20) ? 20 : (reqStr.Count - num3 * num));
					num2 = 0;
					array = new byte[1 + 8 * num];
				}
				else
				{
					num2++;
				}
			}
			return list;
		}

		public CONNECTIONKIND ConnectionKind { get; set; }

		private void AnalizerWork(object obj)
		{
			m_StateWordCollection = new Queue<STATEWORD>();
			while (true)
			{
				if (m_StateWordCollection.Count == 0)
				{
					Thread.Sleep(10);
					this.tick += 10;
					if (this.tick >= 50000)
					{
						AddNewStateWord((STATEWORD)(byte)this.m_CRProxy.STATE_WORD);
						CompareVersion(Connected);
					}
				}
				else
				{
					STATEWORD sw;
					lock (m_StateWordCollection)
					{
						sw = m_StateWordCollection.Dequeue();
					}
					AnilizeStateWord(sw);
				}
			}
		}

		private void AnilizeStateWord(STATEWORD sw)
		{
			this.tick = 0;
			RETCODE rETCODE = RETCODE.RC_OK;
			byte[] array = null;
			if ((sw & STATEWORD.SW_STARTSERIALS) == STATEWORD.SW_STARTSERIALS)
			{
				if (FindStateChanged != null)
				{
					FindStateChanged(true, ID);
				}
				STATEWORD sTATEWORD = sw;
				uint num = uint.MaxValue;
				while ((sTATEWORD & STATEWORD.SW_STARTSERIALS) == STATEWORD.SW_STARTSERIALS)
				{
					byte[] bytes = BitConverter.GetBytes(num);
					rETCODE = DoBaseCommand(BASECOMMAND.BC_GET_FIND_SERIALS, bytes, out array);
					if (array == null || array.Length <= 0)
					{
						break;
					}
					sTATEWORD = (STATEWORD)array[0];
					if (array != null && array.Length > 4)
					{
						SerialsReply serialsReply = new SerialsReply(array.Skip(4).ToArray<byte>());
						if (serialsReply.Num > 0)
						{
							num = serialsReply.serials[serialsReply.Num - 1].SerialNumber;
							if (NewSerialsFind != null)
							{
								NewSerialsFind(serialsReply, ID);
							}
						}
					}
					if (rETCODE == RETCODE.RC_ENDOFOBJECTLIST)
					{
						Thread.Sleep(TimeSpan.FromMilliseconds(100.0));
					}
					else
					{
						if (rETCODE != RETCODE.RC_OK)
						{
							break;
						}
					}
				}
				if (FindStateChanged != null)
				{
					FindStateChanged(false, ID);
				}
			}
			if ((sw & STATEWORD.SW_EVENT) == STATEWORD.SW_EVENT)
			{
				rETCODE = RETCODE.RC_OK;
				while (rETCODE == RETCODE.RC_OK)
				{
					if (WithoutSnid)
					{
						rETCODE = DoBaseCommand(BASECOMMAND.BC_NDID_NEW_EVENTS, BitConverter.GetBytes(m_EventIndex), out array);
						if (array == null || rETCODE != RETCODE.RC_OK || array.Length <= 9)
						{
							break;
						}
						int i = 5;
						int num2 = (int)array[4];
						while (num2 > 0)
						{
							num2--;
							if (array.Length - i < 19)
							{
								break;
							}
							int num3 = (int)array[i];
							i++;
							if (array.Length - i < num3)
							{
								break;
							}
							byte[] array2 = new byte[num3];
							Array.Copy(array, i, array2, 0, num3);
							i += num3;
							LogEventRecord logEventRecord = new LogEventRecord(array2, WithoutSnid);
							m_EventIndex = logEventRecord.EventIndex;
							if (NewLogEvent != null)
							{
								NewLogEvent(new LogEvent[]
								{
									logEventRecord.Event
								}, ID);
							}
						}
					}
					else
					{
						rETCODE = DoBaseCommand(BASECOMMAND.BC_GET_EVENTS_LIC, BitConverter.GetBytes(m_EventIndex), out array);
						if (array == null || rETCODE != RETCODE.RC_OK || array.Length <= 7)
						{
							break;
						}
						LogEventRecord logEventRecord2 = new LogEventRecord(array.Skip(4).ToArray<byte>(), WithoutSnid);
						m_EventIndex = logEventRecord2.EventIndex;
						if (NewLogEvent != null)
						{
							NewLogEvent(new LogEvent[]
							{
								logEventRecord2.Event
							}, ID);
						}
					}
				}
			}
			if ((sw & STATEWORD.SW_STATUS) == STATEWORD.SW_STATUS)
			{
				if (m_IsOnlyConfigMode)
				{
					return;
				}
				byte b = 0;
				rETCODE = RETCODE.RC_OK;
				while (rETCODE == RETCODE.RC_OK)
				{
					if (WithoutSnid)
					{
						rETCODE = DoBaseCommand(BASECOMMAND.BC_NDID_REP_STATUS, new byte[]
						{
							b
						}, out array);
					}
					else
					{
						rETCODE = DoBaseCommand(BASECOMMAND.BC_GET_STATUS, new byte[]
						{
							b
						}, out array);
					}
					if (array == null)
					{
						return;
					}
					if (rETCODE != RETCODE.RC_OK || array.Length <= 5)
					{
						break;
					}
					if (WithoutSnid)
					{
						RequestedStatusReplyV4 requestedStatusReplyV = new RequestedStatusReplyV4(array.Skip(4).ToArray<byte>());
						b = requestedStatusReplyV.Sequence;
						if (NewStatusesV4 != null)
						{
							NewStatusesV4(requestedStatusReplyV.Statuses, ID);
						}
					}
					else
					{
						RequestedStatusReply requestedStatusReply = new RequestedStatusReply(array.Skip(4).ToArray<byte>());
						b = requestedStatusReply.Sequence;
						if (NewStatuses != null)
						{
							NewStatuses(requestedStatusReply.Statuses, ID);
						}
					}
				}
			}
		}

		public RETCODE DoBaseCommand(BASECOMMAND bc, byte[] cmd, out byte[] ans)
		{
			ans = null;
			if (cmd == null)
			{
				cmd = new byte[0];
			}
			int num = 0;
			num = m_CRProxy.DoBaseCommand((byte)bc, cmd, out ans);
			if (num != 0)
			{
				return RETCODE.RC_CMDNOTCONNECTED;
			}
			if (ans == null || ans.Length == 0)
			{
				return RETCODE.RC_CMDNOTCONNECTED;
			}
			if (bc != (BASECOMMAND)ans[1])
			{
				return RETCODE.RC_CMDNOTCORRECT;
			}
			return (RETCODE)ans[2];
		}

		public RETCODE DoResetSystem(ushort userID)
		{
			if (m_IsOnlyConfigMode)
			{
				return RETCODE.RC_ONLYCONFIG;
			}
			RubiconConfigObject rubiconConfigObject = new RubiconConfigObject();
			if (WithoutSnid)
			{
				rubiconConfigObject.Version = 4;
				rubiconConfigObject.ObjNDID = new ConfigObject.NDID(0, 0);
			}
			else
			{
				rubiconConfigObject.ObjSNID = new ConfigObject.SNID(new HardwareID(HARDWARETYPE.HT_BISR, (ushort)this.SerialNumber).ComplexID, 0);
			}
			rubiconConfigObject.Rubicon = this;
			return rubiconConfigObject.DoAction(userID, CMDCODE.CMDCODE_RESET_SYSTEM);
		}

		public RETCODE DoSetTestMode(ushort userID, bool mode)
		{
			if (m_IsOnlyConfigMode)
			{
				return RETCODE.RC_ONLYCONFIG;
			}
			RubiconConfigObject rubiconConfigObject = new RubiconConfigObject();
			if (WithoutSnid)
			{
				rubiconConfigObject.Version = 4;
				rubiconConfigObject.ObjNDID = new ConfigObject.NDID(0, 1280);
			}
			else
			{
				rubiconConfigObject.ObjSNID = new ConfigObject.SNID(new HardwareID(HARDWARETYPE.HT_BISR, (ushort)this.SerialNumber).ComplexID, 1280);
			}
			rubiconConfigObject.Rubicon = this;
			return rubiconConfigObject.DoAction(userID, mode ? CMDCODE.CMDCODE_TEST_DETECTORS_ON : CMDCODE.CMDCODE_TEST_DETECTORS_OFF);
		}

		public RETCODE DoRequestSystemTime(out DateTime dateTime)
		{
			dateTime = DateTime.MinValue;
			byte[] array;
			RETCODE rETCODE = DoBaseCommand(BASECOMMAND.BC_GET_CONFIGOBJ, new byte[]
			{
				5,
				1
			}, out array);
			dateTime = DateTime.Now;
			if (rETCODE == RETCODE.RC_OK && array != null && array.Length >= 10)
			{
				dateTime = Clock.UnpackTime(BitConverter.ToUInt32(array, 6));
			}
			return rETCODE;
		}

		public RETCODE DoSetSystemTime(DateTime dateTime)
		{
			byte[] array;
			byte[] array2 = new byte[]
			{
				5,
				2,
				0,
				0,
				0,
				0
			};
			BitConverter.GetBytes(Clock.PackTime(dateTime)).CopyTo(array2, 2);
			RETCODE result = DoBaseCommand(BASECOMMAND.DC_CONFIGOBJ, array2, out array);
			return result;
		}

		public RETCODE DoFindSerials(bool mode, ushort userID, ushort wireID, uint sn)
		{
			RubiconConfigObject rubiconConfigObject = new RubiconConfigObject
			{
				ObjSNID = new ConfigObject.SNID(sn, wireID),
				Rubicon = this
			};
			return rubiconConfigObject.DoAction(userID, mode ? CMDCODE.CMDCODE_FIND_ON : CMDCODE.EVCODE_FIND_OFF, BitConverter.GetBytes(4294967295u));
		}

		public RETCODE DoFindSerialsV4(bool mode, ushort userID, ushort wireID, ushort nd)
		{
			RubiconConfigObject rubiconConfigObject = new RubiconConfigObject
			{
				Version = 4,
				ObjNDID = new ConfigObject.NDID(nd, wireID),
				Rubicon = this
			};
			return rubiconConfigObject.DoAction(userID, mode ? CMDCODE.CMDCODE_FIND_ON : CMDCODE.EVCODE_FIND_OFF, BitConverter.GetBytes(4294967295u));
		}

		internal string SaveFile(IFilepackable pack, out byte[] data, out string fileName)
		{
			data = null;
			fileName = "";
			if (string.IsNullOrEmpty(this.SDCardPath))
			{
				return "Не задан путь для записи конфигурационных файлов.";
			}
			data = GetFileData(pack, out fileName);
			if (data == null || data.Length == 0)
			{
				return "Не удалось сформировать файл конфигурации.";
			}
			return "";
		}

		private static byte[] GetFileData(IFilepackable pack, out string fileName)
		{
			List<byte> list = new List<byte>();
			fileName = ((ushort)pack.FileID).ToString("x") + FILEEXTENTION;
			if (pack.FileVersion == 0)
			{
				pack.FileVersion = 1;
			}
			byte b = 10;
			list.Add(b);
			list.Add((byte)pack.FileType);
			list.AddRange(BitConverter.GetBytes((ushort)pack.FileID));
			list.AddRange(BitConverter.GetBytes(pack.FileHID));
			list.InsertRange(2, BitConverter.GetBytes((ushort)pack.FileData.Length));
			list.AddRange(BitConverter.GetBytes(pack.FileVersion));
			list.AddRange(pack.FileData);
			return list.ToArray();
		}

		internal static void GetFileHeader(IFilepackable pack, byte[] data)
		{
			byte b = data[0];
			pack.FileType = (FILETYPE)data[1];
			pack.FileDataSize = BitConverter.ToUInt16(data, 2);
			if (pack.FileDataSize == 0)
			{
				pack.FileDataSize = (ushort)(data.Length - (int)b);
			}
			pack.FileID = (FILEIDS)BitConverter.ToUInt16(data, 4);
			pack.FileHID = BitConverter.ToUInt16(data, 6);
			pack.FileVersion = BitConverter.ToUInt16(data, 8);
			byte[] array = new byte[(int)pack.FileDataSize];
			Array.Copy(data, (int)b, array, 0, array.Length);
			pack.FileData = array;
		}

		public static HARDWARETYPE ConvertHartdwareStringToType(string typeName)
		{
			string left = typeName;
			if (left != null)
			{
				if (left == "ППК")
				{
					return HARDWARETYPE.HT_PPK;
				}
				if (left == "СКАШ")
				{
					return HARDWARETYPE.HT_SKASH;
				}
				if (left == "БИС-Р")
				{
					return HARDWARETYPE.HT_BISR;
				}
				if (left == "БИС-01")
				{
					return HARDWARETYPE.HT_BIS01;
				}
				if (left == "КА2")
				{
					return HARDWARETYPE.HT_KA2;
				}
				if (left == "СКИУ-01")
				{
					return HARDWARETYPE.HT_SKIU01;
				}
				if (left == "СКИУ-02")
				{
					return HARDWARETYPE.HT_SKIU02;
				}
				if (left == "СКИУ-06")
				{
					return HARDWARETYPE.HT_SKIU06;
				}
			}
			return 0;
		}

		public static string ConvertHartdwareTypeToString(HARDWARETYPE type)
		{
			switch (type)
			{
			case HARDWARETYPE.HT_SKIU01:
				return "СКИУ-01";
			case HARDWARETYPE.HT_SKSHS01_DEVICE:
				return "СКШС-01";
			case HARDWARETYPE.HT_SKSHS02_DEVICE:
				return "СКШС-02";
			case HARDWARETYPE.HT_BIS01:
				return "БИС-01";
			case HARDWARETYPE.HT_SKSHS04_DEVICE:
				return "СКШС-04";
			case HARDWARETYPE.HT_PPK:
				return "ППК";
			case HARDWARETYPE.HT_SKASH:
				return "СКАШ";
			case HARDWARETYPE.HT_BISR:
				return "БИС/БИУ";
			case HARDWARETYPE.HT_KA2:
				return "КА2";
			case HARDWARETYPE.HT_KD2:
				return "КД2";
			case HARDWARETYPE.HT_SKIU02:
				return "СКИУ-02";
			case HARDWARETYPE.HT_SKIU06:
				return "СКИУ-06";
			case HARDWARETYPE.HT_PPD01_DEVICE:
				return "ППД-01";
			case HARDWARETYPE.HT_PUO3_DEVICE:
				return "ПУО-03";
			case HARDWARETYPE.HT_PUO3R_DEVICE:
				return "ПУО-03р";
			case HARDWARETYPE.HT_SKSHS16_DEVICE:
				return "СКШС-16";
			case HARDWARETYPE.HT_TI_DEVICE:
				return "ТИ";
			case HARDWARETYPE.HT_RK_DEVICE:
				return "КР-Ладога";
			case HARDWARETYPE.HT_PPO01_DEVICE:
				return "ППО-01";
			case HARDWARETYPE.HT_SKUP01_DEVICE:
				return "СКУП-01";
			case HARDWARETYPE.HT_IBP_DEVICE:
				return "ИБП";
			default:
				return "[Неизветный тип устройства:" + (byte)type + "]";
			}
		}

		public static string ConvertSisAddrTypeToStringFull(SIS_ADDR addr)
		{
			SIS_ADDR sIS_ADDR = addr;
			switch (sIS_ADDR)
			{
			case SIS_ADDR.SIS_ADDR_ISM1:
				return "ИСМ1";
			case SIS_ADDR.SIS_ADDR_ISM2:
				return "ИСМ2";
			case SIS_ADDR.SIS_ADDR_ISM4:
				return "ИСМ4";
			case SIS_ADDR.SIS_ADDR_A2ISM2:
				return "ИСМ22";
			default:
				return RubiconLink.ConvertSisAddrTypeToString(addr);
			}
		}

		public static string ConvertSisAddrTypeToString(SIS_ADDR addr)
		{
			SIS_ADDR sIS_ADDR = addr;
			switch (sIS_ADDR)
			{
			case SIS_ADDR.SIS_ADDR_MKZ:
				return "МКЗ";
			case SIS_ADDR.SIS_ADDR_ADPI:
				return "А2ДПИм";
			case SIS_ADDR.SIS_ADDR_AOPI:
				return "АОПИ";
			case SIS_ADDR.SIS_ADDR_A2DPI:
				return "А*ДПИ";
			case SIS_ADDR.SIS_ADDR_AVI:
				return "АВИ";
			case SIS_ADDR.SIS_ADDR_A2RPI:
				return "ИР";
			case SIS_ADDR.SIS_ADDR_ARMINI:
				return "АРмини";
			case SIS_ADDR.SIS_ADDR_ISM4:
				return "ИСМ4";
			case SIS_ADDR.SIS_ADDR_ISM1:
				return "ИСМ1";
			case SIS_ADDR.SIS_ADDR_ISM2:
				return "ИСМ2";
			case SIS_ADDR.SIS_ADDR_AR5:
				return "АР5";
			case SIS_ADDR.SIS_ADDR_IRS:
				return "ИРС";
			case SIS_ADDR.SIS_ADDR_OSZ:
				return "ОСЗ";
			case SIS_ADDR.SIS_ADDR_MPT:
				return "МПТ";
			case SIS_ADDR.SIS_ADDR_ISM220:
				return "ИСМ220";
			case SIS_ADDR.SIS_ADDR_AMK:
				return "АМК";
			case SIS_ADDR.SIS_ADDR_ATI:
				return "АТИ";
			case SIS_ADDR.SIS_ADDR_AR1:
				return "АР1";
			case SIS_ADDR.SIS_ADDR_A2ISM2:
				return "ИСМ22";
			case SIS_ADDR.SIS_ADDR_ISM5:
				return "ИСМ5";
			default:
				return "Неизвестный тип устройства";
			}
		}

		public static string ConvertUseCaseToString(Usecase useCase)
		{
			switch (useCase)
			{
			case 0:
				return "Все";
			case Usecase.ID_USECASE_COMMON_OUT_BREAKS:
				return "Выход \"Неисправность\"";
			case Usecase.ID_USECASE_IN_TECHNO:
				return "Вход \"Технологический\"";
			case Usecase.ID_USECASE_IN_RESET:
				return "Вход \"Сброс/откл. звука\"";
			case Usecase.ID_USECASE_FIRE_API:
				return "Пожарный извещатель";
			case Usecase.ID_USECASE_FIRE_RPI:
				return "Ручной пожарный извещатель";
			case Usecase.ID_USECASE_FIRE_OUT_ATTENTION:
				return "Выход \"Пожар 1 (Внимание)\"";
			case Usecase.ID_USECASE_FIRE_OUT_FIRE:
				return "Выход \"Пожар 2 (Пожар)\"";
			case Usecase.ID_USECASE_ALARM_INPUT:
				return "Вход \"Тревожный\"";
			case Usecase.ID_USECASE_ALARM_BUTTON_ARM:
				return "Кнопка \"Взять/Снять\"";
			case Usecase.ID_USECASE_ALARM_BUTTON_DISARM:
				return "Кнопка снять с охраны (устар.)";
			case Usecase.ID_USECASE_ALARM_OUT_ALARM:
				return "Выход \"Тревога\"";
			case Usecase.ID_USECASE_HARDWARE_NODE:
				return "Вход \"Неисправность\"";
			case Usecase.ID_USECASE_INDICATOR_STATUS:
				return "Сигнализатор (Импульсный выход)";
			case Usecase.ID_USECASE_READER:
				return "УСК (Считыватель)";
			case Usecase.ID_USECASE_AREA:
				return "Ссылка на область";
			case Usecase.ID_USECASE_ACCESSPOINT:
				return "УСК ТД (Точка доступа)";
			case Usecase.ID_USECASE_DIRECTION:
				return "Направление";
			case Usecase.ID_USECASE_OUT_EVACUATION:
				return "Выход \"Эвакуация\" (АСПТ)";
			case Usecase.ID_USECASE_IN_CANCEL:
				return "Вход \"Отмена пуска/Дверь\" (АСПТ)";
			case Usecase.ID_USECASE_OUT_EXTINGUISHING:
				return "Выход \"Пуск АУПТ\" (АСПТ)";
			case Usecase.ID_USECASE_IN_REMOTE_START:
				return "Вход \"Дистанционный пуск\" (АСПТ)";
			case Usecase.ID_USECASE_IN_STARTED:
				return "Вход \"Пуск прошел\" (АСПТ)";
			case Usecase.ID_USECASE_CONTROL_DUTY:
				return "Вход \"Контроль наряда\"";
			case Usecase.ID_USECASE_OUTPUT:
				return "Выход \"Универсальный\"";
			case Usecase.ID_USECASE_OUTPUT_V4:
				return "Выход \"Универсальный\"";
			default:
				return "[Неизвестная конфигурация (0x" + ((ushort)useCase).ToString("x") + ")]";
			}
		}
	}
}
