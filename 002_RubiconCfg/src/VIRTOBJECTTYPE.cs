namespace RubiconCfg
{
    /// <summary>
    ///  Тип виртуальной области
    /// </summary>
    public enum VIRTOBJECTTYPE
    {
        /// <summary>
        /// The values are implicit and numbered from 0 in declaration order, so inserting or
        /// reordering members changes the numbers of every member that follows.
        /// </summary>
        VOT_AREAS,      // Охранные области
        VOT_AI,         // Шлейфы
        VOT_RS485,      // Порт RS485
        VOT_DISPLAY,    // Дисплеи и клавиатура      
        VOT_WIRE1,      // Индикация 1-го провода
        VOT_WIRE2,      // Индикация 2-го провода
        VOT_CALENDAR,   // Календарь
        VOT_AL,         // Адапретные линии
        VOT_USERS,      // Пользователи
        VOT_RS232,      // Порт RS232
        VOT_ETHERNET,   // Ethernet
        VOT_SCRIPTS,    // Скрипты
        VOT_SMS,        // SMS
        VOT_PERIPHERY,  // Периферийных устройства
        VOT_UDP,        // UDP
        VOT_RS485_1,    // RS485_1
        VOT_RS485_2,    // RS485_2
        VOT_RS485_3     // RS485_3
    };
   
}
