// Stand-in bench: the serial temperature/humidity meter (Modbus RTU on a pty).
using System;

namespace Bench
{
    public sealed class Sensor : IDisposable
    {


        public Sensor(Wiring wiring, string ptyPath)
        {
        }

        public void Start()
        {
        }

        public void Dispose()
        {
        }
    }
}
