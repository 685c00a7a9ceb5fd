/*
 * Runs the request and answer protocol with one device over one or more channels. These are the
 * main channel set through CommType and the incoming sessions added by AddClientSession, each
 * wrapped in a Session with its own receiver and packet buffer. Connect starts a background
 * WorkLoop that opens the main channel, picks a session and probes the device with the state-word
 * command until it answers, then re-polls it every pollingPeriod. Exchange frames a request,
 * publishes it as pending under answerLock and blocks on that monitor; channel read threads feed
 * bytes to OnData, whose OnPacket matches the echoed command and wakes the waiter. Connection,
 * state-word, failure-reason and channel-switch changes go out through events.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace comserv
{
    // Протокольный движок: один на прибор.
    // Запрос: команда пакета = базовая команда, данные = параметры.
    // Ответ прибора: команда пакета = слово состояния, данные = эхо базовой команды, код возврата, резерв, данные ответа.
    // DoBaseCommand возвращает ответ в виде [слово состояния][эхо команды][код возврата][резерв][данные...].
    public class CRProxy
    {
        /// <summary>
        /// Base command sent with no parameters to probe the device on connect and on each periodic
        /// poll.
        /// </summary>
        private const byte BC_STATEWORD = 0x81;
        /// <summary>
        /// Size of both the receive buffer of each session and the scratch buffer Exchange builds a
        /// request in.
        /// </summary>
        private const int PACKET_SIZE = 600;

        // Канал связи с приёмником пакетов
        private class Session
        {
            public BaseCommType comm;
            /// <summary>
            /// Each session has its own receiver, so bytes from two channels never mix inside one
            /// partial packet.
            /// </summary>
            public RubiconReceiver receiver = new RubiconReceiver();
            /// <summary>
            /// Filled by the receiver through a pinned pointer; OnPacket reads the finished packet
            /// from here.
            /// </summary>
            public byte[] packet = new byte[PACKET_SIZE];
            public uint otherPackets;          // целые пакеты, адресованные не нам
            /// <summary>
            /// Kept so that Detach can unsubscribe the same delegate instance that Attach
            /// subscribed.
            /// </summary>
            public BaseCommType.read handler;
        }

        private readonly ushort rubegID;
        /// <summary>
        /// Serializes whole exchanges, so at most one request is pending at a time.
        /// </summary>
        private readonly object cmdLock = new object();
        /// <summary>
        /// Guards pending and its answer, and is the monitor Exchange waits on and OnPacket pulses.
        /// </summary>
        private readonly object answerLock = new object();
        private readonly List<Session> sessions = new List<Session>();
        private Session mainSession;
        private Session currentSession;
        /// <summary>
        /// The request currently awaiting an answer; null between exchanges, so packets arriving
        /// then only update the state word.
        /// </summary>
        private QueueCommand pending;
        private Thread workThread;
        /// <summary>
        /// Cuts WorkLoop waits short when Connect, Disconnect or AddClientSession change what it
        /// should do.
        /// </summary>
        private readonly AutoResetEvent wake = new AutoResetEvent(false);
        private volatile bool active;
        private volatile bool connected;
        private CC_REASON? lastReason;          // о повторной неудаче с той же причиной не сообщается
        private uint seqNumber;
        /// <summary>
        /// Set only after a successful exchange and measured against pollingPeriod to decide when
        /// to poll again.
        /// </summary>
        private DateTime lastExchange = DateTime.MinValue;

        public event ConnectDelegate ConnectState;
        public event WordStateChangedDelegate WordStateChanged;
        public event CannotConnectDelegate CannotConnect;
        public event SwitchConnectionDelegate SwitchConnection;

        public CRProxy(ushort rubegId)
        {
            rubegID = rubegId;
            TypeID = 0xff;
        }

        public ushort RubegID
        {
            get { return rubegID; }
        }

        public byte TypeID { get; set; }

        // Пользователь включил связь с прибором
        public bool Active
        {
            get { return active; }
        }

        // Прибор отвечает
        public bool Connected
        {
            get { return active && connected; }
        }

        // Слово состояния из последнего ответа прибора
        public int STATE_WORD { get; private set; }

        public BaseCommType CommType
        {
            // Only the main channel is exposed; incoming sessions are not returned here.
            get { return mainSession == null ? null : mainSession.comm; }
            set
            {
                // Replacing the main channel unsubscribes the old one first, so its later bytes no
                // longer reach this proxy.
                lock (sessions)
                {
                    if (mainSession != null)
                        Detach(mainSession);
                    mainSession = value == null ? null : Attach(value);
                }
            }
        }

        // Подключение выполняется потоком прокси: событие ConnectState или CannotConnect сообщит результат
        public bool Connect()
        {
            active = true;
            lastReason = null;
            // A thread that ended because active was false is replaced; a running one is only
            // woken.
            if (workThread == null || !workThread.IsAlive)
            {
                workThread = new Thread(WorkLoop);
                workThread.Name = "CRProxy " + rubegID;
                workThread.IsBackground = true;
                workThread.Start();
            }
            else
                wake.Set();
            // Reports only whether a main channel is set, not whether the device answered.
            return CommType != null;
        }

        public void Disconnect()
        {
            active = false;
            // Wakes WorkLoop so it sees active == false and leaves its loop instead of finishing a
            // wait.
            wake.Set();
            lock (sessions)
            {
                // Iterates a copy because Detach removes items from the list being walked.
                foreach (Session s in sessions.ToArray())
                {
                    s.comm.Disconnect();
                    // Incoming sessions are dropped, while the main one stays attached so the next
                    // Connect can reopen it.
                    if (s != mainSession)
                        Detach(s);
                }
                // Marked closed so WorkLoop calls OpenChannel on it after the next Connect.
                if (mainSession != null)
                    mainSession.comm.isConnected = false;
                currentSession = null;
            }
            SetConnected(false);
        }

        // Входящая сессия от прибора (сервер TCP)
        public void AddClientSession(ClientCommType client)
        {
            lock (sessions)
            {
                Attach(client);
            }
            wake.Set();
        }

        /// <summary>
        /// Returns -1 when not connected or when no session can be selected, 1 when every try timed
        /// out or a write failed, and 0 with ans set on success.
        /// </summary>
        public int DoBaseCommand(byte bc, byte[] cmd, out byte[] ans)
        {
            ans = null;
            if (!Connected)
                return -1;
            int ret = Exchange(bc, cmd, out ans);
            // Any failure drops the connected flag, handing the link back to WorkLoop's reconnect
            // path.
            if (ret != 0)
                SetConnected(false);
            return ret;
        }

        private Session Attach(BaseCommType comm)
        {
            Session s = new Session { comm = comm };
            // The lambda captures s, so each channel's bytes reach that channel's own receiver and
            // buffer.
            s.handler = (data, len) => OnData(s, data, len);
            comm.out_data += s.handler;
            sessions.Add(s);
            return s;
        }

        private void Detach(Session s)
        {
            s.comm.out_data -= s.handler;
            sessions.Remove(s);
            if (currentSession == s)
                currentSession = null;
        }

        private bool OpenChannel(BaseCommType comm)
        {
            if (comm.isConnected)
                return true;
            if (comm.Connect())
                return true;
            // A CRCommType that fails to open is reported as a descriptor error, any other channel
            // as not connected.
            RaiseCannotConnect(comm is CRCommType ? CC_REASON.CCR_DESCRIPTOR_ERROR : CC_REASON.CCR_NOT_CONNECTED);
            return false;
        }

        // Выбор канала: основной, если он подключен, иначе последняя живая входящая сессия
        private Session SelectSession()
        {
            Session from, to = null;
            lock (sessions)
            {
                // Incoming sessions whose channel has closed are pruned first, so they cannot be
                // chosen below.
                foreach (Session s in sessions.ToArray())
                    if (s != mainSession && !s.comm.isConnected)
                        Detach(s);
                // The main channel is preferred whenever it is open; otherwise the most recently
                // attached session is used.
                if (mainSession != null && mainSession.comm.isConnected)
                    to = mainSession;
                else if (sessions.Count > 0 && sessions[sessions.Count - 1] != mainSession)
                    to = sessions[sessions.Count - 1];
                from = currentSession;
                currentSession = to;
            }
            // Raised outside the lock and only on a real change between two sessions, not on first
            // selection or loss of all channels.
            if (from != null && to != null && from != to && SwitchConnection != null)
                SwitchConnection(from.comm.connectionType, to.comm.connectionType);
            return to;
        }

        private void WorkLoop()
        {
            while (active)
            {
                if (!connected)
                {
                    // With the main session attached, sessions.Count >= 2 means an incoming
                    // session exists, so a failed main channel does not block selecting it;
                    // otherwise the loop waits comm.timeout ms and retries. A FakeCommType main
                    // channel is not opened here.
                    BaseCommType comm = CommType;
                    // основной канал не открылся: ждать, если нет и входящей сессии
                    if (comm != null && !comm.isConnected && !(comm is FakeCommType) && !OpenChannel(comm) && sessions.Count < 2)
                    {
                        wake.WaitOne((int)comm.timeout);
                        continue;
                    }
                    Session s = SelectSession();
                    if (s == null)
                    {
                        wake.WaitOne(100);
                        continue;
                    }
                    // The receiver and the foreign-packet counter are reset so that Reason
                    // describes only this connection attempt.
                    s.receiver.clear(TypeID, rubegID);
                    s.otherPackets = 0;
                    byte[] ans;
                    if (Exchange(BC_STATEWORD, null, out ans) == 0)
                    {
                        SetConnected(true);
                    }
                    else if (active)
                    {
                        // Only while still active, so a Disconnect during the probe does not raise
                        // a failure.
                        RaiseCannotConnect(Reason(s));
                        wake.WaitOne((int)s.comm.timeout);
                    }
                }
                else
                {
                    Session s = currentSession;
                    // Example: with pollingPeriod 1000 and the last success 950 ms ago nothing is
                    // sent; since the loop wakes every 50 ms, the poll goes out at most about 50
                    // ms late.
                    if (s != null && s.comm.pollingPeriod > 0 && (DateTime.Now - lastExchange).TotalMilliseconds >= s.comm.pollingPeriod)
                    {
                        byte[] ans;
                        if (Exchange(BC_STATEWORD, null, out ans) != 0)
                            SetConnected(false);
                    }
                    wake.WaitOne(50);
                }
            }
        }

        private CC_REASON Reason(Session s)
        {
            // Checked in order of precedence: a different serial wins over foreign packets, which
            // win over corrupted data, and only silence gives NO_ANSWER.
            if (s.receiver.realSerial != 0)
                return CC_REASON.CCR_WRONG_SERIAL;
            if (s.otherPackets > 0)
                return CC_REASON.CCR_NO_PC_IN_DEVICELIST;
            if (s.receiver.ncrc > 0 || s.receiver.garbageBytes > 0)
                return CC_REASON.CCR_BROKEN_DATA;
            return CC_REASON.CCR_NO_ANSWER;
        }

        // Отправка запроса и ожидание ответа с тем же эхом базовой команды
        private int Exchange(byte bc, byte[] cmd, out byte[] ans)
        {
            ans = null;
            lock (cmdLock)
            {
                // The session is chosen anew for each exchange, so a request can move to another
                // channel between calls.
                Session s = SelectSession();
                if (s == null)
                    return -1;
                BaseCommType comm = s.comm;
                if (cmd == null)
                    cmd = new byte[0];
                byte[] frame = new byte[PACKET_SIZE];
                Rubicon.fillHeader(frame, TypeID, rubegID, comm.Slave, bc);
                Rubicon.addData(frame, 255, cmd, (uint)cmd.Length);
                // seqNumber is advanced once per request, not per retry, so every retry resends
                // the same bytes.
                uint size = Rubicon.formPacket(frame, comm.SequenceNumber, seqNumber++, comm.Slave);
                byte[] packet = new byte[size];
                // The frame is trimmed to the size formPacket reports, so only the packet itself
                // is written.
                Array.Copy(frame, packet, size);

                // Without retransmission a request gets exactly one try.
                QueueCommand q = new QueueCommand(bc, packet, comm.isRetransmit ? comm.numberRequest : 1);
                for (; q.trying_num > 0 && active; q.trying_num--)
                {
                    lock (answerLock)
                    {
                        q.answer = null;
                        q.packetMustSend = true;
                        // pending is published before the write under the same lock, so a fast
                        // reply cannot be processed before the request is known.
                        pending = q;
                        if (!comm.Slave)
                        {
                            q.packetMustSend = false;
                            // A failed write ends all tries at once and the method returns 1.
                            if (!comm.Write(q.cmd, q.cmd.Length))
                                break;
                        }
                        // ведомый (RS-485) передаёт только по опросу прибора
                        int wait = (int)(comm.Slave ? comm.timeout : comm.answerTimeOut);
                        DateTime end = DateTime.Now.AddMilliseconds(wait);
                        TimeSpan left;
                        // Monitor.Wait releases answerLock, letting OnPacket store the answer; the
                        // loop recomputes the remaining time after each wake-up, so a spurious
                        // pulse does not extend the timeout.
                        while (q.answer == null && (left = end - DateTime.Now) > TimeSpan.Zero)
                            Monitor.Wait(answerLock, left);
                        // Cleared before the lock is released, so a reply arriving after the
                        // timeout is ignored.
                        pending = null;
                    }
                    if (q.answer != null)
                    {
                        lastExchange = DateTime.Now;
                        ans = q.answer;
                        return 0;
                    }
                }
                return 1;
            }
        }

        // Разбор входящих байтов канала
        private unsafe void OnData(Session s, byte[] data, int len)
        {
            // Bytes are fed one at a time so that a packet completing mid-buffer is handled before
            // the following bytes overwrite s.packet.
            byte[] one = new byte[1];
            for (int i = 0; i < len; i++)
            {
                one[0] = data[i];
                bool done;
                // The buffer is pinned because the receiver writes through a raw pointer.
                fixed (byte* p = s.packet)
                {
                    done = s.receiver.receive(p, one, 1, s.comm.SequenceNumber);
                    if (done && !s.receiver.isMyPacket(p))
                    {
                        // Foreign packets are counted only while realSerial is 0, so a recorded
                        // serial makes Reason report a wrong serial instead.
                        if (s.receiver.realSerial == 0)
                            s.otherPackets++;
                        done = false;
                    }
                }
                if (done)
                    OnPacket(s);
            }
        }

        private void OnPacket(Session s)
        {
            byte[] packet = s.packet;
            // Byte 5 is the data length, byte 6 the state word and byte 7 the echoed base command.
            int l = packet[5];
            // Every packet addressed to us updates the state word, even when no request is
            // pending.
            SetStateWord(packet[6]);
            lock (answerLock)
            {
                QueueCommand q = pending;
                if (q == null)
                    return;
                // An answer needs at least the state word, echo and return code, a matching echo,
                // and a request already sent. Example: l = 3 copies bytes 6..8 into a 3-byte
                // answer.
                if (l >= 3 && packet[7] == q.base_command && !q.packetMustSend)
                {
                    q.answer = new byte[l];
                    Array.Copy(packet, 6, q.answer, 0, l);
                    Monitor.PulseAll(answerLock);
                }
                else if (q.packetMustSend && s.comm.Slave && packet[0] == 0xb6)
                {
                    // опрос прибора: можно передать запрос
                    q.packetMustSend = false;
                    // For a slave channel the request is sent from here, in reply to the device's
                    // packet, rather than from Exchange.
                    s.comm.Write(q.cmd, q.cmd.Length);
                }
            }
        }

        private void SetStateWord(byte sw)
        {
            // STATE_WORD starts at 0, so the first nonzero state word raises the event and later
            // equal values do not.
            if (STATE_WORD == sw)
                return;
            STATE_WORD = sw;
            WordStateChangedDelegate handler = WordStateChanged;
            if (handler != null)
                handler(sw);
        }

        private void SetConnected(bool value)
        {
            if (connected == value)
                return;
            connected = value;
            // Clearing lastReason on success lets a later failure with the same reason be reported
            // again.
            if (value)
                lastReason = null;
            ConnectDelegate handler = ConnectState;
            if (handler != null)
                handler(value);
        }

        private void RaiseCannotConnect(CC_REASON reason)
        {
            // Repeats of the same reason are suppressed until the reason changes or a connection
            // succeeds.
            if (lastReason == reason)
                return;
            lastReason = reason;
            CannotConnectDelegate handler = CannotConnect;
            if (handler != null)
                handler(reason);
        }
    }
}
