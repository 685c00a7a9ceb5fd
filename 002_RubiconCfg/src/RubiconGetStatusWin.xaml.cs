/*
 * Window that lists controller statuses; Init must be called after construction to start the first
 * request. Receive is raised by StatusRequestThread on its worker thread, converts the answers to
 * OneStatus rows and swaps them into the list view through the dispatcher. The Update button
 * reruns the same request, and closing the window unsubscribes so a late answer is not delivered
 * to it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RubiconSrv.Data;
using RubiconSrv.Links;
using StatusList = System.Collections.Generic.IList<RubiconCfg.OneStatus>;

namespace RubiconCfg
{
    /// <summary> 
    /// Логика взаимодействия для RubiconGetStatusWin.xaml
    /// </summary>
    public partial class RubiconGetStatusWin : Window
    {
        StatusRequestThread srt; // переменная с потоком для запроса статусов

        /// <summary>
        /// Replaced by a new list on every answer rather than changed in place, so the list view
        /// gets a fresh ItemsSource each time.
        /// </summary>
        public StatusList AllStatuses = new List<OneStatus>(); // список статусов, он будет отображаться на вьюхе

        public RubiconGetStatusWin()
        {
            InitializeComponent();
        }

        public void Receive(List<RequestedStatus> answers)
        {
            StatusList sl = new List<OneStatus>();
            sl.Clear();
            foreach (RequestedStatus a in answers)
            {
                sl.Add(new OneStatus(a));
            }
            // Invoke blocks the worker thread until the UI thread has applied the new list.
            // Building sl beforehand keeps that UI work short.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
            {
                AllStatuses = sl;
                waitingCtrl.Visibility = Visibility.Collapsed;
                lvStatuses.ItemsSource = AllStatuses;
                bRefresh.IsEnabled = true;
            }));
        }

        public void Init(RubiconConfig rubCfg, List<RubiconLink.RequestStruct> reqStr, ushort userID) //инициализация
        {
            waitingCtrl.Visibility = Visibility.Visible;
            srt = new StatusRequestThread(rubCfg, reqStr, userID);
            srt.ReceivedStatuses += Receive;           
            srt.Start();
        }

        private void Window_Closed(object sender, EventArgs e) //если окно закрывается
        {
            if ( srt != null )
                srt.ReceivedStatuses -= Receive;
        }

        private void Button_Click(object sender, RoutedEventArgs e) //если нажимают кнопку Update
        {
            // Does nothing before Init. After a click the button stays disabled until Receive
            // enables it again.
            if (srt != null)
            {
                bRefresh.IsEnabled = false;
                waitingCtrl.Visibility = Visibility.Visible;
                srt.Start();
            }
        }
    }
}
