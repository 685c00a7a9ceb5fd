/*
 * Handles the link's command exchange with the device: raw requests go through DoBaseCommand,
 * which wraps m_CRProxy.DoBaseCommand and turns its reply header into a RETCODE. A background loop
 * in AnalizerWork drains queued state words, and AnilizeStateWord turns each set flag into a
 * polling loop that fetches found serials, log events or statuses and passes them to the
 * NewSerialsFind, NewLogEvent, NewStatuses and NewStatusesV4 handlers. The tick counter is shared
 * by the two: handling a word resets it, and a long idle period makes the loop re-read the state
 * word itself. The remaining methods build single requests (reset, test mode, clock, serial
 * search), frame configuration files with a 10-byte header, and map hardware, address and use-case
 * codes to display names.
 */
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
		/// <summary>
		/// Sends the requests in batches of at most 20, each as one BC_NDID_INFO call, and collects
		/// the statuses from every reply; an empty list returns an empty result, and a failed or
		/// too-short reply stops the loop and returns whatever was gathered so far.
		/// </summary>
		public List<RequestedStatusV4> RequestStatusV4(List<RequestStructV4> reqStr, ushort userID)
		{
			List<RequestedStatusV4> statuses = new List<RequestedStatusV4>();
			// First batch size: for example, 45 requests give batches of 20, 20 and 5.
			int count = (reqStr.Count >= 20) ? 20 : reqStr.Count;
			int startPos = 0;
			byte[] inBuff = new byte[1 + 8 * count];
			int p = 0;
			while (count != 0)
			{
				// startPos is the slot inside the current batch and p counts finished batches, so
				// p * 20 skips the entries already sent.
				RequestStructV4 str = reqStr[startPos + p * 20];
				Array.Copy(str.area.Data, str.area.m_Index, inBuff, 1 + 8 * startPos, 4);
				Array.Copy(str.node.Data, str.node.m_Index, inBuff, 1 + 8 * startPos + 4, 4);
				// The request goes out only once the last slot of the batch has been filled.
				if (startPos == count - 1)
				{
					inBuff[0] = (byte)count;
					BitConverter.GetBytes(userID).CopyTo(inBuff, 1);
					byte[] data;
					RETCODE rc = DoBaseCommand(BASECOMMAND.BC_NDID_INFO, inBuff, out data);
					if (rc != RETCODE.RC_OK || data == null || data.Length < 5)
					{
						break;
					}
					// The first 4 bytes of the reply are the common answer header; body[0] then
					// holds the number of status records, and they follow back to back from offset
					// 1.
					byte[] body = data.Skip(4).ToArray<byte>();
					byte n = body[0];
					for (int i = 0; i < n; i++)
					{
						byte[] buff = new byte[RequestedStatusV4.STATUSLENGTH];
						// Stops reading when fewer than STATUSLENGTH bytes remain for record i, so
						// a reply that claims more records than it carries yields only the
						// complete ones.
						if (body.Length - 1 - buff.Length * i < buff.Length)
						{
							break;
						}
						Array.Copy(body, 1 + buff.Length * i, buff, 0, buff.Length);
						statuses.Add(new RequestedStatusV4(buff));
					}
					// A batch shorter than 20 can only be the last one, so no further call is
					// needed.
					if (count != 20)
					{
						break;
					}
					p++;
					// Here count is still 20, so this is the number of entries left after p full
					// batches, capped at 20; with exactly 40 requests it becomes 0 and the while
					// condition ends the loop.
					count = ((reqStr.Count - p * count >= 20) ? 20 : (reqStr.Count - p * count));
					startPos = 0;
					inBuff = new byte[1 + 8 * count];
				}
				else
				{
					startPos++;
				}
			}
			return statuses;
		}

		public CONNECTIONKIND ConnectionKind { get; set; }

		/// <summary>
		/// Runs forever on its own thread and owns the creation of m_StateWordCollection, so the
		/// queue is replaced each time this method starts. Queued words are handled one at a time,
		/// with only the dequeue itself done under the lock.
		/// </summary>
		private void AnalizerWork(object obj)
		{
			m_StateWordCollection = new Queue<STATEWORD>();
			while (true)
			{
				if (m_StateWordCollection.Count == 0)
				{
					Thread.Sleep(10);
					this.tick += 10;
					// tick grows by 10 per empty 10 ms pass and AnilizeStateWord resets it, so
					// after 5000 idle passes the current state word is read from the proxy and
					// queued, and CompareVersion runs.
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

		/// <summary>
		/// Checks the flags in a fixed order (serial search, then events, then statuses), so one
		/// word can trigger all three loops in turn. In config-only mode the status part is
		/// skipped.
		/// </summary>
		private void AnilizeStateWord(STATEWORD sw)
		{
			this.tick = 0;
			RETCODE rc = RETCODE.RC_OK;
			byte[] data = null;
			if ((sw & STATEWORD.SW_STARTSERIALS) == STATEWORD.SW_STARTSERIALS)
			{
				if (FindStateChanged != null)
				{
					FindStateChanged(true, ID);
				}
				STATEWORD stateWord = sw;
				// uint.MaxValue asks for serials from the start; afterwards each request passes
				// the last serial received, so the device continues the list from there.
				uint lastSerial = uint.MaxValue;
				while ((stateWord & STATEWORD.SW_STARTSERIALS) == STATEWORD.SW_STARTSERIALS)
				{
					byte[] bytes = BitConverter.GetBytes(lastSerial);
					rc = DoBaseCommand(BASECOMMAND.BC_GET_FIND_SERIALS, bytes, out data);
					if (data == null || data.Length <= 0)
					{
						break;
					}
					// Each reply's first byte is a fresh state word; the loop keeps polling only
					// while it still has SW_STARTSERIALS set.
					stateWord = (STATEWORD)data[0];
					if (data != null && data.Length > 4)
					{
						SerialsReply serialsReply = new SerialsReply(data.Skip(4).ToArray<byte>());
						if (serialsReply.Num > 0)
						{
							lastSerial = serialsReply.serials[serialsReply.Num - 1].SerialNumber;
							if (NewSerialsFind != null)
							{
								NewSerialsFind(serialsReply, ID);
							}
						}
					}
					// RC_ENDOFOBJECTLIST means nothing new for now, so the loop waits 100 ms and
					// asks again; any other non-OK code ends the search, after which
					// FindStateChanged reports false.
					if (rc == RETCODE.RC_ENDOFOBJECTLIST)
					{
						Thread.Sleep(TimeSpan.FromMilliseconds(100.0));
					}
					else
					{
						if (rc != RETCODE.RC_OK)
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
				rc = RETCODE.RC_OK;
				while (rc == RETCODE.RC_OK)
				{
					if (WithoutSnid)
					{
						// m_EventIndex is sent as the position to read from, and it advances with
						// every record handled, so repeated calls walk forward through the event
						// log until a call fails or returns too little.
						rc = DoBaseCommand(BASECOMMAND.BC_NDID_NEW_EVENTS, BitConverter.GetBytes(m_EventIndex), out data);
						if (data == null || rc != RETCODE.RC_OK || data.Length <= 9)
						{
							break;
						}
						// Reply layout: 4-byte header, event count at offset 4, then records each
						// prefixed by a one-byte length, starting at offset 5.
						int i = 5;
						int eventCount = data[4];
						while (eventCount > 0)
						{
							eventCount--;
							// Parsing stops early if fewer than 19 bytes remain or the stated
							// record length runs past the end of the reply.
							if (data.Length - i < 19)
							{
								break;
							}
							int recordLength = data[i];
							i++;
							if (data.Length - i < recordLength)
							{
								break;
							}
							byte[] record = new byte[recordLength];
							Array.Copy(data, i, record, 0, recordLength);
							i += recordLength;
							LogEventRecord logEventRecord = new LogEventRecord(record, WithoutSnid);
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
						// This branch gets one event per call, read from the body after the 4-byte
						// header.
						rc = DoBaseCommand(BASECOMMAND.BC_GET_EVENTS_LIC, BitConverter.GetBytes(m_EventIndex), out data);
						if (data == null || rc != RETCODE.RC_OK || data.Length <= 7)
						{
							break;
						}
						LogEventRecord logEventRecord = new LogEventRecord(data.Skip(4).ToArray<byte>(), WithoutSnid);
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
			}
			if ((sw & STATEWORD.SW_STATUS) == STATEWORD.SW_STATUS)
			{
				if (m_IsOnlyConfigMode)
				{
					return;
				}
				// sequence starts at 0, and each reply supplies the value for the next request, so
				// the loop pages through statuses until a call fails or the reply is 5 bytes or
				// shorter.
				byte sequence = 0;
				rc = RETCODE.RC_OK;
				while (rc == RETCODE.RC_OK)
				{
					if (WithoutSnid)
					{
						rc = DoBaseCommand(BASECOMMAND.BC_NDID_REP_STATUS, new byte[]
						{
							sequence
						}, out data);
					}
					else
					{
						rc = DoBaseCommand(BASECOMMAND.BC_GET_STATUS, new byte[]
						{
							sequence
						}, out data);
					}
					// A null answer leaves the method at once, while a short or failed one only
					// ends this loop.
					if (data == null)
					{
						return;
					}
					if (rc != RETCODE.RC_OK || data.Length <= 5)
					{
						break;
					}
					if (WithoutSnid)
					{
						RequestedStatusReplyV4 replyV4 = new RequestedStatusReplyV4(data.Skip(4).ToArray<byte>());
						sequence = replyV4.Sequence;
						if (NewStatusesV4 != null)
						{
							NewStatusesV4(replyV4.Statuses, ID);
						}
					}
					else
					{
						RequestedStatusReply reply = new RequestedStatusReply(data.Skip(4).ToArray<byte>());
						sequence = reply.Sequence;
						if (NewStatuses != null)
						{
							NewStatuses(reply.Statuses, ID);
						}
					}
				}
			}
		}

		/// <summary>
		/// A null cmd is sent as an empty array. A non-zero proxy result or an empty answer gives
		/// RC_CMDNOTCONNECTED; otherwise ans[1] must echo the command code and ans[2] is returned
		/// as the RETCODE. ans keeps the whole reply, header included, which is why callers skip
		/// its first 4 bytes.
		/// </summary>
		public RETCODE DoBaseCommand(BASECOMMAND bc, byte[] cmd, out byte[] ans)
		{
			ans = null;
			if (cmd == null)
			{
				cmd = new byte[0];
			}
			int ret = m_CRProxy.DoBaseCommand((byte)bc, cmd, out ans);
			if (ret != 0)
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
			// The target is the device itself: an NDID with version 4 when WithoutSnid is set,
			// otherwise an SNID built from HT_BISR and this link's serial number; the action is
			// carried out by DoAction.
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
			// Built the same way as in DoResetSystem, but with 1280 as the second identifier part,
			// and the mode picks the on or off command.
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
			byte[] data;
			RETCODE rc = DoBaseCommand(BASECOMMAND.BC_GET_CONFIGOBJ, new byte[]
			{
				5,
				1
			}, out data);
			// If the reply is not OK or shorter than 10 bytes, the result is the local clock
			// rather than the device time, while the return code still reports the failure.
			dateTime = DateTime.Now;
			if (rc == RETCODE.RC_OK && data != null && data.Length >= 10)
			{
				// The packed 32-bit time sits at offset 6 of the reply and is unpacked by
				// Clock.UnpackTime.
				dateTime = Clock.UnpackTime(BitConverter.ToUInt32(data, 6));
			}
			return rc;
		}

		public RETCODE DoSetSystemTime(DateTime dateTime)
		{
			byte[] answer;
			byte[] request = new byte[]
			{
				5,
				2,
				0,
				0,
				0,
				0
			};
			// The packed time fills bytes 2 to 5, after the two fixed leading bytes of the
			// request.
			BitConverter.GetBytes(Clock.PackTime(dateTime)).CopyTo(request, 2);
			return DoBaseCommand(BASECOMMAND.DC_CONFIGOBJ, request, out answer);
		}

		public RETCODE DoFindSerials(bool mode, ushort userID, ushort wireID, uint sn)
		{
			RubiconConfigObject rubiconConfigObject = new RubiconConfigObject
			{
				ObjSNID = new ConfigObject.SNID(sn, wireID),
				Rubicon = this
			};
			// The extra 4 bytes are uint.MaxValue, the same start value that the serial-fetching
			// loop in AnilizeStateWord uses. Unlike reset and test mode, there is no config-only
			// check here.
			return rubiconConfigObject.DoAction(userID, mode ? CMDCODE.CMDCODE_FIND_ON : CMDCODE.EVCODE_FIND_OFF, BitConverter.GetBytes(uint.MaxValue));
		}

		public RETCODE DoFindSerialsV4(bool mode, ushort userID, ushort wireID, ushort nd)
		{
			RubiconConfigObject rubiconConfigObject = new RubiconConfigObject
			{
				Version = 4,
				ObjNDID = new ConfigObject.NDID(nd, wireID),
				Rubicon = this
			};
			return rubiconConfigObject.DoAction(userID, mode ? CMDCODE.CMDCODE_FIND_ON : CMDCODE.EVCODE_FIND_OFF, BitConverter.GetBytes(uint.MaxValue));
		}

		/// <summary>
		/// Only checks that SDCardPath is set and builds the file bytes and name, writing nothing
		/// itself. It returns an empty string on success and a non-empty message on failure.
		/// </summary>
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
			// The name is the FileID as lowercase hex plus FILEEXTENTION; for example, FileID 0x1A
			// gives "1a" followed by the extension.
			fileName = ((ushort)pack.FileID).ToString("x") + FILEEXTENTION;
			if (pack.FileVersion == 0)
			{
				// A version of 0 is changed to 1 on the pack object itself, so the caller sees the
				// change.
				pack.FileVersion = 1;
			}
			byte headerSize = 10;
			list.Add(headerSize);
			list.Add((byte)pack.FileType);
			list.AddRange(BitConverter.GetBytes((ushort)pack.FileID));
			list.AddRange(BitConverter.GetBytes(pack.FileHID));
			// After the first four appends, the list holds 6 bytes. Inserting the 2-byte data
			// length at index 2 moves FileID to offsets 4–5 and FileHID to 6–7, and the version is
			// then appended at 8–9, giving the 10 bytes that headerSize states before the data.
			list.InsertRange(2, BitConverter.GetBytes((ushort)pack.FileData.Length));
			list.AddRange(BitConverter.GetBytes(pack.FileVersion));
			list.AddRange(pack.FileData);
			return list.ToArray();
		}

		internal static void GetFileHeader(IFilepackable pack, byte[] data)
		{
			// Reads the layout that GetFileData writes, except that it takes the header size from
			// byte 0 instead of assuming 10.
			byte headerSize = data[0];
			pack.FileType = (FILETYPE)data[1];
			pack.FileDataSize = BitConverter.ToUInt16(data, 2);
			// A stored size of 0 means the data runs to the end: a 30-byte buffer with a 10-byte
			// header gives 20 data bytes.
			if (pack.FileDataSize == 0)
			{
				pack.FileDataSize = (ushort)(data.Length - headerSize);
			}
			pack.FileID = (FILEIDS)BitConverter.ToUInt16(data, 4);
			pack.FileHID = BitConverter.ToUInt16(data, 6);
			pack.FileVersion = BitConverter.ToUInt16(data, 8);
			byte[] fileData = new byte[pack.FileDataSize];
			Array.Copy(data, headerSize, fileData, 0, fileData.Length);
			pack.FileData = fileData;
		}

		public static HARDWARETYPE ConvertHartdwareStringToType(string typeName)
		{
			// Needs an exact, case-sensitive match with one of these names; null or any other text
			// gives 0.
			if (typeName != null)
			{
				if (typeName == "ППК")
				{
					return HARDWARETYPE.HT_PPK;
				}
				if (typeName == "СКАШ")
				{
					return HARDWARETYPE.HT_SKASH;
				}
				if (typeName == "БИС-Р")
				{
					return HARDWARETYPE.HT_BISR;
				}
				if (typeName == "БИС-01")
				{
					return HARDWARETYPE.HT_BIS01;
				}
				if (typeName == "КА2")
				{
					return HARDWARETYPE.HT_KA2;
				}
				if (typeName == "СКИУ-01")
				{
					return HARDWARETYPE.HT_SKIU01;
				}
				if (typeName == "СКИУ-02")
				{
					return HARDWARETYPE.HT_SKIU02;
				}
				if (typeName == "СКИУ-06")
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
				// HT_BISR is shown as "БИС/БИУ", which ConvertHartdwareStringToType does not
				// accept, and several types listed here have no reverse mapping there.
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
				// Unknown types show their numeric value cast to a byte.
				return "[Неизветный тип устройства:" + (byte)type + "]";
			}
		}

		/// <summary>
		/// The four cases listed here return the same text as ConvertSisAddrTypeToString does;
		/// every other value is passed on to it.
		/// </summary>
		public static string ConvertSisAddrTypeToStringFull(SIS_ADDR addr)
		{
			switch (addr)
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
			switch (addr)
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
			// Use case 0 is shown as the catch-all label.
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
			// ID_USECASE_OUTPUT and ID_USECASE_OUTPUT_V4 share one label.
			case Usecase.ID_USECASE_OUTPUT_V4:
				return "Выход \"Универсальный\"";
			default:
				// Unknown use cases show their value in lowercase hex; for example, 0x2F appears
				// as "0x2f".
				return "[Неизвестная конфигурация (0x" + ((ushort)useCase).ToString("x") + ")]";
			}
		}
	}
}
