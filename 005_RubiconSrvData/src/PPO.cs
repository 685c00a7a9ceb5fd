using System;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    /// <summary>
    /// ППО-01 объект
    /// </summary>
    public class PPO : Hardware
    {
        /// <summary>
        /// Версия ПО
        /// </summary>
        public const ushort Version = 1;
        /// <summary>
        /// Длина данных для ППО-01 в байтах
        /// </summary>
        public const int DATALENGTH = 4;

        /// <summary>
        /// Конструктор для ПОО
        /// </summary>
        /// <param name="line">Линия для ПОО</param>
        public PPO(int line)
            : base(HARDWARETYPE.HT_PPO01_DEVICE, GetDataLen(line, DATALENGTH), line)
        {
        }

        /// <summary>
        /// Конструктор считывания ПОО из файла
        /// </summary>
        /// <param name="data">Данные для обработчика из файла</param>
        /// <param name="handler">Номер обработчика</param>
        public PPO(byte[] data, ushort handler)
            : base(data, handler)
        {
        }

        /// <summary>
        /// Функция инициализации информационного массива для ПОО
        /// </summary>
        /// <param name="line">Линия для ППО</param>
        protected override void SetDefaultProperties(int line)
        {
            // This is the whole setup. The class declares no accessors for its DATALENGTH payload
            // bytes, so no defaults are written beyond the base call.
            base.SetDefaultProperties(line);
        }

        /// <summary>
        /// Объект обработчика: ППО
        /// </summary>
        public override HARDWARETYPE HWType { get { return HARDWARETYPE.HT_PPO01_DEVICE; } }
    }
}
