/*
 * Builds and parses the frames of a byte-oriented device protocol. To send, the caller fills a
 * buffer with fillHeader, then addData, then formPacket: the header and payload get a
 * little-endian CRC-16 and an optional 2-byte sequence number, and a zero is stuffed after each
 * prefix byte found in the body. RubiconReceiver is a byte-by-byte state machine that syncs on a
 * prefix pair, drops the stuffed zeros and checks the CRC. Its offset, skipZero and masterPackage
 * survive between calls, so one frame can arrive across several portions. QueueCommand holds a
 * prepared command, its answer and a retry count.
 */
using System.IO.Ports;
using System.Net.Sockets;

namespace comserv
{    
    // Формирование пакетов протокола и расчёт контрольной суммы
    class Rubicon
    {
        /// <summary>
        /// Lookup table for a byte-at-a-time CRC-16 that shifts right, indexed by the low 8 bits of
        /// (input byte XOR current crc), so it has 256 entries.
        /// </summary>
        static ushort[] crcTable = { 0, 4489, 8978, 12955, 17956, 22445, 25910, 29887, 35912, 40385, 44890, 48851, 51820, 56293, 59774, 63735,    4225, 264, 13203, 8730, 22181, 18220, 30135, 25662, 40137, 36160, 49115, 44626, 56045, 52068, 63999, 59510,
           8450, 12427, 528, 5017, 26406, 30383, 17460, 21949, 44362, 48323, 36440, 40913, 60270, 64231, 51324, 55797, 12675, 8202, 4753, 792, 30631, 26158, 21685, 17724, 48587, 44098, 40665, 36688, 64495, 60006,
           55549, 51572, 16900, 21389, 24854, 28831, 1056, 5545, 10034, 14011, 52812, 57285, 60766, 64727, 34920, 39393, 43898, 47859, 21125, 17164, 29079, 24606, 5281, 1320, 14259, 9786, 57037, 53060, 64991,
           60502, 39145, 35168, 48123, 43634, 25350, 29327, 16404, 20893, 9506, 13483, 1584, 6073, 61262, 65223, 52316, 56789, 43370, 47331, 35448, 39921, 29575, 25102, 20629, 16668, 13731, 9258, 5809, 1848,
           65487, 60998, 56541, 52564, 47595, 43106, 39673, 35696, 33800, 38273, 42778, 46739, 49708, 54181, 57662, 61623, 2112, 6601, 11090, 15067, 20068, 24557, 28022, 31999, 38025, 34048, 47003, 42514,
           53933, 49956, 61887, 57398, 6337, 2376, 15315, 10842, 24293, 20332, 32247, 27774, 42250, 46211, 34328, 38801, 58158, 62119, 49212, 53685, 10562, 14539, 2640, 7129, 28518, 32495, 19572, 24061, 46475,
           41986, 38553, 34576, 62383, 57894, 53437, 49460, 14787, 10314, 6865, 2904, 32743, 28270, 23797, 19836, 50700, 55173, 58654, 62615, 32808, 37281, 41786, 45747, 19012, 23501, 26966, 30943, 3168,
           7657, 12146, 16123, 54925, 50948, 62879, 58390, 37033, 33056, 46011, 41522, 23237, 19276, 31191, 26718, 7393, 3432, 16371, 11898, 59150, 63111, 50204, 54677, 41258, 45219, 33336, 37809, 27462, 31439,
           18516, 23005, 11618, 15595, 3696, 8185, 63375, 58886, 54429, 50452, 45483, 40994, 37561, 33584, 31687, 27214, 22741, 18780, 15843, 11370, 7921, 3960 };

        /// <summary>
        /// Same algorithm as the array overload below, working on a raw pointer.
        /// </summary>
        static unsafe uint nilInsert(byte* data, uint size, bool slave)
        {
            if (size < 2)
                return 0;

            // Walks from the end down to i = 3, testing byte i-1, so bytes 0 and 1 of the prefix
            // are never followed by a stuffed zero. Because it walks downward, a zero inserted at
            // i only moves bytes already scanned. Example: size 10 with data[5] = 0xb6 gives a 0
            // at index 6 and a returned size of 11.
            for (uint i = size - 1; i > 2; --i)
            {
                byte a = *(data + i - 1);
                if (a == 0xb6 || (a == 0xb9 && slave))
                {
                    for (uint j = size; j > i; --j)
                        *(data + j) = *(data + j - 1);
                    *(data + i) = 0;
                    size++;
                }
            }
            return size;
        }

        /// <summary>
        /// Array form of the stuffing pass. The buffer needs spare room past size, one byte for
        /// each zero inserted, because the shift writes data[size] and beyond. Inputs shorter than
        /// 2 return 0.
        /// </summary>
        static uint nilInsert(byte[] data, uint size, bool slave)
        {
            if (size < 2)
                return 0;

            for (uint i = size - 1; i > 2; --i)
            {
                byte a = data[i - 1];
                // Master frames (slave false) stuff only after 0xb6. Slave frames stuff after both
                // 0xb6 and 0xb9, matching what checkSkipZero expects on the receiving side.
                if (a == 0xb6 || (a == 0xb9 && slave))
                {
                    // Shifts the tail right by one, starting at the end, so no byte is overwritten
                    // before it has been moved.
                    for (uint j = size; j > i; --j)
                        data[j] = data[j - 1];
                    data[i] = 0;
                    size++;
                }
            }
            return size;
        }
     
        /// <summary>
        /// Радет и прибавляет контрольную сумму
        /// </summary>
        /// <param name="buf">изначально пермутуемый буфер</param>
        /// <param name="len">длина буфера</param>
        /// <param name="crc_old">Начальное значение CRC</param>
        /// <returns></returns>
        public static unsafe uint crc16(byte* buf, int len, ushort crc_old)
        {
            // The running value starts at crc_old, so a long buffer can be checksummed in pieces
            // by passing the previous result. A len of 0 or less returns crc_old unchanged.
            uint crc = crc_old;
            if (len > 0)
            {
                byte* data;
                data = buf;
                do
                {
                    crc = crcTable[(*data ^ crc) & 0xFF] ^ (crc >> 8);
                    data++;
                    --len;
                } while (len != 0);
            }
            return crc;
        }
        /// <summary>
        /// Радет и прибавляет контрольную сумму
        /// </summary>
        /// <param name="buf">изначально пермутуемый буфер</param>
        /// <param name="len">длина буфера</param>
        /// <param name="crc_old">Начальное значение CRC</param>
        /// <returns></returns>
        public static uint crc16(byte[] buf, int len, ushort crc_old)
        {
            // Same as the pointer version. count indexes buf while len counts down to zero.
            uint crc = crc_old;
            uint count = 0;
            if (len > 0)
            {
                do
                {
                    // The table lookup on the low byte is XORed with the remaining high bits
                    // shifted down by 8, so the result always fits in 16 bits.
                    crc = crcTable[(buf[count] ^ crc) & 0xFF] ^ (crc >> 8);
                    count++;
                    --len;
                } while (len != 0);
            }
            return crc;
        }
        /// <summary>
        /// Инициализация пакета
        /// </summary>
        /// <param name="data">инициализируемый пакет</param>
        /// <param name="type">тип прибора</param>
        /// <param name="serial">серийный номер устройства</param>
        /// <param name="slave">в какую сторону пакет</param>
        /// <param name="command">команда в пакете</param>
        public static void fillHeader(byte[] data, uint type, uint serial, bool slave, uint command)
        {
            // Packet layout: [0] prefix, [1] 'I' or 'F', [2] type, [3..4] serial with the low byte
            // first, [5] length, [6] command. Length starts at 1 because it counts the command
            // byte plus any payload. Example: serial 0x1234 gives [3] = 0x34 and [4] = 0x12.
            if (slave)
            {
                data[0] = 0xb9;
                data[1] = (byte)'F';
            }
            else
            {
                data[0] = 0xb6;
                data[1] = (byte)'I';
            }

            data[2] = (byte)type;
            data[3] = (byte)(serial);
            data[4] = (byte)(serial >> 8);
            data[5] = 1;
            data[6] = (byte)command;
        }
        /// <summary>
        /// Инициализация пакета
        /// </summary>
        /// <param name="data">инициализируемый пакет</param>
        /// <param name="type">тип прибора</param>
        /// <param name="serial">серийный номер устройства</param>
        /// <param name="slave">в какую сторону пакет</param>
        /// <param name="command">команда в пакете</param>
            public static unsafe void fillHeader(byte* data, uint type, uint serial, bool slave, uint command)
        {
            // Pointer twin of the header writer above, with the same byte layout.
            if (slave)
            {
                *data = 0xb9;
                *(data + 1) = (byte)'F';
            }
            else
            {
                *data = 0xb6;
                *(data + 1) = (byte)'I';
            }

            *(data + 2) = (byte)type;
            *(data + 3) = (byte)(serial);
            *(data + 4) = (byte)(serial >> 8);
            *(data + 5) = 1;
            *(data + 6) = (byte)command;
        }

        /// <summary>
        /// Добавить данные в пакет
        /// </summary>
        /// <param name="data">данный пакет</param>
        /// <param name="dataLen">максимальная длина пакета</param>
        /// <param name="src">данные которые надо добавить</param>
        /// <param name="len">количество данных, которые надо добавить</param>
        public static unsafe void addData(byte* data, uint dataLen, byte* src, uint len)
        {
            // Payload goes right after the command byte, at offset 7, and the length byte grows by
            // len. dataLen is compared with the length value, not with a byte count. If the new
            // length would exceed dataLen, len becomes 0 and nothing is copied. Example: length 1,
            // len 4, dataLen 10 gives a length of 5 and bytes 7..10 filled.
            int count;
            byte Lold = *(data + 5);

            if ((Lold + len) > dataLen)
                len = 0;

            *(data + 5) = (byte)(Lold + len);

            count = 0;
            if (0U < len)
            {
                byte* PerenosData = data + 7;
                do
                {
                    *(PerenosData + count) = *(src + count);
                    count++;
                } while (count < len);
            }
        }
        /// <summary>
        /// Добавить данные в пакет
        /// </summary>
        /// <param name="data">данный пакет</param>
        /// <param name="dataLen">максимальная длина пакета</param>
        /// <param name="src">данные которые надо добавить</param>
        /// <param name="len">количество данных, которые надо добавить</param>
        public static  void addData(byte[] data, uint dataLen, byte[] src, uint len)
        {
            // Array twin of the pointer version. The do-while only runs when len is above zero.
            int count;
            byte Lold = data[5];

            if ((Lold + len) > dataLen)
                len = 0;

            data[5] = (byte)(Lold + len);

            count = 0;
            if (0U < len)
            {
                do
                {
                    data[count + 7] = src[count];
                    count++;
                } while (count < len);
            }
        }

        /// <summary>
        /// Формирование пакета. Добавляется контрольная сумма
        /// </summary>
        /// <param name="packet">пакет</param>
        /// <param name="seqNum"> Добавлять ли порядковый номер </param>
        /// <param name="num">порядковый номер</param>
        /// <param name="slave">в другую сторону</param>
        /// <returns></returns>
        public static unsafe uint formPacket(byte* packet, bool seqNum, uint num, bool slave)
        {
            uint	pos;
            ushort	crc;

            // Bytes 0..5 plus length bytes from offset 6 make length + 6 checksummed bytes.
            // Example: a command-only packet (length 1) is checksummed over 7 bytes, and the CRC
            // lands at indexes 7 and 8, low byte first.
            pos = (uint)(*(packet + 5) + 6);		// calc crc
            crc = (ushort)crc16(packet, (int)pos, 0);
            *(packet + pos) = (byte)crc;
            pos++;
            *(packet + pos) = (byte)(crc >> 8);
            pos++;

            // The sequence number follows the CRC, low byte first.
            if (seqNum)	// добавление порядкового номера и исключение 0
            {	
                *(packet + pos) = (byte)num;
                pos++;
                *(packet + pos) = (byte)(num >> 8);
                pos++;

                // A 0 is appended here when the high byte of the sequence number is 0xb6, because
                // nilInsert never inspects the byte in the final position; its first check is
                // data[size-2].
                if(*(packet + pos - 1) == 0xb6)
                {
                    *(packet + pos) = 0; // вставка 0
                    pos++;
                }
            }

            // Returns the total byte count to transmit after stuffing.
            return nilInsert(packet, pos, slave);
        }
        /// <summary>
        /// Формирование пакета. Добавляется контрольная сумма
        /// </summary>
        /// <param name="packet">пакет</param>
        /// <param name="seqNum"> Добавлять ли порядковый номер </param>
        /// <param name="num">порядковый номер</param>
        /// <param name="slave">в другую сторону</param>
        /// <returns></returns>
        public static uint formPacket(byte[] packet, bool seqNum, uint num, bool slave)
        {
            uint pos;
            ushort crc;

            // Array twin of the pointer version. Example: length 3 gives a CRC over bytes 0..8,
            // written at 9 and 10.
            pos = (uint)(packet[5] + 6);		// calc crc
            crc = (ushort)crc16(packet, (int)pos, 0);
            packet[pos] = (byte)crc;
            pos++;
            packet[pos] = (byte)(crc >> 8);
            pos++;

            if (seqNum)	// добавление порядкового номера и исключение 0
            {
                packet[pos] = (byte)num;
                pos++;
                packet[pos] = (byte)(num >> 8);
                pos++;

                if (packet[pos - 1] == 0xb6)
                {
                    packet[pos] = 0; // вставка 0
                    pos++;
                }
            }

            // Stuffing covers the header and payload but not the very last byte; see the check
            // just above.
            return nilInsert(packet, pos, slave);
        }
        #region Обработка одиночных символов

       /// <summary>
       /// Returns true when the byte after c is a stuffed zero that the receiver must drop. This
       /// only happens from position 2 on. Master frames stuff after 0xb6; other frames stuff after
       /// 0xb6 or 0xb9, mirroring nilInsert.
       /// </summary>
       public static bool checkSkipZero(byte c, uint offset, bool masterPackage)
        {
            if(offset > 1) // len > 2
            {
			    if(masterPackage)
                {
                    if(c == 0xb6) // если ожидается ответ на префикс 1
                        return true;
                }
			    else
                {
                    if(c == 0xb6 || c == 0xb9) // если ожидается ответ на префикс 2
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The length byte is at index 5, so a size is known only once offset reaches 5; before
        /// that it returns 0. The size is 6 header bytes + length + 2 CRC bytes, plus 2 with a
        /// sequence number. Example: length 1 gives 9 bytes, or 11 with a sequence number. A length
        /// of 255 gives at most 265 bytes, so the receive buffer must hold that many.
        /// </summary>
        public static unsafe uint packageLenght(byte* packet, int offset, bool isSequnceNumber)
        {
            if(offset >= 5) 
            {
                if(isSequnceNumber)
                   return (uint) (*(packet + 5) + 10);
			    else 
                   return (uint) (*(packet + 5) + 8);
            }
            return 0;
        }
        #endregion
    }
    
    //Класс для декодирования полученных пакетов.
    class RubiconReceiver
    {
        /// <summary>
        /// skipZero is true when the next incoming byte is a stuffed zero to discard.
        /// </summary>
        private bool skipZero = false;
        /// <summary>
        /// True when the current frame began with 0xb6, false when it began with 0xb9; it selects
        /// the second prefix byte and the stuffing rule.
        /// </summary>
        private bool masterPackage;
        /// <summary>
        /// Index in the receive buffer where the next byte is stored; 0 means the receiver is
        /// hunting for a prefix.
        /// </summary>
        private uint offset;
        private byte deviceType;//байт с типом прибора
        private ushort deviceSerial;//cерийный номер
        /// <summary>
        /// ncrc counts frames that failed the CRC. garbageBytes counts bytes since the last good
        /// frame and is reset to 0 on a match.
        /// </summary>
        public uint ncrc = 0;
        public uint garbageBytes = 0;
        /// <summary>
        /// Set by isMyPacket when the type matches but the serial does not, so the caller can learn
        /// which device answered.
        /// </summary>
        public ushort realSerial;

        /// <summary>
        /// NONE means the frame is still incomplete, PERSIST means a complete frame passed the CRC,
        /// BAD_CRC means a complete frame failed it.
        /// </summary>
        enum receiveResult
        {
            RESULT_NONE = 0,
            RESULT_PERSIST,
            RESULT_BAD_CRC
        };
        /// <summary>
        /// Попадание байта в обработку
        /// </summary>
        /// <param name="c">ждобавляемый байт</param>
        /// <param name="packet">буфер, в который добавляем</param>
        /// <param name="isSequnceNumber">нужно ли считать порядковый номер</param>
        /// <returns>Состояние приемника</returns>
        private unsafe receiveResult receiveByte(byte c, byte* packet, bool isSequnceNumber)
        {
            // Single-byte form of the state machine in receive. On a CRC failure it returns
            // RESULT_BAD_CRC and leaves ncrc as it is.
            uint temp;
            ushort crc;
            // pleng is computed before c is stored. It is only used once offset is past 5, when
            // buffer[5] already holds the length.
            int pleng = (int)Rubicon.packageLenght(packet, (int)offset, isSequnceNumber);
            garbageBytes++;
            if (skipZero)
            {
                skipZero = false;
            }
            else
            {
                skipZero = Rubicon.checkSkipZero(c, offset, masterPackage);

                *(packet + offset) = c;

                // Payload, CRC and sequence bytes: the byte is stored and the frame completes when
                // offset reaches the full packet size.
                if (offset > 5)
                {
                    offset++;
                    if (offset >= (uint)pleng)
                    {
                        skipZero = false;

                        offset = 0;

                        temp = (uint)(*(packet + 5) + 6/*prefix(2) + type(1) + command(1) + serial(2) */);
                        crc = (ushort)Rubicon.crc16(packet, (int)temp, 0);

                        // The received CRC is read low byte first from the two bytes just after
                        // the checksummed range.
                        if (crc != (*(packet + temp + 1) * 256 + *(packet + temp)))
                        {
                            return receiveResult.RESULT_BAD_CRC;
                        }
                        else
                        {
                            garbageBytes = 0;
                            return receiveResult.RESULT_PERSIST;
                        }
                    }
                }
                else
                {
                    // Offsets 2..5 (type, serial, length) are stored without checks.
                    if (offset > 1)
                    {
                        if (offset == 5)
                            Rubicon.packageLenght(packet, 5, isSequnceNumber);
                        offset++;
                    }
                    else
                    {
                        // A prefix byte seen while expecting the second byte restarts sync, so a
                        // repeated prefix begins a new frame instead of being lost.
                        if (c == 0xb6 || c == 0xb9)
                            offset = 0;

                        if (offset != 0)
                        {
                            if (masterPackage)
                            {
                                if (c == 0x49)
                                    offset++;
                                else
                                    offset = 0;
                            }
                            else
                            {
                                if (c == 0x46)
                                    offset++;
                                else
                                    offset = 0;
                            }
                            skipZero = false;
                        }
                        else
                        {
                            // At offset 0, any byte other than 0xb6 or 0xb9 is dropped, and offset
                            // stays 0.
                            if (c == 0xb6)
                            {
                                masterPackage = true;
                                ++offset;
                            }
                            else
                            {
                                if (c == 0xb9)
                                {
                                    masterPackage = false;
                                    ++offset;
                                }
                            }
                        }
                    }
                }
            }
            return receiveResult.RESULT_NONE;
        }
        /// <summary>
        /// Очистка приемника, с установкой необходимых параметров.
        /// </summary>
        /// <param name="type">какие принимаем типы</param>
        /// <param name="serial">с каким серийным номером</param>
        public void clear(byte type, ushort serial)
        {
            // Resets the framing state and counters and sets the type and serial filter that
            // isMyPacket uses.
            offset = 0;
            skipZero = false;
            masterPackage = false;
            ncrc = garbageBytes = 0;
            realSerial = 0;

            deviceType = type;
            deviceSerial = serial;
        }
        /// <summary>
        /// Заглушка для Clear
        /// </summary>
        public RubiconReceiver()
        {
            // 0xff and 0xffff act as wildcards in isMyPacket, so this receiver accepts any device.
            clear(0xff, 0xffff);
        }
        /// <summary>
        /// Полноценный конструктор
        /// </summary>
        /// <param name="type">тип прибора</param>
        /// <param name="serial">Серийный номер устройства</param>
        public RubiconReceiver(byte type, ushort serial)
        {
            clear(type, serial);
        }

        /// <summary>
        /// Проверка на соответствие типу и номеру, который ожидаем
        /// </summary>
        /// <param name="packet">Этот пакет нужно проверить</param>
        /// <returns>true - если пакет кошерный</returns>
        public unsafe bool isMyPacket(byte* packet)
        {
            // The serial is read low byte first from bytes 3 and 4. Example: filter type 0xff,
            // serial 0x0102, packet serial 0x0103 gives false and sets realSerial to 0x0103.
            uint serial = (uint)(*(packet + 3) + 256 * (*(packet + 4)));
            if (deviceType == 0xff || deviceType == *(packet + 2))
            {
                if (deviceSerial == 0xffff || deviceSerial == serial)
                {
                    return true;
                }
                realSerial = (ushort)serial;
            }
            return false;
        }
        
        /// <summary>
        /// Прием из очереди попаданий символов
        /// </summary>
        /// <param name="buffer">Буфер для принятого пакета</param>
        /// <param name="portion">Очередной порцыя</param>
        /// <param name="len">длина порции</param>
        /// <param name="isSequnceNumber">нужно ли считать порядковый номер</param>
        /// <returns>Запишется ли пакет в буфер</returns>
        public unsafe bool receive(byte* buffer, byte* portion, uint len, bool isSequnceNumber)
        {
            // Feeds a portion byte by byte into buffer, which must outlive calls because a frame
            // can span portions. It returns true as soon as one frame passes its CRC. The bytes
            // after that in the portion are not processed by this call, and offset is already back
            // at 0.
            int count;
            byte c;
            count = 0;
            while (count < len)
            {
                c = *(portion + count);
                int pleng = (int)Rubicon.packageLenght(buffer, (int)offset, isSequnceNumber);
                garbageBytes++;
                if (skipZero)
                {
                    skipZero = false;
                }
                else
                {
                    // The flag is decided before storing, from the byte and its position; the next
                    // byte is then skipped without advancing offset.
                    skipZero = Rubicon.checkSkipZero(c, offset, masterPackage);

                    *(buffer + offset) = c;

                    uint temp;
                    ushort crc;
                    if (offset > 5)
                    {
                        offset++;
                        if (offset >= (uint)pleng)
                        {
                            skipZero = false;

                            offset = 0;

                            temp = (uint)(*(buffer + 5) + 6/*prefix(2) + type(1) + command(1) + serial(2) +legth*/);
                            crc = (ushort)Rubicon.crc16(buffer, (int)temp, 0);

                            // On a match the frame stays in buffer from index 0. On a mismatch
                            // ncrc grows and scanning continues with the next byte.
                            if (crc == (*(buffer + temp + 1) * 256 + *(buffer + temp)))
                            {
                                garbageBytes = 0;
                                return true;
                            }
                            ncrc++;
                        }
                    }
                    else
                    {
                        if (offset > 1)
                        {
                            if (offset == 5)
                                Rubicon.packageLenght(buffer, 5, isSequnceNumber);
                            offset++;
                        }
                        else
                        {
                            if (c == 0xb6 || c == 0xb9)
                                offset = 0;

                            if (offset != 0)
                            {
                                if (masterPackage)
                                {
                                    if (c == 0x49)
                                        offset++;
                                    else
                                        offset = 0;
                                }
                                else
                                {
                                    if (c == 0x46)
                                        offset++;
                                    else
                                        offset = 0;
                                }
                                skipZero = false;
                            }
                            else
                            {
                                if (c == 0xb6)
                                {
                                    masterPackage = true;
                                    ++offset;
                                }
                                else
                                {
                                    if (c == 0xb9)
                                    {
                                        masterPackage = false;
                                        offset++;
                                    }
                                }
                            }
                        }
                    }
                }
                count++;
            }
            return false;
        }
        /// <summary>
        /// Прием из очереди попаданий символов
        /// </summary>
        /// <param name="buffer">Буфер для принятого пакета</param>
        /// <param name="portion">Очередной порцыя</param>
        /// <param name="len">длина порции</param>
        /// <param name="isSequnceNumber">нужно ли считать порядковый номер</param>
        /// <returns>Запишется ли пакет в буфер</returns>
        public unsafe bool receive(byte* buffer, byte[] portion, uint len, bool isSequnceNumber)
        {
            // Managed-array overload of the same state machine; the packet buffer is still a
            // pointer.
            int count;
            byte c;
            count = 0;
            while (count < len)
            {
                c = portion[ count];
                int pleng = (int)Rubicon.packageLenght(buffer, (int)offset, isSequnceNumber);
                garbageBytes++;
                if (skipZero)
                {
                    skipZero = false;
                }
                else
                {
                    skipZero = Rubicon.checkSkipZero(c, offset, masterPackage);

                    *(buffer + offset) = c;

                    uint temp;
                    ushort crc;
                    if (offset > 5)
                    {
                        offset++;
                        if (offset >= (uint)pleng)
                        {
                            skipZero = false;

                            offset = 0;

                            temp = (uint)(*(buffer + 5) + 6/*prefix(2) + type(1) + command(1) + serial(2) + length*/);
                            crc = (ushort)Rubicon.crc16(buffer, (int)temp, 0);

                            if (crc == (*(buffer + temp + 1) * 256 + *(buffer + temp)))
                            {
                                garbageBytes = 0;
                                return true;
                            }
                            ncrc++;
                        }
                    }
                    else
                    {
                        if (offset > 1)
                        {
                            if (offset == 5)
                                Rubicon.packageLenght(buffer, 5, isSequnceNumber);
                            offset++;
                        }
                        else
                        {
                            if (c == 0xb6 || c == 0xb9)
                                offset = 0;

                            if (offset != 0)
                            {
                                if (masterPackage)
                                {
                                    if (c == 0x49)
                                        offset++;
                                    else
                                        offset = 0;
                                }
                                else
                                {
                                    if (c == 0x46)
                                        offset++;
                                    else
                                        offset = 0;
                                }
                                skipZero = false;
                            }
                            else
                            {
                                if (c == 0xb6)
                                {
                                    masterPackage = true;
                                    ++offset;
                                }
                                else
                                {
                                    if (c == 0xb9)
                                    {
                                        masterPackage = false;
                                        offset++;
                                    }
                                }
                            }
                        }
                    }
                }
                count++;
            }
            return false;
        }
    }

    // Очередь запросов
    class QueueCommand
    {
        // Команда, которую надо отправить
        public byte[] cmd;
        // Ответ на команду
        public byte[] answer;
        // Есть потребность в отправке команды
        public bool packetMustSend;
        // Основная команда
        public byte base_command;
        // Сколько раз была отправлена
        public int trying_num;

        // База
        // Параметры
        // <param name="bc">базовая</param>
        // <param name="send_cmd">что отправлять</param>
        // <param name="trying">сколько раз отправлять</param>
        public QueueCommand(byte bc, byte[] send_cmd, uint trying)
        {
            // answer is left unset here. trying_num is the retry count cast from uint to int.
            cmd = send_cmd;
            packetMustSend = true;
            base_command = bc;
            trying_num = (int)trying;
        }
    }
}
