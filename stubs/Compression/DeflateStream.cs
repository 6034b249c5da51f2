// Stand-in for Unity.IO.Compression (DeflateStream, CompressionMode): see README.md. Hands on to System.IO.Compression.
using System.IO;

namespace Unity.IO.Compression
{
    /// <summary>Values as System.IO.Compression.CompressionMode's, so a cast carries one over.</summary>
    public enum CompressionMode
    {
        Decompress = 0,
        Compress = 1
    }

    /// <summary>Raw deflate data (no zlib or gzip header), read or written through System.IO.Compression.DeflateStream.</summary>
    public class DeflateStream : System.IO.Compression.DeflateStream
    {
        public DeflateStream(Stream stream, CompressionMode mode) : this(stream, mode, false)
        {
        }

        public DeflateStream(Stream stream, CompressionMode mode, bool leaveOpen)
            : base(stream, (System.IO.Compression.CompressionMode)mode, leaveOpen)
        {
        }
    }
}
