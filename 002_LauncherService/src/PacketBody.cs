/*
 * Receives a body of known size in pieces. The buffer starts at no more than InitialChunkSize
 * bytes and grows only as data arrives, so a large declared size is not allocated up front.
 */
using System;

namespace LauncherService
{
    class PacketBody
    {
        private const int InitialChunkSize = 81920;

        private byte[] _buffer;

        private readonly int _size;

        public byte[] Buffer { get => _buffer; }

        public int Offset { get; set; }

        public PacketBody(int size)
        {
            if (size < 0)
                throw new ArgumentOutOfRangeException(nameof(size));
            _size = size;
            _buffer = new byte[Math.Min(size, InitialChunkSize)];
        }

        public bool IsComplete() => _size == Offset;

        public int MaxReadSize()
        {
            if (Offset == _buffer.Length && Offset < _size)
            {
                // Doubling is capped at the size; for example, 200000 grows from 81920 to 163840
                // and then to 200000.
                var newLength = (int)Math.Min((long)_size, Math.Max(1L, (long)_buffer.Length * 2));
                Array.Resize(ref _buffer, newLength);
            }
            return _buffer.Length - Offset;
        }
    }
}
