// Stand-in bench: the switching board (relay bitmap over TCP frames).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SMU_Auto_Cailbration.Switching;

namespace Bench
{
    /// <summary>
    /// 한 번에 한 연결을 받아, 요청 프레임 하나마다 응답 프레임 하나를 보냅니다.
    /// 0x6F10 쓰기(Data = 비트맵)는 릴레이 비트맵을 저장하고, 0x6F10 읽기(Data 없음)는 그 비트맵을 돌려줍니다.
    /// 그 밖의 CMD 는 Ok, 검사값이 틀린 패킷은 FrameErr 로 답합니다.
    /// </summary>
    public sealed class Board : IDisposable
    {
        private readonly TcpListener _listener;
        private TcpClient _client;
        private volatile bool _stop;

        public int Port { get; private set; }

        /// <summary>저장된 릴레이 비트맵(처음엔 모두 OFF)</summary>
        public byte[] Bitmap { get; private set; } = Protocol.ChannelBitmap(new SwitchFunc[0]);

        /// <summary>Nonzero: every request is answered with this ERR and changes nothing (a board fault).</summary>
        public volatile byte Err;

        public Board(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "BenchBoard" }.Start();
        }

        private void AcceptLoop()
        {
            try
            {
                while (!_stop)
                {
                    using (_client = _listener.AcceptTcpClient())
                        Serve(_client.GetStream());
                }
            }
            catch (Exception) when (_stop) { }
        }

        private void Serve(NetworkStream stream)
        {
            var parser = new StreamParser();
            var buf = new byte[4096];
            int n;
            try
            {
                while ((n = stream.Read(buf, 0, buf.Length)) > 0)
                {
                    foreach (var f in parser.Feed(buf, n))
                    {
                        var replies = new List<byte[]>();
                        foreach (var p in f.Packets) replies.Add(Answer(p, f.Crc2Ok));
                        var frame = Protocol.BuildFrame(f.Addr2, f.Ch2, replies, f.Bypass);
                        stream.Write(frame, 0, frame.Length);
                    }
                }
            }
            catch (Exception) when (!_stop) { } // 클라이언트가 끊으면 다음 연결을 기다림
        }

        private byte[] Answer(ParsedPacket p, bool frameOk)
        {
            if (!p.CrcOk || !frameOk)
                return Protocol.BuildPacket(p.Addr, p.Ch, p.Cmd, null, (byte)ErrCode.FrameErr);
            if (Err != 0)
                return Protocol.BuildPacket(p.Addr, p.Ch, p.Cmd, null, Err);
            if (p.Cmd != (ushort)SwitchCmd.ViChannelAll)
                return Protocol.BuildPacket(p.Addr, p.Ch, p.Cmd);
            if (p.Data.Length > 0)
            {
                Bitmap = p.Data;
                return Protocol.BuildPacket(p.Addr, p.Ch, p.Cmd);
            }
            return Protocol.BuildPacket(p.Addr, p.Ch, p.Cmd, Bitmap);
        }

        public void Dispose()
        {
            _stop = true;
            _listener.Stop();
            _client?.Close();
        }
    }
}
