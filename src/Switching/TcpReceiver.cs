using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace SMU_Auto_Cailbration.Switching
{
    /// <summary>
    /// 수신만 담당하는 전용 스레드.
    ///
    /// 수신한 바이트를 StreamParser 에 넘겨 프레임/패킷으로 잘라, FrameReceived 이벤트로
    /// 통째로 넘깁니다. 호출자(UI 등)는 이벤트만 받으면 되므로 송수신이 분리됩니다.
    /// </summary>
    public sealed class TcpReceiver
    {
        private readonly TcpClient _client;
        private readonly StreamParser _parser;
        private Thread _thread;
        private volatile bool _stop;
        private readonly int _recvSize;

        /// <summary>완성된 프레임이 들어왔을 때 발생(수신 스레드에서 발생함).</summary>
        public event Action<ParsedFrame> FrameReceived;
        /// <summary>수신이 끊기거나 오류가 났을 때</summary>
        public event Action<Exception> Disconnected;

        public TcpReceiver(TcpClient client, bool acceptBareInner = true, int recvSize = 4096)
        {
            _client = client;
            // Bare inner packets are accepted by default, matching StreamParser's own default.
            _parser = new StreamParser { AcceptBareInner = acceptBareInner };
            _recvSize = recvSize;
        }

        public void Start()
        {
            _stop = false;
            _thread = new Thread(RecvLoop) { IsBackground = true, Name = "RenneVoRx" };
            _thread.Start();
        }

        public void Stop(int joinMs = 1000)
        {
            _stop = true;
            if (_thread != null && _thread != Thread.CurrentThread) // 수신 스레드 자신은 Join 하지 않음
            {
                // Join may time out; the thread reference is dropped anyway, and the background
                // thread ends on its next loop check.
                _thread.Join(joinMs);
                _thread = null;
            }
        }

        private void RecvLoop()
        {
            Exception error = null;
            try
            {
                var stream = _client.GetStream();
                var buf = new byte[_recvSize];
                while (!_stop)
                {
                    // NetworkStream.Read 에 타임아웃을 거는 방식보다 DataAvailable 을 쓰면
                    // Stop() 호출에도 바로 반응합니다.
                    // 읽을 데이터 없이 읽기 가능(Poll)이면 원격이 닫은 것: 아래 Read 가 0 을 돌려줍니다.
                    if (!stream.DataAvailable && !_client.Client.Poll(0, SelectMode.SelectRead))
                    {
                        // Polls every 20 ms; this bounds both Stop latency and added receive
                        // latency to about that interval.
                        Thread.Sleep(20);
                        continue;
                    }

                    int n;
                    try { n = stream.Read(buf, 0, buf.Length); }
                    catch (IOException ex) { error = ex; break; }

                    // Read returning 0 means the peer closed the connection; the loop ends and
                    // Disconnected fires with a null error.
                    if (n <= 0) break; // 원격이 연결을 닫음

                    var frames = _parser.Feed(buf, n);
                    var handler = FrameReceived;
                    if (handler != null)
                    {
                        // Handlers run on this receive thread, so a slow or throwing handler
                        // delays or ends reception.
                        foreach (var f in frames) handler(f);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                var d = Disconnected;
                // Raised on every exit, including after Stop, with null when no exception
                // occurred.
                if (d != null) d(error);
            }
        }
    }
}
