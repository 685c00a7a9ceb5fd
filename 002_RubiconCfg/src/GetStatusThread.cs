/*
 * Runs a device status request off the UI thread and hands the answers to subscribers.
 * StatusRequestThread keeps the configuration, request list and user ID given to its constructor.
 * Each Start launches a new thread that calls RequestStatus on the configuration's Rubicon object.
 * It then raises ReceivedStatuses with the answers on that same worker thread, so subscribers that
 * touch the UI must marshal back themselves. OneStatus wraps one answer for display as a device
 * name and an error text.
 */
using System;
using System.Collections.Generic;
using RubiconSrv.Data;
using System.Windows;
using System.Threading;
using RubiconSrv.Links;

namespace RubiconCfg
{
    /// <summary> Класс, объект которого будет показывать статусы устройств</summary>                                      
    

    public class OneStatus
    {
        RequestedStatus status;
        public String DeviceName
        {
            get
            {
                // The device label is whatever the status object's ToString returns.
                return status.ToString();
            }
        }

        public string StatusName
        {
            get
            {
                String str = "";
                // CODE_NOT_USED gives an empty string rather than a message, so rows without an
                // error show a blank status.
                if ( status.ErrorCode != ERRORCODE.CODE_NOT_USED )
                    str = RubiconLink.ConvertErrorCodeToString( status.ErrorCode );

                return str;
            }
        }


        public OneStatus(RequestedStatus st)
        {
            status = st;
        }

    }
    
    /// <summary>Объект, вызывающий опрос статусов устройств. Аналогичнро получению серийников, тут создается поток для опроса статусов контроллеров, а затем результат складывается в поле и передается в глобальную переменную </summary>
    public class StatusRequestThread
    {
        RubiconConfig cfg;

        List<RubiconLink.RequestStruct> statuses;
        ushort user;
        /// <summary>
        /// True only while Exec runs, and written from the worker thread.
        /// </summary>
        public bool ThreadStarted;
        public delegate void ReceivedStatusesDelegate(List<RequestedStatus> answers);
        ReceivedStatusesDelegate be;

        public StatusRequestThread(RubiconConfig rubCfg, List<RubiconLink.RequestStruct> reqStr, ushort userID) //конструктор
        {
            cfg  = rubCfg;          
            user = userID;
            statuses = reqStr;               
            ThreadStarted = false;
        }

        public void Start()
        {
            // Each call creates a new thread over the same fields, so repeated calls can have
            // several requests running at once.
            Thread thr = new Thread(Exec);
            thr.Name = "Get status thread, started at " + DateTime.Now.ToString();
            thr.Start();
        }

        public event ReceivedStatusesDelegate ReceivedStatuses
        {
            add
            {
                // Lock-free subscribe: the combined delegate is built from a snapshot and stored
                // only if the field still holds that snapshot, otherwise the loop retries, so a
                // concurrent add or remove is not lost.
                ReceivedStatusesDelegate be_orig = be;
                ReceivedStatusesDelegate be_expected;
                do
                {
                    be_expected = be_orig;
                    ReceivedStatusesDelegate be_new = (ReceivedStatusesDelegate)Delegate.Combine(be_expected, value);
                    be_orig = System.Threading.Interlocked.CompareExchange(ref be, be_new, be_expected);
                }
                while (be_orig != be_expected);
            }
            remove
            {
                ReceivedStatusesDelegate be_orig = be;
                ReceivedStatusesDelegate be_expected;
                do
                {
                    be_expected = be_orig;
                    ReceivedStatusesDelegate be_new = (ReceivedStatusesDelegate)Delegate.Remove(be_expected, value);
                    be_orig = System.Threading.Interlocked.CompareExchange(ref be, be_new, be_expected);
                }
                while (be_orig != be_expected);
            }
        }
       
        private void Exec()
        {
            ThreadStarted = true;
            List<RequestedStatus> temp;
            temp = cfg.Rubicon.RequestStatus(statuses, user);
            // Copying the field first means a handler removed between the null check and the call
            // cannot cause a null invocation.
            ReceivedStatusesDelegate handler = be;
            if (handler != null)
                handler(temp);
            ThreadStarted = false;
        }
    }
    
}
