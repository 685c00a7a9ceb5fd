using System;
using RubiconSrv.Links;
namespace RubiconSrv.Data
{
    /// <summary>
    /// Тип данных для интерфейсного блока ПУ-03r.
    /// </summary>
    public class PUO03r : Hardware
    {
        /// <summary>
        /// Версия
        /// </summary>
        public const ushort Version = 2;
        /// <summary>
        /// Длина данных для пу03r
        /// </summary>
        public const int DATALENGTH = 12;

        /// <summary>
        /// Конструктор для создания ПУ03r
        /// </summary>
        /// <param name="line">Шлэйф</param>
        public PUO03r(int line)
            : base(HARDWARETYPE.HT_PUO3R_DEVICE, GetDataLen(line, DATALENGTH), line)
        {
        }

        /// <summary>
        /// Конструктор который создает ПУ03r из файла
        /// </summary>
        /// <param name="data"></param>
        /// <param name="handler"></param>
        public PUO03r(byte[] data, ushort handler)
            : base(data, handler)
        {
            // The base constructor has already run. A shorter input then replaces Data with a
            // zero-filled array of DATALENGTH (12) bytes. For example, a 10-byte input keeps its
            // 10 bytes and gains 2 zeros at the end.
            if (data.Length < DATALENGTH)
            {
                byte[] temp = new byte[DATALENGTH];
                // Exactly data.Length bytes are copied at the same offsets, so only the tail is
                // zero. Input of 12 bytes or more skips this branch.
                Array.Copy(data, 0, temp, 0, data.Length);
                Data = temp;
            }
        }

        /// <summary>
        /// Включать подсветку при нажатии кнопки
        /// Свойство: Доступ.Чтение + Доступ.Запись
        /// Тип: булево значение
        /// @param true - осуществлять подсветку при нажатии,
        /// false - не осуществлять подсветку при нажатии
        /// </summary>
        public bool Backlight
        {
            get
            {
                // Bits 0 to 4 of the byte at HeaderSize are the flags. Each setter stores the byte
                // returned by SetBit for its own bit index.
                return ConfigObject.GetBit(Data[HeaderSize], 0);
            }
            set
            {
                Data[HeaderSize] = ConfigObject.SetBit(Data[HeaderSize], 0, value);
            }
        }

        /// <summary>
        /// Блокировка клавиатурного блока
        /// Свойство: Доступ.Чтение + Доступ.Запись
        /// Тип: булево значение
        /// @param true - клавиатурный блок заблокирован,
        /// false - клавиатурный блок разблокирован
        /// </summary>
        public bool Block
        {
            get
            {
                return ConfigObject.GetBit(Data[HeaderSize], 1);
            }
            set
            {
                Data[HeaderSize] = ConfigObject.SetBit(Data[HeaderSize], 1, value);
            }
        }

        /// <summary>
        /// Режим охраны
        /// Свойство: Доступ.Чтение + Доступ.Запись
        /// Тип: булево значение
        /// @param true - режим открытой дверри 
        /// (без обратной связи) 
        /// для СКУД используем просто ПУ без всяких ограничений
        /// false - закрытая дверь
        /// (с обратной связью) - для обработчиков
        /// </summary>
        public bool Home_Mode
        {
            get
            {
                return ConfigObject.GetBit(Data[HeaderSize], 2);
            }
            set
            {
                Data[HeaderSize] = ConfigObject.SetBit(Data[HeaderSize], 2, value);
            }
        }

        /// <summary>
        /// Разрешено ли автоматическая блокировка
        /// Свойство: Доступ.Чтение + Доступ.Запись
        /// Тип: булево значение
        /// @param true если разрешено,
        /// false если неразрешено
        /// </summary>
        public bool Enable_Autoblocking
        {
            get
            {
                // Bit 3 is stored inverted: a set bit means autoblocking is off. A zero byte,
                // including padding from the file constructor, reads as enabled.
                return !ConfigObject.GetBit(Data[HeaderSize], 3);
            }
            set
            {
                // The value is negated before storing, so true clears bit 3.
                Data[HeaderSize] = ConfigObject.SetBit(Data[HeaderSize], 3, !value);
            }
        }

        /// <summary>
        /// Запрет воспроизведения звука
        /// Свойство: Доступ.Чтение + Доступ.Запись
        /// Тип: булево значение
        /// @param true - коннфигурация звука запрещена,
        /// false - конфигурация через звук разрешена
        /// </summary>
        public bool Disable_Buzzer
        {
            get
            {
                return ConfigObject.GetBit(Data[HeaderSize], 4);
            }
            set
            {
                Data[HeaderSize] = ConfigObject.SetBit(Data[HeaderSize], 4, value);
            }
        }

        /// <summary>
        /// Время сообщения о входе-выходе
        /// Свойство: Доступ.Чтение + Доступ.Запись
        /// Тип Ushort
        /// @param задержка в сек. для отображения информации
        /// о входе-выходе
        /// </summary>
        public ushort Notify_Time
        {
            get
            {
                // The byte at HeaderSize + 1 is not used by these properties. The ushort fields
                // sit at +2, +4 and +6, two bytes each, ending at HeaderSize + 7.
                return ConfigObject.GetUshort(Data, HeaderSize + 2);
            }
            set
            {
                ConfigObject.SetUshort(Data, HeaderSize + 2, value);
            }
        }

        /// <summary>
        /// Требуемый уровень доступа
        /// Свойство: Доступ.Чтение + Доступ.Запись
        /// Тип Ushort
        /// @param требуемый уровень доступа
        /// </summary>
        public ushort Access_Level
        {
            get
            {
                return ConfigObject.GetUshort(Data, HeaderSize + 4);
            }
            set
            {
                ConfigObject.SetUshort(Data, HeaderSize + 4, value);
            }
        }

        /// <summary>
        /// Номер профиля для вывода имени пользователя
        /// Свойство: Доступ.Чтение + Доступ.Запись
        /// Тип Ushort
        /// @param номер профиля для вывода имени
        /// пользователя (пустой, если значение 0)
        /// </summary>
        public ushort User_Number
        {
            get
            {
                // The summary defines 0 as no profile, so zero padding reads as no profile.
                return ConfigObject.GetUshort(Data, HeaderSize + 6);
            }
            set
            {
                ConfigObject.SetUshort(Data, HeaderSize + 6, value);
            }
        }

        /// <summary>
        /// Функция инициализации информационного массива
        /// </summary>
        /// <param name="line">Шлэйф</param>
        protected override void SetDefaultProperties(int line)
        {
            // No device-specific defaults are written beyond the base call.
            base.SetDefaultProperties(line);
        }

        /// <summary>
        /// Объект обработчика: ПУ-03r
        /// </summary>
        public override HARDWARETYPE HWType
        {
            get { return HARDWARETYPE.HT_PUO3R_DEVICE; }
        }
    }
}
