// Stand-in bench: the GPIB meters (3458A, 6517B, 2450) reached through the VISA replacement.
using System;

namespace Bench
{
    public sealed class Meters : IDisposable
    {
        public int Port { get; private set; }

        public Meters(Wiring wiring, int port, int dmmAddress, int ammeterAddress, int smuAddress)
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
