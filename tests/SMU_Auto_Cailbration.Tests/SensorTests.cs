/*
 * Connects a THSensor to one end of a socat pty pair while a bench sensor answers on the other
 * end. It checks that a reply with a bad CRC makes ReadAsync report not ok. Each test gets its own
 * temp directory, pty pair and bench, and Dispose tears them down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace SMU_Auto_Cailbration.Tests
{
    // The T/H meter over a socat pty pair: the reader opens A, the bench answers on B.
    public class SensorTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "thsensor-" + Guid.NewGuid().ToString("N"));
        private readonly Process socat;
        private readonly Bench.Wiring wiring = new Bench.Wiring();
        private readonly Bench.Sensor bench;
        private readonly THSensor sensor = new THSensor();

        public SensorTests()
        {
            Directory.CreateDirectory(dir);
            string a = Path.Combine(dir, "A"), b = Path.Combine(dir, "B");
            socat = MainHarness.PtyPair(a, b);
            bench = new Bench.Sensor(wiring, b);
            bench.Start();
            sensor.Connect(a, 9600);
        }

        public void Dispose()
        {
            // Teardown runs in the reverse order of setup. Socat's exit is awaited before its
            // directory is deleted.
            sensor.Disconnect();
            bench.Dispose();
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(dir, true);
        }

        [Fact]
        public async Task BadCrcGivesNotOk()
        {
            bench.BadCrc = true;
            Assert.False((await sensor.ReadAsync()).ok);
        }
    }
}
