// Stand-in bench: the loopback TCP line server that the MOTiV and GPIB stand-ins share (one reply line per line).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Bench
{
    public abstract class LineServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public int Port { get; private set; }

        protected LineServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>The reply line to one received line.</summary>
        protected abstract string Answer(string line);

        public void Start()
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = GetType().Name + " accept" }.Start();
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient c = listener.AcceptTcpClient();
                    lock (clients) clients.Add(c);
                    new Thread(() => Serve(c)) { IsBackground = true, Name = GetType().Name + " client" }.Start();
                }
            }
            catch (Exception) { }   // Dispose로 리스너가 닫힘
        }

        private void Serve(TcpClient c)
        {
            try
            {
                var reader = new StreamReader(c.GetStream(), Encoding.ASCII);
                var writer = new StreamWriter(c.GetStream(), Encoding.ASCII) { NewLine = "\n", AutoFlush = true };
                string line;
                while ((line = reader.ReadLine()) != null)
                    writer.WriteLine(Answer(line));
            }
            catch (Exception) { }   // 연결 끊김
            c.Close();
            lock (clients) clients.Remove(c);
        }

        public void Dispose()
        {
            listener.Stop();
            lock (clients)
            {
                foreach (TcpClient c in clients) c.Close();
            }
        }
    }
}
