/*
 * Checks whether a communication device can be switched to a new firmware version, listing each
 * condition with its result. The constructor stores the new version and a callback that reads the
 * device's current value for a condition. OnApplyTemplate starts a BackgroundWorker that walks
 * every value of RubiconManager.Condition and compares the current value with the new version's
 * maximum. Each result is reported as a ConditionObj and added to the collection bound to the
 * grid. OK is enabled only when every row passes; Cancel and closing the window request that the
 * worker stop.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using static RubiconSrv.Links.RubiconLink;
using RubiconSrv.Links;
using System.Collections.ObjectModel;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Логика взаимодействия для ChangeVersionWindow.xaml
    /// </summary>
    public partial class ChangeVersionWindow : Window
    {
        /// <summary>
        /// The callback is invoked from DoWork, so the supplied method runs on the worker's
        /// background thread, not the UI thread.
        /// </summary>
        public delegate int OnGetCurrentParam(RubiconManager.Condition condition);

        private OnGetCurrentParam m_GetCurrentParam = null; // Делегат для получения текущего параметра конры

        private BackgroundWorker m_bwAllConditions = null;  // Задача по проверки всех условий для перепрошивки

        /// <summary>
        /// Only ProgressChanged adds to this collection, and BackgroundWorker raises that event on
        /// the UI thread that called RunWorkerAsync, so the bound grid is updated from that thread.
        /// </summary>
        private ObservableCollection<ConditionObj> m_Collection = new ObservableCollection<ConditionObj>();

        RubiconLink.FirmwareVersion.HW_BASE_VERSION m_NewVersion; // Новая версия прибора коммуникации

        public ChangeVersionWindow(RubiconLink.FirmwareVersion.HW_BASE_VERSION newVersion, OnGetCurrentParam GetCurrentParam)
        {
            InitializeComponent();
            this.m_GetCurrentParam = GetCurrentParam;
            this.m_NewVersion = newVersion;

            dataResult.ItemsSource = m_Collection;

            // Вывод новой версии прибора коммуникации
            labelTitle.Content += " " + RubiconLink.FirmwareVersion.ConvertHwVersionToString(newVersion);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Старт задачи проверки условий
            m_bwAllConditions = new BackgroundWorker();
            m_bwAllConditions.WorkerReportsProgress = true;
            m_bwAllConditions.WorkerSupportsCancellation = true;
            m_bwAllConditions.DoWork += m_bwAllConditions_DoWork;
            m_bwAllConditions.ProgressChanged += m_bwAllConditions_ProgressChanged;
            m_bwAllConditions.RunWorkerCompleted += m_bwAllConditions_RunWorkerCompleted;
            m_bwAllConditions.RunWorkerAsync();
        }

        /// <summary>
        /// Задача закончила выполнение
        /// </summary>
        void m_bwAllConditions_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // OK is disabled first, so the early return below leaves it off when any row fails.
            buttonOk.IsEnabled = false;

            if (e.Cancelled)
            {
                // Setting DialogResult closes the dialog; this is how Cancel pressed during the
                // check finishes once the worker has stopped.
                this.DialogResult = false;
            }

            // Если все условия выполнены, сразу кнопка OK
            foreach (ConditionObj obj in m_Collection)
            {
                // With three rows where one has IsOk false, this returns and OK stays disabled; an
                // empty collection skips the loop and enables OK.
                if (false == obj.IsOk)
                {
                    return;
                }
            }
            buttonOk.IsEnabled = true;
        }

        /// <summary>
        /// Условие выполнено
        /// </summary>
        void m_bwAllConditions_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState carries the row built in DoWork; the percentage argument is always 0 and
            // is not read.
            ConditionObj obj = e.UserState as ConditionObj;
            m_Collection.Add(obj);
        }

        void m_bwAllConditions_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            int Current = 0;
            int Required = 0;
            foreach (RubiconManager.Condition condition in Enum.GetValues(typeof(RubiconManager.Condition)))
            {
                // Cancellation is checked only between conditions, so a slow callback finishes
                // before the loop stops; a request after the last check leaves e.Cancel false.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }
                Current = m_GetCurrentParam(condition);
                Required = RubiconManager.GetMax(m_NewVersion, condition);

                // IsOk holds when the current value does not exceed the maximum: Current 5 with
                // Required 8 passes, Current 9 with Required 8 fails.
                worker.ReportProgress(0, new ConditionObj()
                {
                     IsOk = Required >= Current,
                     Name = RubiconManager.GetConditionName(condition),
                     Description = RubiconManager.GetConvertConditionDescription(condition, m_NewVersion, Current, Required)

                });
            }
        }

        class ConditionObj
        {
            public string Name { get; set; }
            public bool IsOk { get; set; }
            public string Description { get; set; }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The null check covers a window closed before OnApplyTemplate has created the worker.
            if ((m_bwAllConditions != null) && (m_bwAllConditions.IsBusy))
            {
                m_bwAllConditions.CancelAsync();
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // While the worker runs, only cancellation is requested; the dialog then closes from
            // RunWorkerCompleted when e.Cancelled is true.
            if (this.m_bwAllConditions.IsBusy)
            {
                this.m_bwAllConditions.CancelAsync();
            }
            else
            {
                this.DialogResult = false;
            }
        }
    }
}
