// Replaces the BestHTTP asset's BufferPool (namespace BestHTTP.PlatformSupport.Memory): the
// fragment buffers of streamed responses; a released buffer is handed out again.
using System.Collections.Concurrent;

namespace BestHTTP.PlatformSupport.Memory
{
    public static class BufferPool
    {
        private static readonly ConcurrentBag<byte[]> free = new ConcurrentBag<byte[]>();

        internal static byte[] Get(int size)
        {
            if (free.TryTake(out var buffer) && buffer.Length == size)
                return buffer;
            return new byte[size];
        }

        public static void Release(byte[] buffer)
        {
            if (buffer != null && free.Count < 64)
                free.Add(buffer);
        }
    }
}
