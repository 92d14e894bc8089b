// Stand-in bench: the switching board (relay bitmap over TCP frames).
using System;

namespace Bench
{
    public sealed class Board : IDisposable
    {
        public int Port { get; private set; }

        public Board(int port)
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
