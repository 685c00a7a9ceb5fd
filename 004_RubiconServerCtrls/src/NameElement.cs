using System.ComponentModel;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Элемент списка: идентификатор и имя (для выпадающих списков)
    /// </summary>
    public class NameElement
    {
        public ulong ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Значение, которое представляет элемент (например, значение перечисления)
        /// </summary>
        public object Content { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Элемент списка с отметкой (выбор областей и скриптов для связей)
    /// </summary>
    public class CheckNameElement : NameElement, INotifyPropertyChanged
    {
        bool m_IsChecked;
        public bool IsChecked
        {
            get { return m_IsChecked; }
            set
            {
                m_IsChecked = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }
        /// <summary>
        /// Связанный объект (область или скрипт)
        /// </summary>
        public object Addition { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Техническое средство вместе с областью, в которую оно входит
    /// </summary>
    public class TCOElement
    {
        public ushort AreaID { get; set; }
        public string AreaName { get; set; }
        public TCO TCO { get; set; }
    }

    /// <summary>
    /// Считыватель (ТС типа "считыватель") для списков Touch Memory и Wiegand
    /// </summary>
    public class ReaderElement
    {
        public string Name { get; set; }
        public ConfigObject.SNID Snid { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
