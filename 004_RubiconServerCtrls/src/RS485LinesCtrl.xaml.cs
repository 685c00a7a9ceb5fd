/*
 * Edits the three RS485 lines of a configuration object. Init takes the RS485Lines from the
 * configuration, builds a second RS485Lines from its lines as the DataContext, and hands each
 * original line to one of the three line sub-controls. A change in any sub-control is forwarded
 * through Changed. Apply writes each edited line's data back into the original line's data; Back
 * rebuilds the edited object from the original; UnInit clears both references, so Init must come
 * first again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Логика взаимодействия для RS485LinesCtrl.xaml
    /// </summary>
    public partial class RS485LinesCtrl : UserControl, IServerCtrl
    {
        /// <summary>
        /// Старый класс (тот, который в порту)
        /// </summary>
        RS485Lines _old = null;

        /// <summary>
        /// Временный класс (редактир-ый)
        /// </summary>
        RS485Lines _temp = null;

        public RS485LinesCtrl()
        {
            InitializeComponent();
            // All three sub-controls share one handler, so listeners cannot tell which line
            // changed.
            Line1.Changed += new OnChanged(Ctrl_Changed);
            Line2.Changed += new OnChanged(Ctrl_Changed);
            Line3.Changed += new OnChanged(Ctrl_Changed);
        }

        /// <summary>
        /// Что-то изменилось
        /// </summary>
        void Ctrl_Changed()
        {
            if (null != Changed)
            {
                Changed();
            }
        }

        #region IServerCtrl Members

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            // obj must be an RS485Lines with at least three lines; otherwise the as-cast gives
            // null or the index below fails.
            _old = (obj as RS485Lines);

            // Обновляем весь контрол
            this.Refresh(_old.Data);

            // Заполняем линии в интерфейсе
            Line1.Init(_old.Lines[0], isCreateNew);
            gbLine1.Visibility = Visibility.Visible;

            Line2.Init(_old.Lines[1], isCreateNew);
            gbLine2.Visibility = Visibility.Visible;

            Line3.Init(_old.Lines[2], isCreateNew);
            gbLine3.Visibility = Visibility.Visible;
        }

        public void Back()
        {
            this.Refresh(_old.Data);
        }

        public void Apply()
        {
            // The loop runs over _temp's lines and indexes _old's by the same position, so _old
            // needs at least as many lines. CopyTo overwrites each original data array in place
            // from index 0, keeping the same array objects.
            for (int i = 0; i < _temp.Lines.Count; i++)
            {
                _temp.Lines[i].Data.CopyTo(_old.Lines[i].Data, 0); // Копируем данные из временного класса в порт класса
            }
        }

        public void UnInit()
        {
            this.DataContext = null;
            _temp = null;
            _old = null;
        }
        #endregion

        /// <summary>
        /// Обновить все элементы управления коммуникаиии
        /// </summary>
        private void Refresh(byte[] data)
        {
            // Called from Init and Back, so each call discards the previous edited object and
            // rebinds the view to a fresh one.
            _temp = new RS485Lines(_old.Lines);
            this.DataContext = _temp;
        }

        #region IServerCtrl Members


        /// <summary>
        /// Raised whenever any of the three line sub-controls raises its own Changed.
        /// </summary>
        public event OnChanged Changed;

        public event OnChanged BadData;

        #endregion
    }
}
