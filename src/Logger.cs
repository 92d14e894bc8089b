using System;

namespace SMU_Auto_Cailbration
{
    /// <summary>
    /// 콘솔 로그 한 줄: "HH:mm:ss.fff [tag] text". 여러 스레드에서 불러도 줄이 섞이지 않는다.
    /// </summary>
    public static class Logger
    {
        private static readonly object sync = new object();

        public static void Line(string tag, string text)
        {
            lock (sync)
            {
                Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{tag}] {text}");
            }
        }

        // 보내기만 한 명령
        public static void Tx(string tag, string cmd, double ms)
        {
            Line(tag, $"TX \"{cmd}\"  ({ms:F1} ms)");
        }

        // 명령과 응답 한 쌍
        public static void Io(string tag, string cmd, string resp, double ms)
        {
            Line(tag, $"TX \"{cmd}\"  ->  RX \"{resp}\"  ({ms:F1} ms)");
        }
    }
}
