using System;
using System.IO;
using System.Linq;
using LauncherService;
using Xunit;

namespace Security.Tests
{
    public class ServiceFramingTests
    {
        /// <summary>A stream that hands out at most a few bytes per read, as a slow network does.</summary>
        private class TrickleStream : MemoryStream
        {
            public TrickleStream(byte[] data) : base(data) { }
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 3000));
        }

        /// <summary>Reads one message the way DiscoveryService.ListenForCommands does.</summary>
        internal static byte[] ReadMessage(Stream stream)
        {
            var header = new Header();
            while (!header.IsComplete())
            {
                header.Offset += stream.Read(header.Buffer, header.Offset, header.Capacity - header.Offset);
            }
            var body = new PacketBody(header.GetBufferSize());
            while (!body.IsComplete())
            {
                int maxReadSize = body.MaxReadSize();
                int count = stream.Read(body.Buffer, body.Offset, maxReadSize);
                if (count == 0) break;
                body.Offset += count;
            }
            Assert.True(body.IsComplete());
            return body.Buffer.Take(header.GetBufferSize()).ToArray();
        }

        [Theory]
        [InlineData(10)]
        [InlineData(200000)]
        public void MessageArrivingInPiecesIsRebuiltWhole(int payloadSize)
        {
            byte[] payload = Enumerable.Range(0, payloadSize).Select(i => (byte)(i * 7)).ToArray();
            byte[] framed = BitConverter.GetBytes(payloadSize + 4)
                .Concat(BitConverter.GetBytes(2))
                .Concat(payload).ToArray();

            byte[] message = ReadMessage(new TrickleStream(framed));

            Assert.Equal(2, BitConverter.ToInt32(message, 0));
            Assert.Equal(payload, message.Skip(4).ToArray());
        }
    }
}
