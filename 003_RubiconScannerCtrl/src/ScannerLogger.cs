using System;
using System.Collections.Generic;

namespace RubiconScannerCtrl
{
    /// <summary>
    /// Журнал сбора данных: собирает строки ScanEvent, которые выдает Scanner (вызывается из потока сканера)
    /// </summary>
    public class ScannerLogger
    {
        List<ScanEvent> events = new List<ScanEvent>();

        // Новая строка журнала (для окна журнала)
        public event Scanner.ScannerLogEventDelegate EventAdded;

        public ScannerLogger()
        {
        }

        // Обработчик Scanner.ScannerLogEvent
        public void NewEvent(ScanEvent ev)
        {
            lock (events)
                events.Add(ev);
            if (EventAdded != null)
                EventAdded(ev);
        }

        // Копия всех строк журнала
        public List<ScanEvent> Events
        {
            get
            {
                lock (events)
                    return new List<ScanEvent>(events);
            }
        }
    }
}
