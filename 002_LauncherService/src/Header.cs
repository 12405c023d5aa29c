/*
 * Collects the 4-byte length prefix across partial reads and then decodes it in BitConverter byte
 * order.
 */
using System;

namespace LauncherService
{
    class Header
    {
        private const int _capacity = sizeof(int);
        private byte[] buffer = new byte[_capacity];
        public byte[] Buffer => buffer;
        public int Capacity => _capacity;
        public int Offset { get; set; }

        public bool IsComplete() => Capacity == Offset;

        public int GetBufferSize() => BitConverter.ToInt32(Buffer, 0);
    }
}
