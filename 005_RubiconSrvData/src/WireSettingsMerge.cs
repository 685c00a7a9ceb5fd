using System;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Объект МЕРЖ ожидает два объекта WireSettings: локальный и подключаемый к базе.
    /// </summary>
    public class WireSettingsMerge : ConfigObject
    {
        #region Public properties        
        
        public UInt32 ComplexID = 0;

        /// <summary>
        /// Локальный WireSettings, расположенный в локальном кэше XML-файлов
        /// </summary>
        public WireSettings WireSettingsLocal { get; set; }

        /// <summary>
        /// Удаленный WireSettings, расположенный в базе.
        /// </summary>
        public WireSettings WireSettingsRemote { get; set; }

        private Boolean infoVisible = false;

        public Boolean InfoVisible
        {
            get
            {
                // Without a connection object there is nothing to show. The setter ignores its
                // value, and visibility is always computed.
                if (Rubicon == null) return false;
                return Rubicon.Connected && Rubicon.IsViewStatistic;
            }
            set { }
        }

        #endregion

        #region Конструктор класса
        public WireSettingsMerge(WireSettings wsLocal, WireSettings wsRemote)
        {
            this.WireSettingsLocal = wsLocal;
            this.WireSettingsRemote = wsRemote;
        }
        #endregion

        #region Методы объекта
        /// <summary>
        /// Непосредственная процедура слияния настроек в два объекта посредством замещения элементов
        /// </summary>
        public void Merge()
        {
            // If either side or either list is missing, nothing is merged and nothing is saved.
            if (WireSettingsLocal == null || WireSettingsRemote == null) return;
            if (WireSettingsLocal.SerialNumbers == null || WireSettingsRemote.SerialNumbers == null) return;
            // Remote elements drive the merge. Local elements with no remote counterpart are kept
            // unchanged, and nothing is removed.
            foreach (var rElement in WireSettingsRemote.SerialNumbers)
            {
                WireSettings.SNElement lElement = null;
                //Поиск идентичного элемента
                foreach (var lIdentic in WireSettingsLocal.SerialNumbers)
                {
                    // Matching is by address only. The first local element with that address wins.
                    if (lIdentic.Address != rElement.Address) continue;
                    lElement = lIdentic;
                    break;
                }
                if (lElement == null)
                {
                    //Если у нас нет элемента с этим адресом в локальном множестве адресов, добавляем
                    WireSettingsLocal.SerialNumbers.Add(new WireSettings.SNElement
                    {
                        Address = rElement.Address,
                        AW2_Device = rElement.AW2_Device,
                        SerialNumber = rElement.SerialNumber,
                        Type = rElement.Type,
                        IsEqual = true //Элементы идентичны
                    });
                    continue;
                }
                // An existing element is overwritten only when the remote one is TYPE_RESERVERD or
                // has the same type. A remote element of a different type leaves the local one
                // untouched. With a reserved remote element, the local type becomes reserved as
                // well.
                if (rElement.Type != SIS_ADDR.TYPE_RESERVERD &&
                    rElement.Type != lElement.Type) continue;
                else
                {
                    //Сливаем элементы
                    lElement.SerialNumber = rElement.SerialNumber;
                    lElement.Type = rElement.Type;
                    lElement.AW2_Device = rElement.AW2_Device;
                }
            }
            //После окончания слияния локальных настроек сохраняем объект в кэш
            WireSettingsLocal.Save();
        }

        #endregion
    }
}
