/*
 * Converts the numeric codes of several device enumerations into Russian display text, and starts
 * configuration reads from either the connected device or a local directory. Each converter is one
 * switch that returns a fixed phrase for each listed member. Its default branch covers every other
 * value, including numbers that no member names, so each converter returns a non-null string.
 * DeserializeObject builds an instance of a given type by calling its public constructor that
 * takes a byte array. ReadConfiguration checks its target object, the VersionCompatibility flag,
 * ConnectionKind and the proxy's connection state in that order, and only then passes the request
 * to ReadConfigurationFromOutSystem with the port source. ReadConfigurationFromDisk checks that
 * SDCardPath exists and passes the request on with the file-system source; the checks made here
 * report failure as a message string instead of an exception.
 */
using System;
using System.IO;
using System.Reflection;
using comserv;
using RubiconSrv.Data;
using static RubiconSrv.Data.TCO;

namespace RubiconSrv.Links
{
    /// <summary>
    /// взаимодействие
    /// </summary>
    public partial class RubiconLink
    {
        #region Fields

        #region Methods
        

        /// <summary>
        /// получение в виде строки событий по коду события
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static string ConvertEventCodeToString(CMDCODE code)
        {
            // Every case assigns result and breaks, and the default covers all other values, so
            // result is always set before the return. C# forbids two case labels with the same
            // constant, so adding a case for a member whose underlying value equals one already
            // listed will not compile.
            string result;
            switch (code)
            {
                // Members with different prefixes share one enum and are all mapped in this one
                // switch. Because each label is a distinct constant, the order of the cases has no
                // effect on the result.
                case CMDCODE.CMDCODE_RESET:
                    result = "Сброс";
                    break;
                case CMDCODE.CMDCODE_ARM:
                    result = "Взятие области под охрану";
                    break;
                case CMDCODE.CMDCODE_DISARM:
                    result = "Снятие области с охраны";
                    break;
                case CMDCODE.EVCODE_INSTANT_ARM:
                    result = "Взятие области без задержки";
                    break;
                case CMDCODE.CMDCODE_ARM_FAULT:
                    result = "Взятие области под охрану неудачно";
                    break;
                case CMDCODE.CMDCODE_START_ARM_DELAY:
                    result = "Запущена задержка взятия области под охрану";
                    break;
                case CMDCODE.EVCODE_ARM_WITH_DISARM_BYPASS:
                    result = "Взятие с обходом до снятия";
                    break;
                case CMDCODE.EVCODE_INSTANT_ARM_WITH_DISARM_BYPASS:
                    result = "Взятие с обходом до снятия, без задержки";
                    break;
                case CMDCODE.EVCODE_ARM_WITH_RECOVER_BYPASS:
                    result = "Взятие с обходом до восстановления";
                    break;
                case CMDCODE.EVCODE_INSTANT_ARM_WITH_RECOVER_BYPASS:
                    result = "Взятие с обходом до восстановления, без задержки";
                    break;
                case CMDCODE.EVCODE_ARM_WITH_REPAIR:
                    result = "Взятие с постановкой в ремонт";
                    break;
                case CMDCODE.EVCODE_INSTANT_ARM_WITH_REPAIR:
                    result = "Взятие с постановкой в ремонт, без задержки";
                    break;
                case CMDCODE.CMDCODE_DISABLE_ALL_NONNORM:
                    result = "Обойти все узлы 'не в норме'";
                    break;
                case CMDCODE.CMDCODE_ENABLE_ALL_DISABLED:
                    result = "На дежурство всех обойденных";
                    break;
                case CMDCODE.CMDCODE_TURN_ON:
                    result = "Включить";
                    break;
                case CMDCODE.CMDCODE_TURN_OFF:
                    result = "Выключить";
                    break;
                case CMDCODE.CMDCODE_DISABLE:
                    result = "В ремонт";
                    break;
                case CMDCODE.CMDCODE_ENABLE:
                    result = "На дежурство";
                    break;
                case CMDCODE.LEDCODE_ATTENTION:
                    result = "Индикация 'Пожар 1'";
                    break;
                case CMDCODE.LEDCODE_FIRE:
                    result = "Индикация 'Пожар 2'";
                    break;
                case CMDCODE.LEDCODE_ALARM:
                    result = "Индикация 'Тревога'";
                    break;
                case CMDCODE.LEDCODE_ARM_DELAY:
                    result = "Индикация 'Задержка взятия'";
                    break;
                case CMDCODE.LEDCODE_NORM:
                    result = "Индикация 'Норма'";
                    break;
                case CMDCODE.LEDCODE_ALARM_DELAY:
                    result = "Индикация 'Задержка тревоги'";
                    break;
                case CMDCODE.LEDCODE_FAULT:
                    result = "Индикация 'Неисправность'";
                    break;
                case CMDCODE.LEDCODE_NOT_READY:
                    result = "Индикация 'Не готов'";
                    break;
                case CMDCODE.LEDCODE_ARMED:
                    result = "Индикация 'На охране'";
                    break;
                case CMDCODE.LEDCODE_EVACUATION:
                    result = "Индикация 'Эвакуация при пожаротушении'";
                    break;
                case CMDCODE.LEDCODE_START:
                    result = "Индикация 'Пуск пожаротушения'";
                    break;
                case CMDCODE.LEDCODE_ACCOMPLISHED:
                    result = "Индикация 'Пуск прошел'";
                    break;
                case CMDCODE.FIRECODE_MANUAL_EXTINGUICHING:
                    result = "Ручной запуск пожаротушения";
                    break;
                case CMDCODE.FIRECODE_STOP_EXTINGUICHING:
                    result = "Отмена пуска пожаротушения";
                    break;
                case CMDCODE.FIRECODE_FALSESTART_EXTINGUISHING:
                    result = "Ложное срабатывание установки пожаротушения";
                    break;
                case CMDCODE.EVCODE_TECH_SIGNAL_ON:
                    result = "Включить технологичексие выходы";
                    break;
                case CMDCODE.EVCODE_TECH_SIGNAL_OFF:
                    result = "Выключить технологичексие выходы";
                    break;
                case CMDCODE.CMDCODE_ON_SIRENS:
                    result = "Включить звуковое оповещение";
                    break;
                case CMDCODE.CMDCODE_OFF_SIRENS:
                    result = "Отключить звуковое оповещение";
                    break;
                case CMDCODE.CMDCODE_FIND_ON:
                    result = "Включить световую индикацию";
                    break;
                case CMDCODE.EVCODE_FIND_OFF:
                    result = "Отключить световую индикацию";
                    break;
                // CMDCODE_TEST and CMDCODE_TEST_DETECTORS_ON return identical text, as do
                // EVCODE_TEST_OFF and CMDCODE_TEST_DETECTORS_OFF. The returned string alone cannot
                // tell these codes apart, so compare the enum value where that matters.
                case CMDCODE.CMDCODE_TEST:
                    result = "Включить режим тестирования";
                    break;
                case CMDCODE.EVCODE_TEST_OFF:
                    result = "Выключить режим тестирования";
                    break;
                case CMDCODE.EVCODE_TRYAUTORESTORE:
                    result = "Попытка автовосстановления";
                    break;
                case CMDCODE.CMDCODE_FILE_REWRITED:
                    result = "Файл записан";
                    break;
                case CMDCODE.CMDCODE_FILE_DELETED:
                    result = "Файл удален";
                    break;
                case CMDCODE.CMDCODE_TEST_DETECTORS_ON:
                    result = "Включить режим тестирования";
                    break;
                case CMDCODE.CMDCODE_TEST_DETECTORS_OFF:
                    result = "Выключить режим тестирования";
                    break;
                case CMDCODE.CMDCODE_ADD_GROUP:
                    result = "Добавлена область";
                    break;
                case CMDCODE.CMDCODE_CHANGE_GROUP:
                    result = "Записана область";
                    break;
                case CMDCODE.CMDCODE_LOGIN_USER:
                    result = "Авторизация";
                    break;
                case CMDCODE.CMDCODE_INVALID_PASSWORD:
                    result = "Отказ авторизации";
                    break;
                case CMDCODE.CMDCODE_DELETE_GROUP:
                    result = "Удалена область";
                    break;
                case CMDCODE.CMDCODE_DEVICE_ADDED:
                    result = "Добавлено СУ";
                    break;
                case CMDCODE.CMDCODE_DEVICE_DELETED:
                    result = "Удалено СУ";
                    break;
                case CMDCODE.CMDCODE_DATETIME_SETUPPED:
                    result = "Изменена дата и время";
                    break;
                case CMDCODE.CMDCODE_SYSTEM_ERROR:
                    result = "Системная ошибка";
                    break;
                case CMDCODE.CMDCODE_NEW_USER_ADDED:
                    result = "Добавлен пользователь";
                    break;
                case CMDCODE.CMDCODE_DELETE_USER:
                    result = "Удален пользователь";
                    break;
                case CMDCODE.CMDCODE_CHANGED_ACCESS_LEVEL:
                    result = "Изменен уровень доступа";
                    break;
                case CMDCODE.CMDCODE_USER_CHANGED:
                    result = "Изменен пользователь";
                    break;
                case CMDCODE.CMDCODE_FACTORY_RESET:
                    result = "Сброс в заводские установки";
                    break;
                case CMDCODE.CMDCODE_CONFIGURATION_LOAD:
                    result = "Загружена конфигурация";
                    break;
                case CMDCODE.CMDCODE_CONFIGURATION_SAVE:
                    result = "Сохранена конфигурация";
                    break;
                case CMDCODE.AC_CODES:
                    result = "Считан идентификатор";
                    break;
                case CMDCODE.ACCODE_IBUTTON_READ:
                    result = "Считан iButton";
                    break;
                case CMDCODE.ACCODE_WIEGAND26_READ:
                    result = "Считан Wiegand26";
                    break;
                case CMDCODE.ACCODE_WIEGAND44_READ:
                    result = "Считан Wiegand44";
                    break;
                case CMDCODE.ACCODE_ALEVEL_ADDED:
                    result = "Добавлен УД";
                    break;
                case CMDCODE.ACCODE_ALEVEL_DELETED:
                    result = "Удален УД";
                    break;
                case CMDCODE.ACCODE_ALEVEL_CHANGED:
                    result = "Записан УД";
                    break;
                case CMDCODE.ACCODE_TZONE_ADDED:
                    result = "Добавлен ВГ";
                    break;
                case CMDCODE.ACCODE_TZONE_DELETED:
                    result = "Удален ВГ";
                    break;
                case CMDCODE.ACCODE_TZONE_CHANGED:
                    result = "Записан ВГ";
                    break;
                case CMDCODE.ACCODE_CALENDAR_CHANGED:
                    result = "Записан Календарь";
                    break;
                case CMDCODE.ACCODE_NORM:
                    result = "Режим ТД - норма";
                    break;
                case CMDCODE.ACCODE_PIN_READ:
                    result = "Набран Пин-код";
                    break;
                case CMDCODE.ACCODE_ACCESS_PASSED:
                    result = "Проход совершен";
                    break;
                case CMDCODE.ACCODE_ACCESS_ALLOWED:
                    result = "Проход разрешен";
                    break;
                case CMDCODE.ACCODE_ACCESS_DENY:
                    result = "Доступ запрещен";
                    break;
                case CMDCODE.ACCODE_ACCESS_PASSED_BY_BUTTON:
                    result = "Совершен проход по кнопке";
                    break;
                case CMDCODE.ACCODE_OPEN_DOOR:
                    result = "Открыть дверь";
                    break;
                case CMDCODE.ACCODE_BLOCK:
                    result = "Заблокировать ТД";
                    break;
                case CMDCODE.ACCODE_RELEASE:
                    result = "Разблокировать ТД";
                    break;
                case CMDCODE.ACCODE_OK:
                    result = "Просигнализировать ОК";
                    break;
                case CMDCODE.ACCODE_WRONG:
                    result = "Просигнализировать Отказ";
                    break;
                case CMDCODE.ACCODE_ENTER_REQUEST:
                    result = "Запрос прохода";
                    break;
                case CMDCODE.ACCODE_GUARD_ARRIVAL:
                    result = "Наряд прибыл";
                    break;
                case CMDCODE.SCRIPTCODE_GOTO:
                    result = "Переход к метке";
                    break;
                case CMDCODE.SCRIPTCODE_PAUSE:
                    result = "Пауза";
                    break;
                case CMDCODE.SCRIPTCODE_END:
                    result = "Выйти и вернуть";
                    break;
                case CMDCODE.SCRIPTCODE_NOP:
                    result = "Нет действия";
                    break;
                case CMDCODE.SCRIPTCODE_OPERATOR_SET:
                    result = "(=) Установить значение";
                    break;
                case CMDCODE.SCRIPTCODE_OPERATOR_PLUS:
                    result = "(+) Сложить";
                    break;
                case CMDCODE.SCRIPTCODE_OPERATOR_MINUS:
                    result = "(-) Вычесть";
                    break;
                case CMDCODE.SCRIPTCODE_OPERATOR_DIVIDE:
                    result = "(/) Разделить";
                    break;
                case CMDCODE.SCRIPTCODE_OPERATOR_MULTIPLY:
                    result = "(*) Умножить";
                    break;
                case CMDCODE.SCRIPTCODE_CONDITION_EQUAL:
                    result = "(==) Равно";
                    break;
                case CMDCODE.SCRIPTCODE_CONDITION_NOT_EQUAL:
                    result = "(!=) Не равно";
                    break;
                // The one-character comparison symbols are padded with a space inside the
                // parentheses. Every condition text therefore starts with a four-character prefix
                // such as (>=) or (> ), and the texts line up when listed together.
                case CMDCODE.SCRIPTCODE_CONDITION_MORE:
                    result = "(> ) Больше";
                    break;
                case CMDCODE.SCRIPTCODE_CONDITION_MORE_OR_EQUAL:
                    result = "(>=) Больше или равно";
                    break;
                case CMDCODE.SCRIPTCODE_CONDITION_LESS:
                    result = "(< ) Меньше";
                    break;
                case CMDCODE.SCRIPTCODE_CONDITION_LESS_OR_EQUAL:
                    result = "(<=) Меньше или равно";
                    break;
                case CMDCODE.SCRIPT_CODES:
                    result = "Скрипт остановлен";
                    break;
                case CMDCODE.SCRIPTCODE_STARTED:
                    result = "Скрипт запущен";
                    break;
                case CMDCODE.SCRIPTCODE_RESTARTED:
                    result = "Скрипт перезапущен";
                    break;

                // Reached for any value not listed above, including numbers cast into CMDCODE that
                // match no member. The value is cast to ushort and printed as lowercase hex
                // without padding, so a code of 0x1F reads as [0x1f] and one of 0x0100 as [0x100].
                default:
                    result = string.Format("Неизвестное событие [0x{0}]", ((ushort)code).ToString("x"));
                    break;
            }

            return result;
        }

        /// <summary>
        /// получение типа соединения по тицу перечисления
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        string ConvertConnectionType(CONNECTION_TYPE type)
        {
            // Private and per-instance, unlike the static converters around it. Each case returns
            // directly, so no shared result variable is needed. CN_NO_TYPE has its own fixed text,
            // separate from the default branch used for unnamed values.
            switch (type)
            {
                case CONNECTION_TYPE.CN_ETHERNET_IN: return "Входящее соединение по TCP через ETHERNET";
                case CONNECTION_TYPE.CN_ETHERNET_IN_2: return "Входящее соединение по TCP через ETHERNET, резервный канал";
                case CONNECTION_TYPE.CN_GPRS_IN: return "Входящее соединение по TCP через GPRS модем";
                case CONNECTION_TYPE.CN_GPRS_IN_2: return "Входящее соединение по TCP через GPRS модем, резервный канал";
                case CONNECTION_TYPE.CN_IN_TCP: return "Входящее соединение по TCP";
                case CONNECTION_TYPE.CN_NO_TYPE: return "Не известно";
                case CONNECTION_TYPE.CN_OUT_TCP: return "Исходящее соединение по TCP";
                case CONNECTION_TYPE.CN_RS485_MASTER: return "Соединение: мастер 485";
                case CONNECTION_TYPE.CN_RS485_SLAVE: return "Соединение: ведомый 485";
                // Unlike the event and error converters, this fallback prints the raw value as a
                // decimal int, so a type value of 12 gives [12] rather than [0xc].
                default: return string.Format("Неизвестный тип [{0}]", (int)type);
            }
        }

        /// <summary>
        /// получение в виде строки кода ошибки
        /// </summary>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        public static string ConvertErrorCodeToString(ERRORCODE errorCode)
        {
            // The empty start value is always overwritten, because each case and the default
            // assign result; the method never returns the empty string.
            string result = string.Empty;
            switch (errorCode)
            {
                case ERRORCODE.CODE_NOT_USED: result = "Код не используется"; break;
                case ERRORCODE.CODE_WIRE_CIRCUITING: result = "Короткое замыкание на шлейфе"; break;
                case ERRORCODE.CODE_WIRE_BREACKAGE: result = "Разрыв шлейфа"; break;
                case ERRORCODE.CODE_UNRECOGNIZABLE: result = "Невозможно определить"; break;
                case ERRORCODE.CODE_NO_CONNECTION: result = "Нет связи"; break;
                case ERRORCODE.CODE_TAMPER: result = "Вскрытие корпуса"; break;
                case ERRORCODE.CODE_INSENSE: result = "Потеря чувствительности"; break;
                case ERRORCODE.CODE_DUST: result = "Запыленность"; break;
                case ERRORCODE.CODE_FIRE: result = "Пожар"; break;
                case ERRORCODE.CODE_ERROR: result = "Неизвестная ошибка"; break;
                case ERRORCODE.CODE_CONFIGURATION: result = "Ошибка конфигурации"; break;
                case ERRORCODE.CODE_DOUBLE_ADDRESS_DETECT: result = "Дублирование адреса"; break;
                case ERRORCODE.CODE_LOW_SENSE: result = "Понижена чувствительность"; break;
                case ERRORCODE.CODE_OPEN: result = "Разомкнуто"; break;
                case ERRORCODE.CODE_CLOSE: result = "Замкнуто"; break;
                case ERRORCODE.CODE_TEST_FAILURE: result = "Тест не пройден"; break;
                case ERRORCODE.CODE_ALARM: result = "Тревога"; break;
                // Shares its text with CODE_FIRE, so the two codes can be told apart only by their
                // enum value, not by the returned string.
                case ERRORCODE.CODE_TEST_FIRE: result = "Пожар"; break;
                case ERRORCODE.CODE_NOISE: result = "Зашумленность"; break;
                case ERRORCODE.CODE_HARDWARE_FAULT: result = "Аппаратный сбой"; break;
                case ERRORCODE.CODE_WAIT_START: result = "Ожидание старта устройства"; break;
                case ERRORCODE.CODE_DEVICE_SUBSTITUTION: result = "Подмена устройства"; break;
                case ERRORCODE.CODE_DOOR_HOLDING: result = "Удержание двери"; break;
                case ERRORCODE.CODE_DOOR_BREAK: result = "Взлом двери"; break;
                case ERRORCODE.CODE_NOISE_IN_THE_ROOM: result = "Шум в помещении"; break;
                case ERRORCODE.CODE_BROKEN_GLASS: result = "Разбито стекло"; break;
                case ERRORCODE.CODE_IMITATION_FIXED: result = "Зафиксирована сработка имитатора"; break;
                case ERRORCODE.CODE_BLOCKED: result = "Заблокировано"; break;
                case ERRORCODE.CODE_RELEASED: result = "Разблокировано"; break;
                case ERRORCODE.CODE_DOOR_CLOSED: result = "Дверь закрыта"; break;
                case ERRORCODE.CODE_DOOR_OPENED: result = "Дверь открыта"; break;
                case ERRORCODE.CODE_NOT_CALIBRATED: result = "Не калиброван"; break;
                case ERRORCODE.CODE_ND_NO_CONNECTION: result = "Нет связи с СУ"; break;
                case ERRORCODE.CODE_WIRE_BREAK_BY_PLUS: result = "Обрыв по плюсовому проводу"; break;
                case ERRORCODE.CODE_WIRE_BREAK_BY_MINUS: result = "Обрыв по минусовому проводу"; break;
                case ERRORCODE.CODE_WAS_RESTART: result = "Была перезагрузка"; break;
                case ERRORCODE.CODE_FIRE_DIFF: result = "Пожар по скорости роста температуры"; break;
                case ERRORCODE.CODE_FIRE_MAX: result = "Пожар по максимальному значению температуры"; break;
                case ERRORCODE.CODE_NO_220: result = "Нет 220 вольт"; break;
                case ERRORCODE.CODE_SYSTEM_START: result = "Произошел старт системы"; break;
                case ERRORCODE.CODE_TIME_CHANGE: result = "Время изменено пользователем"; break;
                case ERRORCODE.CODE_TIME_FAULT: result = "Произошел сбой времени"; break;
                case ERRORCODE.CODE_TEST_LOG: result = "Тестовое событие лога"; break;
                case ERRORCODE.CODE_LOW_VOLTAGE: result = "Напряжение ниже нормы"; break;
                case ERRORCODE.CODE_HIGH_VOLTAGE: result = "Напряжение выше нормы"; break;
                case ERRORCODE.CODE_ON: result = "Включено"; break;
                case ERRORCODE.CODE_OFF: result = "Выключено"; break;
                case ERRORCODE.CODE_SYNC_ERROR: result = "Ошибка синхронизации конфигурации"; break;
                case ERRORCODE.CODE_BASE_POWER_SUPPLY: result = "Ошибки основного источника напряжения"; break;
                case ERRORCODE.CODE_REZERV_POWER_SUPPLY: result = "Ошибка резервного источника"; break;
                case ERRORCODE.CODE_MODEM_REQUEST_ERROR: result = "Ошибка выполнения AT команды"; break;
                case ERRORCODE.CODE_MODEM_LOW_SIGNAL: result = "Слабый сигнал от базовой станции оператора связи"; break;
                case ERRORCODE.CODE_MODEM_PINCODE_PERSIST: result = "На сим-карте присутствует пин-код"; break;
                case ERRORCODE.CODE_MODEM_VERSION_UNSUPPORTED: result = "Не поддерживаямая версия модема"; break;
                case ERRORCODE.CODE_MODEM_LOW_BALANCE: result = "Низкий баланс"; break;
                case ERRORCODE.CODE_MODEM_SMS_CANNOT_SEND: result = "Не могу отослать СМС"; break;
                case ERRORCODE.CODE_MODEM_GPRS_CONFIG_ERROR: result = "Ошибка конфигурации RS-232"; break;
                case ERRORCODE.CODE_MODEM_GPRS_CANNOT_CONNECT: result = "Не могу соединится с хостом по указанным настройкам"; break;

                case ERRORCODE.CODE_IN_BOOTLOADER: result = "Устройство в загрузчике"; break;
                case ERRORCODE.CODE_WIRE1_BREACKAGE: result = "Обрыв нагрузки на первом шлейфе"; break;
                case ERRORCODE.CODE_WIRE2_BREACKAGE: result = "Обрыв нагрузки на втором шлейфе"; break;
                case ERRORCODE.CODE_OUTPUT_SUPPLY: result = "Неисправность выходного напряжения"; break;
                case ERRORCODE.CODE_BATTERY_ABSENT: result = "АКБ отсутствует"; break;

                case ERRORCODE.CODE_ALARM_ANGLE: result = "Тревога (угол наклона)"; break;
                case ERRORCODE.CODE_ALARM_SHOCK: result = "Тревога (удар)"; break;
                case ERRORCODE.CODE_ALARM_AUDIO: result = "Тревога (звук)"; break;
                case ERRORCODE.CODE_ALARM_LONG_SIGNAL: result = "Тревога (длинный сигнал)"; break;
                case ERRORCODE.CODE_ALARM_LONG_LOW_SIGNAL: result = "Тревога (длинный слабый сигнал)"; break;
                case ERRORCODE.CODE_ALARM_LEVEL_1_ERROR: result = "Ошибка уровня операционного усилителя 1"; break;
                case ERRORCODE.CODE_ALARM_LEVEL_2_ERROR: result = "Ошибка уровня операционного усилителя 2"; break;
                case ERRORCODE.CODE_ALARM_ACCELEROMETER_ERROR: result = " Ошибка акселерометра"; break;
                case ERRORCODE.CODE_DISABLED_IN_CONFIGURATION: result = "Отключен в конфигурации"; break;
                // Unmatched codes get their ushort value appended in lowercase hex by
                // concatenation, for example [0x2a] for 42. This is the same format as the
                // fallback in ConvertEventCodeToString.
                default: result = "Неизвестный код ошибки [0x" + ((ushort)errorCode).ToString("x") + "]"; break;
            }
            return result;
        }

        /// <summary>
        /// получить строку для ТЦО
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string ConvertTCOTypeToString(TCOTYPE type)
        {
            // Sorts TCO types into a few display categories. The system and addressable variants
            // of outputs, and likewise of inputs, fall through stacked case labels into one shared
            // branch, so SYS_OUTPUT and ADDR_OUTPUT give the same text.
            string result = string.Empty;
            switch (type)
            {
                case TCOTYPE.SYS_OUTPUT:
                case TCOTYPE.ADDR_OUTPUT: result = "Неизв. выход"; break;
                case TCOTYPE.SYS_INPUT:
                case TCOTYPE.ADDR_INPUT: result = "Неизв. вход"; break;
                case TCOTYPE.SYS_BISINDICATOR: result = "Индикатор состояния"; break;
                case TCOTYPE.READER: result = "Считыватель"; break;
                case TCOTYPE.TCO_SCRIPT: result = "Скрипт"; break;
                // Any other member, or a number outside the enum, gets the generic undefined-type
                // text. Unlike the other converters, the raw value is not included, so different
                // unknown types produce identical strings.
                default: result = "Тип не определен"; break;
            }
            return result;
        }

        /// <summary>
        /// создание объекта из данных
        /// </summary>
        /// <param name="data"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        internal static object DeserializeObject(byte[] data, Type type)
        {
            // Looks up a public instance constructor with a single byte[] parameter. Non-public
            // constructors and other parameter lists are not considered, so the target type must
            // declare this exact signature publicly.
            var constructor = type.GetConstructor(new Type[] { typeof(byte[]) });
            if (constructor == null)
            {
                // A type without such a constructor yields null instead of an exception, so
                // callers must check for null and cast the object to the expected type themselves.
                return null;
            }
            // The array is passed as the only constructor argument, so a null data reaches the
            // constructor as null. An exception thrown inside the constructor surfaces wrapped in
            // TargetInvocationException, as Invoke does for any reflected call.
            return constructor.Invoke(new object[] { data });
        }

        /// <summary>
        /// отобразить ход выполнения операции
        /// </summary>
        private void ShowProgress(OnProgressChanged progress, byte percent, string description)
        {
            // A null callback means no progress was requested. Returning early lets callers use
            // this method without their own null check.
            if (progress == null)
                return;

            // Forwards the percentage and description unchanged. Nothing here limits percent, so
            // any byte value up to 255 is passed through as given.
            progress(percent, description);
        }

        /// <summary>
        /// чтение конфигурации прибора
        /// </summary>
        /// <param name="request"></param>
        /// <param name="param"></param>
        /// <param name="rc">куда грузим конфигурацию</param>
        public string ReadConfiguration(CONFIGURATIONREQUEST request, ulong param, RubiconContent rc)
        {
            // Overload that passes no progress callback; it runs exactly the same checks and read
            // as the four-argument overload.
            return ReadConfiguration(request, param, rc, null);
        }

        /// <summary>
        /// Returns a message string: either the text of the first failed precondition or whatever
        /// ReadConfigurationFromOutSystem returns. The checks run in a fixed order, so a null rc is
        /// reported even when the versions also conflict or the device is offline.
        /// </summary>
        public string ReadConfiguration(CONFIGURATIONREQUEST request, ulong param, RubiconContent rc, OnProgressChanged progress)
        {
            string result;

            // The do/while(false) block runs once and serves as a scope that break can leave. Each
            // failed check sets result and breaks out, which skips the later checks and the read.
            // The definite-assignment rule guarantees that result is set on every path that
            // reaches the return.
            do
            {
                // контрольный объект не задан
                if (rc == null)
                {
                    result = "Не задан RubiconContent";
                    break;
                }

                // Checked before the connection kind, so a version conflict is reported without
                // touching the link. The message joins a read-error prefix with the text
                // ConvertRetCodeToString gives for RC_VERSIONCONFLICT.
                if (false == VersionCompatibility)
                {
                    result = string.Format("{0}: {1}", "Ошибка чтения", ConvertRetCodeToString(RETCODE.RC_VERSIONCONFLICT));
                    break;
                }


                // RS-485 and Ethernet share one branch: for both, m_CRProxy must be connected, and
                // both pass OUTSYSTEM.COMPORT as the source whatever the physical link is.
                switch (ConnectionKind)
                {
                    case CONNECTIONKIND.CN_RS485:
                    case CONNECTIONKIND.CN_ETHERNET:
                        {
                            if (m_CRProxy.Connected == false)
                            {
                                result = "Прибор не подключен";
                                // This break leaves only the switch, not the do/while block.
                                // Because result is already set, control runs past the end of the
                                // switch and the false loop condition to the return.
                                break;
                            }
                            // The rc and progress arguments are passed on unchanged. Progress is
                            // null here when the call came through the three-argument overload.
                            result = ReadConfigurationFromOutSystem(request, param, rc, OUTSYSTEM.COMPORT, progress);
                        }
                        break;

                    // CN_NO and any unnamed kind both end here, so an unset or out-of-range
                    // ConnectionKind produces a message instead of a read attempt.
                    case CONNECTIONKIND.CN_NO:
                    default:
                        result = "Способ передачи конфигурации не задан";
                        break;
                }

            } while (false);

            return result;
        }

        /// <summary>
        /// чтение с файловой системы
        /// </summary>
        /// <param name="request"></param>
        /// <param name="param"></param>
        /// <param name="rc"></param>
        /// <returns></returns>
        public string ReadConfigurationFromDisk(CONFIGURATIONREQUEST request, ulong param, RubiconContent rc)
        {
            // The existence of SDCardPath is the only check this path makes before reading. The rc
            // null check and the VersionCompatibility test of ReadConfiguration are not made here.
            // When the directory is missing, the message includes the path exactly as it is
            // configured.
            if (!Directory.Exists(SDCardPath))
                return "На данном компьютере директория: " + SDCardPath + " не существует";

            // Passes OUTSYSTEM.FILESYSTEM, so the shared reader takes the directory as its source
            // instead of the device. Null is passed for progress, so this method offers its
            // callers no way to receive progress.
            return ReadConfigurationFromOutSystem(request, param, rc, OUTSYSTEM.FILESYSTEM, null);
        }

        #endregion Methods
        #endregion Fields
    }
}
