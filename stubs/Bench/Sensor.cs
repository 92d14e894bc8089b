// Stand-in bench: the serial temperature/humidity meter (Modbus RTU on a pty).
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace Bench
{
    /// <summary>
    /// Slave 1 on the bench end of a socat pty pair: answers function 0x04 (read input registers)
    /// with register 1 = Temperature ×10 and register 2 = Humidity ×10 (signed 16-bit), CRC-16/Modbus.
    /// </summary>
    public sealed class Sensor : IDisposable
    {
        private readonly Wiring wiring;
        private readonly SerialPort port;
        private Thread thread;
        private volatile bool running;

        /// <summary>When set, replies carry a wrong CRC.</summary>
        public bool BadCrc { get; set; }

        public Sensor(Wiring wiring, string ptyPath)
        {
            this.wiring = wiring;
            port = new SerialPort(ptyPath, 9600) { ReadTimeout = 100 };
        }

        public void Start()
        {
            port.Open();
            running = true;
            thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        public void Dispose()
        {
            running = false;
            thread?.Join();
            port.Close();
        }

        private void Run()
        {
            var buf = new List<byte>();
            while (running)
            {
                try
                {
                    buf.Add((byte)port.ReadByte());
                }
                catch (TimeoutException)
                {
                    continue;
                }
                // A request is 8 bytes: addr func startHi startLo countHi countLo crcLo crcHi.
                if (buf.Count < 8) continue;
                byte[] req = buf.ToArray();
                ushort crc = Crc(req, 6);
                if (req[0] != 1 || req[1] != 4 || req[6] != (byte)crc || req[7] != (byte)(crc >> 8))
                {
                    buf.RemoveAt(0);
                    continue;
                }
                buf.Clear();
                int start = req[2] << 8 | req[3], count = req[4] << 8 | req[5];
                byte[] reply = Reply(start, count);
                port.Write(reply, 0, reply.Length);
            }
        }

        private byte[] Reply(int start, int count)
        {
            var r = new byte[3 + 2 * count + 2];
            r[0] = 1;
            r[1] = 4;
            r[2] = (byte)(2 * count);
            lock (wiring.Sync)
            {
                for (int i = 0; i < count; i++)
                {
                    double v = start + i == 1 ? wiring.Temperature : start + i == 2 ? wiring.Humidity : 0;
                    short s = (short)Math.Round(v * 10);
                    r[3 + 2 * i] = (byte)(s >> 8);
                    r[4 + 2 * i] = (byte)s;
                }
            }
            ushort crc = Crc(r, r.Length - 2);
            if (BadCrc) crc ^= 0xFFFF;
            r[r.Length - 2] = (byte)crc;
            r[r.Length - 1] = (byte)(crc >> 8);
            return r;
        }

        // CRC-16/Modbus: init 0xFFFF, reflected polynomial 0xA001, low byte sent first.
        private static ushort Crc(byte[] b, int n)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < n; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }
    }
}
