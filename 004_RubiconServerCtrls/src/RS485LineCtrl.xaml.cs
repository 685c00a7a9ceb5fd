/*
 * Edits one RS485Line through a working copy. Reset creates a new object for the same line, copies
 * the original bytes into it and binds the view to it. Apply copies the bytes back into the
 * original, and Back repeats Reset. Every binding update raises Changed.
 */
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Настройки одной линии RS-485
    /// </summary>
    public partial class RS485LineCtrl : UserControl, IServerCtrl
    {
        RS485Line _old;
        RS485Line _temp;

        public RS485LineCtrl()
        {
            InitializeComponent();
        }

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            _old = obj as RS485Line;
            Reset();
        }

        private void Reset()
        {
            _temp = new RS485Line(_old.Line);
            // A fresh _temp is built on each Reset, so Back discards all edits made since the last
            // Apply.
            ConfigObject.CopyArray(_old.Data, _temp.Data);
            DataContext = _temp;
        }

        public void Back()
        {
            Reset();
        }

        public void Apply()
        {
            ConfigObject.CopyArray(_temp.Data, _old.Data);
        }

        public void UnInit()
        {
            DataContext = null;
        }

        public event OnChanged Changed;
        public event OnChanged BadData;

        private void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (Changed != null)
                Changed();
        }
    }
}
