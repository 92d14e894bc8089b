using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace SMU_Auto_Cailbration.Switching
{
    /// <summary>TCP 송신만 담당. 수신은 TcpReceiver 가 합니다.</summary>
    public sealed class TcpSender : IDisposable
    {
        /// <summary>Wrapper 프레임의 기본 송신처 변수. 프레임마다 바꿀 수 있습니다.</summary>
        public byte Addr2 = 0x00;
        public byte Ch2 = 0x00;
        public byte Bypass = 0x00;

        private NetworkStream _stream;
        /// <summary>
        /// A client passed into the constructor belongs to the caller and is left open by Close.
        /// </summary>
        private readonly bool _ownClient; // Close() 시 내(sender)가 소켓을 닫을지 여부

        public string Host { get; private set; }
        public int Port { get; private set; }
        public int TimeoutMs { get; set; }
        public TcpClient Client { get; private set; }

        public TcpSender(string host = "192.168.124.19", int port = 7001, int timeoutMs = 2000,
                         TcpClient client = null)
        {
            Host = host;
            Port = port;
            TimeoutMs = timeoutMs;
            Client = client;
            _ownClient = client == null;
            // A caller-supplied client that is already connected can send at once, without
            // Connect.
            if (client != null && client.Connected) _stream = client.GetStream();
        }

        public TcpSender Connect()
        {
            if (Client == null)
            {
                Client = new TcpClient();
                var ar = Client.BeginConnect(Host, Port, null, null);
                // Waits at most TimeoutMs for the connect; on a timeout or refusal the client is
                // closed and dropped before throwing, so no half-open socket is kept and the next
                // Connect makes a new one.
                if (!ar.AsyncWaitHandle.WaitOne(TimeoutMs))
                {
                    Client.Close();
                    Client = null;
                    throw new TimeoutException($"연결 시간 초과: {Host}:{Port}");
                }
                try { Client.EndConnect(ar); }
                catch { Client.Close(); Client = null; throw; }
            }
            // Runs for caller-supplied clients too, so their timeouts are overwritten with this
            // sender's value.
            Client.SendTimeout = TimeoutMs;
            Client.ReceiveTimeout = TimeoutMs;
            _stream = Client.GetStream();
            return this;
        }

        public void SendRaw(byte[] raw)
        {
            if (_stream == null) throw new InvalidOperationException("연결되지 않았습니다. Connect() 를 먼저 호출하세요.");
            _stream.Write(raw, 0, raw.Length);
            // Flushed per frame so each command goes out immediately rather than waiting to be
            // batched.
            _stream.Flush();
        }

        /// <summary>
        /// InnerPacket(들)을 Wrapper 로 감싸 보냅니다.
        /// 송신처는 인자가 없으면 이 클래스의 기본 변수(Addr2/Ch2/Bypass)를 씁니다.
        /// </summary>
        public byte[] SendFrame(IList<byte[]> innerPackets, byte? addr2 = null, byte? ch2 = null, byte? bypass = null)
        {
            // Null arguments fall back to the per-instance defaults, so 0x00 can still be passed
            // to override a nonzero default.
            var frame = Protocol.BuildFrame(addr2 ?? Addr2, ch2 ?? Ch2, innerPackets, bypass ?? Bypass);
            SendRaw(frame);
            return frame;
        }

        public byte[] SendFrame(byte[] innerPacket, byte? addr2 = null, byte? ch2 = null, byte? bypass = null)
            => SendFrame(new[] { innerPacket }, addr2, ch2, bypass);

        /// <summary>CMD 에서 만든 표준 패킷을 송신처 변수를 붙여 보냅니다.</summary>
        public byte[] SendCommand(byte addr, byte ch, ushort cmd, byte[] data = null, byte err = 0x00,
                                  byte? addr2 = null, byte? ch2 = null, byte? bypass = null)
        {
            var inner = Protocol.BuildPacket(addr, ch, cmd, data, err);
            return SendFrame(inner, addr2, ch2, bypass);
        }

        public void Close()
        {
            if (Client != null && _ownClient)
            {
                try { Client.Close(); } catch { }
            }
            // Cleared even for a borrowed client so this sender cannot write to it after Close.
            Client = null;
            _stream = null;
        }

        public void Dispose() => Close();
    }
}
