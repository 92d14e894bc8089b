/*
 * Checks the switch-board protocol in three ways. First, a frame sent to a loopback Board must
 * parse back through StreamParser, both whole and after junk bytes in small chunks. Second, the
 * sender and session must recover from a refused connect, a local disconnect and a board-side
 * close. Third, a session waiting for a reply must skip an alarm packet that arrives first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Bench;
using SMU_Auto_Cailbration.Switching;
using Xunit;

namespace SMU_Auto_Cailbration.Tests
{
    public class SwitchingTests
    {
        /// <summary>
        /// These four switch functions are enabled together, and a board's bitmap must equal
        /// Protocol.ChannelBitmap of this list.
        /// </summary>
        private static readonly SwitchFunc[] Plan = { SwitchFunc.DMM_2450_COM, SwitchFunc.FL_V_COM, SwitchFunc.DMM_2450_LED, SwitchFunc.R15_LED };

        [Fact]
        public void PacketFromCmdComesBackThroughStreamParser()
        {
            byte[] frame;
            using (var board = new Board(0))
            {
                board.Start();
                var tx = new TcpSender("127.0.0.1", board.Port).Connect();
                // SendFrame returns the bytes it sent, which are kept to compare with the parser's
                // Raw. The packet carries address 1 and channel 2, and the frame carries 3, 4 and
                // bypass 5.
                frame = tx.SendFrame(Cmd.SetViChannelAll(Plan, 0x01, 0x02), 0x03, 0x04, 0x05);
                tx.Close();
            }
            // 가짜 0x02 시작과 잘린 STX2 뒤에 프레임이 5바이트씩 나뉘어 옴
            var garbage = new byte[] { 0x13, 0x02, 0, 0, 0, 0, 0, 0, 0, 0, 0xAA, 0x55 };
            // The parser must find the frame after the junk and carry partial data from one Feed
            // call to the next.
            foreach (var (bytes, chunk) in new[] { (frame, frame.Length), (garbage.Concat(frame).ToArray(), 5) })
            {
                var parser = new StreamParser();
                var got = new List<ParsedFrame>();
                for (int i = 0; i < bytes.Length; i += chunk)
                    got.AddRange(parser.Feed(bytes.Skip(i).Take(chunk).ToArray()));

                var f = Assert.Single(got);
                var p = Assert.Single(f.Packets);
                Assert.True(f.Crc2Ok && p.CrcOk);
                Assert.Equal(new byte[] { 3, 4, 5, 1, 2, 0 }, new[] { f.Addr2, f.Ch2, f.Bypass, p.Addr, p.Ch, p.Err });
                Assert.Equal((ushort)SwitchCmd.ViChannelAll, p.Cmd);
                Assert.Equal(Protocol.ChannelBitmap(Plan), p.Data);
                Assert.Equal(frame, f.Raw);
            }
        }

        [Fact]
        public async Task MoveWorksAfterDisconnectAndReconnect()
        {
            // A refused connect leaves the sender able to try again once the board is up.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var tx = new TcpSender("127.0.0.1", port);
            Assert.ThrowsAny<SocketException>(() => tx.Connect());
            using (var board = new Board(port))
            {
                board.Start();
                tx.Connect().Close();
            }

            var session = new ConnectionSession();
            var sw = new SwitchController(session);
            int downs = 0;
            // StatusChanged passes false whenever the session goes down, so counting those events
            // shows how many down events one Disconnect produces.
            session.StatusChanged += (up, _) => { if (!up) downs++; };
            using (var board = new Board(0))
            {
                board.Start();
                session.Connect("127.0.0.1", board.Port);
                session.Disconnect();
                Assert.Equal(1, downs); // 수신 스레드가 Disconnect 를 다시 부르지 않음
                session.Connect("127.0.0.1", board.Port);
                await sw.EnableAllAsync(Plan);
                Assert.Equal(Protocol.ChannelBitmap(Plan), board.Bitmap);
            }
            // 보드 쪽에서 끊긴 것도 곧바로 알아채고, 다시 연결하면 움직입니다.
            for (int i = 0; i < 25 && session.IsConnected; i++) await Task.Delay(20);
            Assert.False(session.IsConnected);
            using (var board = new Board(0))
            {
                board.Start();
                session.Connect("127.0.0.1", board.Port);
                await sw.EnableAllAsync(Plan);
                session.Disconnect();
                Assert.Equal(Protocol.ChannelBitmap(Plan), board.Bitmap);
            }
        }

        [Fact]
        public async Task AnAlarmAheadOfTheReplyIsNotTakenForIt()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var session = new ConnectionSession();
            session.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            using (var board = listener.AcceptTcpClient())
            {
                // The request is sent before anything is read, and the loop reads until a whole
                // frame has been parsed from it.
                var reply = session.SendAndReceiveAsync(Cmd.GetViChannelAll(0, 0), 0, 0);
                var parser = new StreamParser();
                var buf = new byte[256];
                while (parser.Feed(buf, board.GetStream().Read(buf, 0, buf.Length)).Count == 0) { }
                // An alarm packet is written first and the ViChannelAll reply second, each in its
                // own frame, so the awaited reply must be the second one.
                foreach (ushort cmd in new[] { (ushort)SwitchCmd.Alarm, (ushort)SwitchCmd.ViChannelAll })
                {
                    var frame = Protocol.BuildFrame(0, 0, new[] { Protocol.BuildPacket(0, 0, cmd, new byte[] { 1 }) }, 0);
                    board.GetStream().Write(frame, 0, frame.Length);
                }
                Assert.Equal((ushort)SwitchCmd.ViChannelAll, Assert.Single((await reply).Packets).Cmd);
            }
            session.Disconnect();
            listener.Stop();
        }
    }
}
