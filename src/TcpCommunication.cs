/*
 * Opens one TCP link at a time and starts a background reader thread for it. The reader cuts the
 * incoming bytes at LF and gives each finished line to the single waiter that SendAndReceiveAsync
 * registered. The fields client, stream and pending are shared between callers and that thread,
 * and every access to them goes through sync. ConnectTcpAsync must succeed first, or
 * SendAndReceiveAsync throws InvalidOperationException. When the link closes, a waiting call fails
 * with IOException carrying the reason, and ConnectionStatusChanged(false, reason) is raised.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace KST2450_Communication
{
    /// <summary>
    /// MOTiV TCP 링크 (LF 로 끝나는 텍스트 줄).
    /// 받은 바이트는 모두 DataReceived 로 넘긴다 (Main.ParseData → Command.SetResponseData).
    /// SendAndReceiveAsync(.., true) 는 다음 응답 줄을 돌려주는데, 그 줄의 DataReceived 처리가 끝난 뒤에 완료되므로
    /// 같은 줄이 뒤이어 보내는 Command 명령의 응답으로 잘못 들어가지 않는다.
    /// </summary>
    public class TcpCommunication
    {
        private readonly object sync = new object();
        private TcpClient client;
        private NetworkStream stream;
        private TaskCompletionSource<string> pending;   // SendAndReceiveAsync(.., true) 가 기다리는 줄

        public event Action<bool, string> ConnectionStatusChanged;
        public event Action<byte[]> DataReceived;

        public async Task ConnectTcpAsync(string ip, int port, int timeoutMs)
        {
            // An earlier link is closed and reported first; its reader then fails in Close's
            // client check and exits without a second notice.
            DisconnectTcp();
            var c = new TcpClient();
            Task connect = c.ConnectAsync(ip, port);
            // ConnectAsync gets no timeout of its own here, so it races a delay: with timeoutMs
            // 3000 and a host that never answers, TimeoutException is thrown after about 3 s.
            if (await Task.WhenAny(connect, Task.Delay(timeoutMs)) != connect)
            {
                c.Close();
                // Observes the abandoned connect task's fault, so closing the client does not
                // leave an unobserved task exception.
                connect.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                throw new TimeoutException($"{ip}:{port} 연결 시간 초과 ({timeoutMs} ms)");
            }
            try
            {
                await connect;
            }
            catch
            {
                c.Close();
                throw;
            }
            lock (sync)
            {
                client = c;
                stream = c.GetStream();
            }
            // Each reader is handed its own client, so that when it ends Close can tell whether it
            // still belongs to the current link.
            new Thread(() => ReadLoop(c)) { IsBackground = true, Name = "MOTiV RX" }.Start();
            ConnectionStatusChanged?.Invoke(true, $"{ip}:{port} 연결 성공");
        }

        /// <summary>
        /// cmd 에 LF 를 붙여 보낸다. waitResponse 면 다음 줄을 기다려 돌려주고 (시간 초과는 TimeoutException),
        /// 아니면 보내고 바로 빈 문자열을 돌려준다.
        /// </summary>
        public async Task<string> SendAndReceiveAsync(string cmd, int timeoutMs, bool waitResponse)
        {
            var reply = new TaskCompletionSource<string>();
            NetworkStream s;
            lock (sync)
            {
                s = stream;
                if (s == null) throw new InvalidOperationException("MOTiV 미연결");
                // The waiter is registered before the write, so a reply that arrives before
                // WriteAsync returns is not lost; only one waiter is kept, and a later waiting
                // call replaces an earlier one.
                if (waitResponse) pending = reply;
            }
            try
            {
                byte[] data = Encoding.ASCII.GetBytes(cmd + "\n");
                await s.WriteAsync(data, 0, data.Length);
                if (!waitResponse) return string.Empty;
                if (await Task.WhenAny(reply.Task, Task.Delay(timeoutMs)) != reply.Task)
                    throw new TimeoutException($"MOTiV 응답 없음: {cmd}");
                // Awaiting the task again rethrows the IOException that Close sets if the link
                // drops during the wait.
                return await reply.Task;
            }
            finally
            {
                lock (sync)
                {
                    // Clears only its own registration, leaving alone a waiter that a later call
                    // has put in its place.
                    if (pending == reply) pending = null;
                }
            }
        }

        public void DisconnectTcp()
        {
            TcpClient c;
            lock (sync) c = client;
            if (c != null) Close(c, "연결 해제");
        }

        private void ReadLoop(TcpClient c)
        {
            string reason = "장비가 연결을 끊음";
            var line = new StringBuilder();
            try
            {
                NetworkStream s = c.GetStream();
                byte[] buf = new byte[4096];
                int n;
                // Read returns 0 when the device closes its side, which keeps the default reason;
                // closing the client locally makes Read throw, and the exception's message becomes
                // the reason.
                while ((n = s.Read(buf, 0, buf.Length)) > 0)
                {
                    byte[] data = new byte[n];
                    Array.Copy(buf, data, n);
                    // The chunk is raised as read, so it can hold part of a line or several lines.
                    DataReceived?.Invoke(data);

                    // A CR before the LF stays in the buffer and is removed by Trim, so "1.23\r\n"
                    // completes as "1.23".
                    foreach (char ch in Encoding.ASCII.GetString(data))
                    {
                        if (ch != '\n')
                        {
                            line.Append(ch);
                            continue;
                        }
                        TaskCompletionSource<string> p;
                        lock (sync)
                        {
                            p = pending;
                            // Taking and clearing pending under the lock gives each line to at
                            // most one waiter; a line that arrives with no waiter is seen only
                            // through DataReceived.
                            pending = null;
                        }
                        p?.TrySetResult(line.ToString().Trim());
                        line.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                reason = ex.Message;
            }
            Close(c, reason);
        }

        // c 가 아직 현재 링크일 때만 닫고 알린다 (이미 해제됐거나 새 링크로 바뀌었으면 무시)
        private void Close(TcpClient c, string message)
        {
            TaskCompletionSource<string> p;
            lock (sync)
            {
                if (client != c) return;
                client = null;
                // With stream null, any later SendAndReceiveAsync throws InvalidOperationException
                // until a new connect.
                stream = null;
                p = pending;
                pending = null;
            }
            c.Close();
            p?.TrySetException(new IOException(message));
            ConnectionStatusChanged?.Invoke(false, message);
        }
    }
}
