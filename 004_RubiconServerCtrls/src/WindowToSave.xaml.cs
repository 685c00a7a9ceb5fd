/*
 * Asks whether to save changed objects. ShowDialog(unsaved) lists their names and returns Yes, No
 * or Cancel, depending on the button used.
 */
using System.Collections.Generic;
using System.Windows;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Вопрос о сохранении изменённых объектов: сохранить (Yes), не сохранять (No), отмена (Cancel)
    /// </summary>
    public partial class WindowToSave : Window
    {
        /// <summary>
        /// Cancel stays the result whenever the window is closed by any means other than the Yes or
        /// No buttons.
        /// </summary>
        MessageBoxResult m_Result = MessageBoxResult.Cancel;

        public WindowToSave()
        {
            InitializeComponent();
        }

        /// <param name="unsaved">названия несохранённых объектов</param>
        public MessageBoxResult ShowDialog(List<string> unsaved)
        {
            lbNames.ItemsSource = unsaved;
            // The base dialog's own return value is ignored, and the answer comes only from
            // m_Result.
            ShowDialog();
            return m_Result;
        }

        private void bYes_Click(object sender, RoutedEventArgs e)
        {
            m_Result = MessageBoxResult.Yes;
            DialogResult = true;
        }

        private void bNo_Click(object sender, RoutedEventArgs e)
        {
            m_Result = MessageBoxResult.No;
            DialogResult = true;
        }
    }
}
