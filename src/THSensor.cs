using System;
using System.IO.Ports;
using System.Threading.Tasks;

namespace SMU_Auto_Cailbration
{
    /// <summary>
    /// RS-485 온습도계 — Modbus RTU, slave 1, function 0x04 (read input registers):
    /// register 1 = 온도 ×10 ℃, register 2 = 습도 ×10 %RH (signed 16-bit), CRC-16/Modbus.
    /// </summary>
    public class THSensor
    {
        private SerialPort port;
        private readonly object sync = new object();

        // 연결 / 해제 시 (true/false, 메시지)
        public event Action<bool, string> ConnectionStatusChanged;

        // 포트를 열지 못하면 예외를 그대로 던짐
        public void Connect(string portName, int baudRate)
        {
            Disconnect();
            var p = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One) { ReadTimeout = 1000, WriteTimeout = 1000 };
            p.Open();
            lock (sync) port = p;
            ConnectionStatusChanged?.Invoke(true, $"{portName} {baudRate}bps 연결됨");
        }

        public void Disconnect()
        {
            SerialPort p;
            lock (sync)
            {
                p = port;
                port = null;
            }
            if (p == null) return;
            p.Close();
            ConnectionStatusChanged?.Invoke(false, $"{p.PortName} 연결 해제");
        }

        // 타임아웃 / 짧은 응답 / CRC 오류 → ok = false (예외 없음)
        public Task<(bool ok, double temp, double hum)> ReadAsync()
        {
            return Task.Run(() =>
            {
                lock (sync)
                {
                    try
                    {
                        // 요청: 01 04 00 01 00 02 CRC_lo CRC_hi (register 1부터 2개)
                        var req = new byte[] { 0x01, 0x04, 0x00, 0x01, 0x00, 0x02, 0, 0 };
                        ushort rc = Crc16(req, 6);
                        req[6] = (byte)rc;
                        req[7] = (byte)(rc >> 8);
                        port.DiscardInBuffer();
                        port.Write(req, 0, req.Length);

                        // 응답: 01 04 04 T_hi T_lo H_hi H_lo CRC_lo CRC_hi
                        var resp = new byte[9];
                        for (int n = 0; n < resp.Length; )
                            n += port.Read(resp, n, resp.Length - n);
                        ushort crc = Crc16(resp, 7);
                        if (resp[0] != 0x01 || resp[1] != 0x04 || resp[2] != 4
                            || resp[7] != (byte)crc || resp[8] != (byte)(crc >> 8))
                            return (false, 0.0, 0.0);

                        short t = (short)(resp[3] << 8 | resp[4]);
                        short h = (short)(resp[5] << 8 | resp[6]);
                        return (true, t / 10.0, h / 10.0);
                    }
                    catch (Exception)
                    {
                        // 미연결(port null), 타임아웃, 포트 오류
                        return (false, 0.0, 0.0);
                    }
                }
            });
        }

        // CRC-16/Modbus (poly 0xA001 reflected, init 0xFFFF, 하위 바이트 먼저 전송)
        private static ushort Crc16(byte[] buf, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= buf[i];
                for (int b = 0; b < 8; b++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }
    }
}
