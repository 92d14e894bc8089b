using System;
using System.Threading;
using System.Threading.Tasks;

namespace SMU_Auto_Cailbration.Switching
{
    /// <summary>송수신 통계(연결 상태/송수신 통계 표시)</summary>
    public sealed class SessionStats
    {
        /// <summary>
        /// Counters are updated from both the caller thread and the receive thread without locking,
        /// so values may lag or lose increments.
        /// </summary>
        public long TxFrames, RxFrames, RxPackets, CrcErrors, ErrorResponses;

        public void Reset() => TxFrames = RxFrames = RxPackets = CrcErrors = ErrorResponses = 0;
    }

    /// <summary>
    /// Frame 송수신을 담당하는 클래스.
    ///
    /// - 수신은 TcpReceiver(전용 스레드)가 담당하고, 송신은 TcpSender 가 담당합니다.
    /// - GUI 코드는 이 클래스만 사용합니다.
    /// </summary>
    public sealed class ConnectionSession
    {
        private TcpSender _tx;
        private TcpReceiver _rx;

        /// <summary>SendAndReceiveAsync 가 동시에 여러 건 수행되지 않도록 직렬화</summary>
        private readonly SemaphoreSlim _txLock = new SemaphoreSlim(1, 1);

        /// <summary>비동기 송수신에서 응답을 기다리는 요청 1건</summary>
        private volatile TaskCompletionSource<ParsedFrame> _pending;
        /// <summary>대기 중인 요청의 CMD (응답 프레임은 같은 CMD 의 패킷을 담는다)</summary>
        private volatile int _pendingCmd;

        /// <summary>모든 수신 프레임(요청/응답 외의 알람 등도 포함, 수신 스레드에서 발생)</summary>
        public event Action<ParsedFrame> FrameReceived;
        /// <summary>연결 상태 변경</summary>
        public event Action<bool, string> StatusChanged;
        /// <summary>송수신 통계 갱신</summary>
        public event Action StatsChanged;

        public SessionStats Stats { get; private set; }
        public bool IsConnected { get; private set; }
        public string Host { get; private set; }
        public int Port { get; private set; }

        public ConnectionSession()
        {
            Stats = new SessionStats();
        }

        public void Connect(string host, int port, int timeoutMs = 2000)
        {
            // Silent so reconnecting does not report a disconnect between the old and new
            // connection.
            Disconnect(silent: true);
            Host = host;
            Port = port;
            _tx = new TcpSender(host, port, timeoutMs).Connect();
            // The receiver shares the sender's socket; TcpSender owns it and closes it in
            // Disconnect.
            _rx = new TcpReceiver(_tx.Client);
            _rx.FrameReceived += OnFrame;
            _rx.Disconnected += OnRxDisconnected;
            _rx.Start();

            // Reset after Start, so a frame arriving immediately may be counted and then cleared.
            Stats.Reset();
            IsConnected = true;
            Raise(StatusChanged, true, $"연결됨  {host}:{port}");
            RaiseStats();
        }

        public void Disconnect(bool silent = false)
        {
            bool wasConnected = IsConnected;
            // Unhooked first so the stopping receiver cannot call back into Disconnect and close a
            // later connection.
            if (_rx != null) _rx.Disconnected -= OnRxDisconnected;
            // The receiver is stopped before the socket is closed so its loop exits by the stop
            // flag rather than an I/O error.
            try { _rx?.Stop(); } catch { }
            try { _tx?.Close(); } catch { }
            // A request still waiting fails now instead of running into its timeout.
            _pending?.TrySetException(new InvalidOperationException("연결 해제됨"));
            _rx = null;
            _tx = null;
            IsConnected = false;
            if (wasConnected && !silent) Raise(StatusChanged, false, "연결 해제됨");
        }

        /// <summary>송신만 합니다. 단일 스레드 호출을 전제로 합니다.</summary>
        public byte[] Send(byte[] innerPacket, byte addr2, byte ch2)
        {
            if (!IsConnected || _tx == null) throw new InvalidOperationException("연결되지 않았습니다.");
            // Not guarded by _txLock, so calling this during SendAndReceiveAsync can interleave
            // bytes on the stream.
            var frame = _tx.SendFrame(innerPacket, addr2, ch2);
            Stats.TxFrames++;
            RaiseStats();
            return frame;
        }

        /// <summary>
        /// 요청+응답을 비동기적으로 수행합니다(다른 스레드에서 호출해도 안전).
        ///
        /// 동시에 한 건의 Pending 요청만 처리하므로, 이미 다른 요청이 진행 중이면
        /// _txLock 에서 대기한 뒤 수행되어 요청과 수신 스트림이 섞이지 않습니다.
        /// </summary>
        public async Task<ParsedFrame> SendAndReceiveAsync(byte[] innerPacket, byte addr2, byte ch2,
                                                           int timeoutMs = 1000)
        {
            if (!IsConnected || _tx == null) throw new InvalidOperationException("연결되지 않았습니다.");

            await _txLock.WaitAsync();
            try
            {
                var tcs = new TaskCompletionSource<ParsedFrame>();
                // Set before sending so a reply arriving before the send call returns still
                // completes this request. CMD is bytes 3-4 of the inner packet.
                _pendingCmd = (innerPacket[3] << 8) | innerPacket[4];
                _pending = tcs;
                _tx.SendFrame(innerPacket, addr2, ch2);
                Stats.TxFrames++;
                RaiseStats();

                // On timeout the pending slot is cleared in finally, so a late reply only goes to
                // FrameReceived.
                var completed = await Task.WhenAny(tcs.Task, Task.Delay(timeoutMs));
                if (completed != tcs.Task) throw new TimeoutException("스위치 응답 시간 초과");
                return await tcs.Task;
            }
            finally
            {
                _pending = null;
                _txLock.Release();
            }
        }

        /// <summary>수신 스레드에서 호출됩니다.</summary>
        private void OnFrame(ParsedFrame frame)
        {
            Stats.RxFrames++;
            Stats.RxPackets += frame.Packets.Count;
            if (!frame.Crc2Ok) Stats.CrcErrors++;
            foreach (var p in frame.Packets)
            {
                if (!p.CrcOk) Stats.CrcErrors++;
                if (p.IsError) Stats.ErrorResponses++;
            }
            RaiseStats();

            // 비동기 요청/응답 대기 중이면 먼저 깨워 줍니다(응답이 아니어도 알람 등은 아래로 흘려보냄).
            var pending = _pending;
            // Only a frame holding a packet with the sent CMD completes the pending request;
            // unsolicited alarms and late replies to other commands only go to FrameReceived.
            if (pending != null && frame.Packets.Exists(p => p.Cmd == _pendingCmd)) pending.TrySetResult(frame);

            var handler = FrameReceived;
            if (handler != null) handler(frame);
        }

        private void OnRxDisconnected(Exception error)
        {
            // Guards against a second disconnect notice when Disconnect already stopped the
            // receiver.
            if (!IsConnected) return;
            Disconnect(silent: true);
            Raise(StatusChanged, false, "수신 종료" + (error != null ? ": " + error.Message : ""));
        }

        private void RaiseStats()
        {
            var h = StatsChanged;
            if (h != null) h();
        }

        private static void Raise(Action<bool, string> ev, bool connected, string message) { if (ev != null) ev(connected, message); }
    }
}
