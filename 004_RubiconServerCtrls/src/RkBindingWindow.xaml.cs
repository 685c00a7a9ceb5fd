using System;
using System.ComponentModel;
using System.Windows;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Окно хода связывания, удаления устройства или очистки конфигурации КР-Ладога
    /// </summary>
    public partial class RkBindingWindow : Window
    {
        Action m_OnStop;
        bool m_SimpleClose;

        public RkBindingWindow()
        {
            InitializeComponent();
        }

        /// <param name="address">адрес устройства (null - операция со всем КР-Ладога)</param>
        /// <param name="type">тип устройства</param>
        /// <param name="onStop">остановка операции (кнопка "Отмена")</param>
        /// <param name="description">описание операции</param>
        public void Init(byte? address, RkLadoga.RIELTA_TYPE? type, Action onStop, string description)
        {
            m_OnStop = onStop;
            textDescription.Text = description;
            if (address.HasValue)
                textDevice.Text = "Устройство: " + (type.HasValue ? RkLadoga.RieltaTypeToString(type.Value) + ", " : "") + "адрес " + address.Value;
            else
                textDevice.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Показать ход операции (вызывается из рабочего потока)
        /// </summary>
        public void ShowProgress(int percent, string msg)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                progress.Value = percent;
                textMessage.Text = msg;
            }));
        }

        /// <summary>
        /// Закрыть окно по завершении операции, не останавливая ее (вызывается из рабочего потока)
        /// </summary>
        public void SimpleClose()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                m_SimpleClose = true;
                Close();
            }));
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!m_SimpleClose && m_OnStop != null)
            {
                m_OnStop();
                m_OnStop = null;
            }
        }
    }
}
