// Stand-in bench: the MOTiV source-measure unit (text lines over TCP).
using System;

namespace Bench
{
    public sealed class Motiv : IDisposable
    {
        public int Port { get; private set; }

        public Motiv(Wiring wiring, int port)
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
