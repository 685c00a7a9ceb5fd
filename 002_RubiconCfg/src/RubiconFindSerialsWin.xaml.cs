/*
 * A WPF dialog that asks a controller to search one wire for device serial numbers and shows what
 * it finds. Init must run first: it stores the config and the FindElement, picks the version stamp
 * and subscribes to the controller's serial and find-state events. Window_ContentRendered then
 * starts the search. Replies are queued under a lock and drained by a background thread, which
 * posts each one to the UI thread. There AddNewSerials merges the replies into m_FE.AUs and counts
 * devices not already in the known list. Closing during a search sends a stop request and cancels
 * that close.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using RubiconSrv.Data;
using RubiconSrv.Links;

namespace RubiconCfg
{
    /// <summary>
    /// Interaction logic for RubiconFindSerialsWin.xaml
    /// </summary>
    public partial class RubiconFindSerialsWin : Window
    {
        private delegate void OnWaiting(bool state);
        private delegate void delegateAddNewSerials(SerialsReply sr);

        /// <summary>
        /// Состояние ожидания (Идет поиск)
        /// </summary>
        private bool WaitingMode
        {
            get { return m_WaitingMode; }
            set
            {
                m_WaitingMode = value;
                // The field is set at once so the polling thread sees the new value. The UI change
                // is only posted, because this setter can run on the event's thread.
                this.Dispatcher.BeginInvoke(new OnWaiting(WaitingChanged), value);
            }
        }

        RubiconConfig m_RubCfg;
        bool          m_WaitingMode;
        FindElement   m_FE;
        List<RubiconSrv.Data.WireSettings.SNElement> m_Serials;
        Queue<SerialsReply> m_Queue;
        /// <summary>
        /// Written into TcoVersion of each device added. It is 3 by default and becomes 4 in Init
        /// for PPKE9 firmware.
        /// </summary>
        private ushort AreaVersion = 3;

        public RubiconFindSerialsWin()
        {
            InitializeComponent();
        }

        /// <summary>
        ///  Найденные компоненты
        /// </summary>
        public FindElement FindEl
        {
            get { return m_FE; }
        }

        /// <summary>
        /// Инцализация
        /// </summary>
        /// <param name="rubCfg">Конфигурация</param>
        /// <param name="fe">Найденные компоненты</param>
        public bool Init(RubiconConfig rubCfg, FindElement fe, List<RubiconSrv.Data.WireSettings.SNElement> serials)
        {
            // The queue is created before the event subscriptions below, because both handlers and
            // Processing use it.
            m_Queue = new Queue<SerialsReply>();
            m_FE    = fe;
            DataContext = fe;
            m_Serials = serials;
            m_RubCfg = rubCfg;
            // версия в списке
            if (rubCfg.Version == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9)
                AreaVersion = 4;

            // Подписка на события
            m_RubCfg.Rubicon.NewSerialsFind += Rubicon_NewSerialsFind;
            // Both subscriptions are removed in OnClosing.
            m_RubCfg.Rubicon.FindStateChanged += Rubicon_FindStateChanged;
            return true;
        }

        /// <summary>
        /// Событие конфигурации. Новые серийные номера
        /// </summary>
        /// <param name="serials">Серийный номер</param>
        /// <param name="id">Ид. контроллера</param>
        void Rubicon_NewSerialsFind(SerialsReply serials, UInt64 id)
        {
            // Runs on the event source's thread; the lock keeps Enqueue from overlapping a Dequeue
            // in Processing.
            lock(m_Queue)
                m_Queue.Enqueue(serials);
        }
        
        /// <summary>
        /// Событие конфигурации. Состояние поиска компонентов.
        /// </summary>
        /// <param name="state">Состояние</param>
        /// <param name="id">Ид. контроллера</param>
        void Rubicon_FindStateChanged(bool state, UInt64 id)
        {
            if (m_RubCfg == null)
                return;

            // Если этот контроллер
            if (id != m_RubCfg.Rubicon.ID)
                return;

            WaitingMode = state;         
           
            // Each true state starts its own thread. The thread keeps going after the state turns
            // false until the queue is empty, so replies received before the stop are still shown.
            if(state)
            {
                Thread th = new Thread(Processing);
                th.IsBackground = true;
                th.Name = "Find new serials";
                th.Start();
            }
            
        }

        /// <summary>
        /// Обработка очереди полученных ключей
        /// </summary>
        void Processing()
        {
            // Polls every 100 ms. It stops only when nothing is queued and WaitingMode is false.
            while(m_Queue.Count > 0 || WaitingMode)
            {
                while (m_Queue.Count > 0)
                {
                    SerialsReply sr;
                    lock (m_Queue)
                        sr = m_Queue.Dequeue();
                    Dispatcher.BeginInvoke(new delegateAddNewSerials(AddNewSerials), sr);
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Добавляет новый серийный(ные) номер(а) 
        /// </summary>
        /// <param name="sr">Новые серийные номера</param>
        void AddNewSerials(SerialsReply sr)
        {
            foreach (ConfigObject.SNID snid in sr.serials)
            {
                bool fl = false;
                // Linear search by serial number. If a reply holds serial A twice, or A is already
                // listed, only one A is kept.
                foreach (SNIDElement el in m_FE.AUs)
                {
                    if (el.SN == snid.SerialNumber)
                    {
                        fl = true;
                        break;
                    }
                }

                if (!fl) 
                    m_FE.AUs.Add(new SNIDElement() { snid = snid, TcoVersion = AreaVersion });
            }

            // количество новых
            int count = 0;
            // A device counts as new unless m_Serials has an entry with the same serial and the
            // type that getSisType derives from it. For example, with three found devices and one
            // match, the count is 2.
            foreach (SNIDElement el in m_FE.AUs)
            {
                bool fl = false;
                foreach (RubiconSrv.Data.WireSettings.SNElement sn in m_Serials)
                {
                    if ((sn.SerialNumber == el.SN) && (sn.Type == RubiconSrv.Data.WireSettings.getSisType(el.snid.SerialNumber)))
                    {
                        fl = true;
                        break;
                    }
                }
                if (!fl)
                    ++count;
            }
            tbFinded.Text = "Найденые устройства: " + m_FE.AUs.Count.ToString() + " (новых " + count.ToString() + ")";
        }

        /// <summary>
        /// Состояния процесса поиска компонентов
        /// </summary>
        /// <param name="state">Состояние</param>
        private void  WaitingChanged(bool state)
        {
            // While searching, OK is disabled and the waiting control is shown. It is restored
            // when the state turns false.
            if (state)
            {
                bOK.IsEnabled     = false;
                bOK.Content       = "Поиск...";
                waitingCtrl.Visibility = Visibility.Visible;
                waitingCtrl.WaitingProcess = true;
                waitingCtrl.WaitingText    = "Идет поиск...";
                lFind.Content = waitingCtrl.WaitingText;
            }
            else
            {
                bOK.IsEnabled = true;
                bOK.Content = "Принять";
                waitingCtrl.Visibility = Visibility.Hidden;
                waitingCtrl.WaitingProcess = false;
                lFind.Content = "Поиск завершен. Нажмите принять устройства или отменить.";
            }
        }

        /// <summary>
        /// If a search is running, the same call is sent with false to stop it, and this close is
        /// cancelled. The handlers are detached and m_RubCfg cleared even then, so a later close or
        /// a late find-state event does nothing more.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // остановка поиска
            if (WaitingMode)
            {
                // Если версия >= 4
                if (m_RubCfg.Rubicon.WithoutSnid)
                    m_RubCfg.Rubicon.DoFindSerialsV4(false, 0, (ushort)((m_FE.Wire + 9) << 12), m_FE.ND);
                else
                    m_RubCfg.Rubicon.DoFindSerials(false, 0, (ushort)((m_FE.Wire + 9) << 12), m_FE.HID.ComplexID);
                // Cleared locally at once, because the controller's own state change arrives after
                // unsubscribing and would no longer reach this window.
                WaitingMode = false;
                // Отмена закрытия окна
                e.Cancel = true;
            }

            if (m_RubCfg != null)
            {
                // отключить от событий
                m_RubCfg.Rubicon.NewSerialsFind -= Rubicon_NewSerialsFind;
                m_RubCfg.Rubicon.FindStateChanged -= Rubicon_FindStateChanged;
            }
            m_RubCfg = null;

            base.OnClosing(e);
        }

        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
 
        }

        private void bOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog, so OnClosing runs next.
            DialogResult = true;
        }

        private void bCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        public string Exception { get; private set; }

        /// <summary>
        /// При загрузке, начать поиск серийных номером на контроллере.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // m_RubCfg is null if Init was not called or the window has already gone through
            // OnClosing.
            if(m_RubCfg == null)
                return;

            // если не в режиме ожидания, запросить поиск серийных номеров на контроллере
            if (!WaitingMode)
            {
                // The area word is (Wire + 9) << 12; for example Wire 1 gives 10 << 12 = 40960.
                // WithoutSnid selects the V4 call with m_FE.ND instead of the complex ID.
                RETCODE r;
                // Если версия >= 4
                if (m_RubCfg.Rubicon.WithoutSnid)
                    r = m_RubCfg.Rubicon.DoFindSerialsV4(true, 0, (UInt16)((m_FE.Wire + 9) << 12), m_FE.ND);
                else
                    r = m_RubCfg.Rubicon.DoFindSerials(true, 0, (UInt16)((m_FE.Wire + 9) << 12), m_FE.HID.ComplexID); 

                // On failure the text is kept in Exception for the caller, and the dialog closes
                // with false. No search is running yet, so OnClosing does not cancel that close.
                if (r != RETCODE.RC_OK)
                {
                    Exception = RubiconLink.ConvertRetCodeToString(r);
                    DialogResult = false;
                }
            }
        }
    }
}
