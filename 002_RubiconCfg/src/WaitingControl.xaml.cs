using System.Windows.Controls;

namespace RubiconCfg
{
    /// <summary>
    /// Индикатор ожидания (идет поиск, запрос статусов)
    /// </summary>
    public partial class WaitingControl : UserControl
    {
        public WaitingControl()
        {
            InitializeComponent();
        }

        /// <summary>Идет процесс: анимация индикатора</summary>
        public bool WaitingProcess
        {
            set { pbWaiting.IsIndeterminate = value; }
        }

        /// <summary>Текст ожидания</summary>
        public string WaitingText
        {
            get { return tbWaiting.Text; }
            set { tbWaiting.Text = value; }
        }
    }
}
