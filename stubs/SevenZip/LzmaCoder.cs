// Stands in for the 7-Zip LZMA SDK coders (SevenZip.Compression.LZMA Encoder/Decoder), handing on to SharpCompress's LzmaStream.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip
{
    public interface ICodeProgress
    {
        void SetProgress(long inSize, long outSize);
    }
}

namespace SevenZip.Compression.LZMA
{
    public class Encoder
    {
        private readonly LzmaEncoderProperties mProperties = LzmaEncoderProperties.Default;

        /// <summary>Writes the 5 property bytes (lc/lp/pb and dictionary size) the decoder needs.</summary>
        public void WriteCoderProperties(Stream outStream)
        {
            byte[] properties;
            using (var probe = new LzmaStream(mProperties, false, new MemoryStream()))
            {
                properties = probe.Properties;
            }
            outStream.Write(properties, 0, properties.Length);
        }

        /// <summary>Compresses inStream from its position (inSize bytes, or to its end when negative) into outStream, without an end marker.</summary>
        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
        {
            using (var lzma = new LzmaStream(mProperties, false, new KeepOpenStream(outStream)))
            {
                StreamPump.Copy(inStream, lzma, inSize, progress == null ? null : read => progress.SetProgress(read, -1));
            }
        }
    }

    public class Decoder
    {
        private byte[] mProperties;

        /// <summary>Takes the 5 property bytes written by the encoder.</summary>
        public void SetDecoderProperties(byte[] properties)
        {
            if (properties == null || properties.Length < 5)
            {
                throw new ArgumentException("LZMA properties must be 5 bytes");
            }
            mProperties = (byte[])properties.Clone();
        }

        /// <summary>Decompresses outSize bytes from inStream (at most inSize compressed bytes when not negative) into outStream.</summary>
        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
        {
            Stream source = new BoundedReadStream(inStream, inSize >= 0 ? inSize : long.MaxValue);
            using (var lzma = new LzmaStream(mProperties, source, -1, outSize))
            {
                long written = StreamPump.Copy(lzma, outStream, outSize, progress == null ? null : done => progress.SetProgress(-1, done));
                if (outSize >= 0 && written < outSize)
                {
                    throw new EndOfStreamException("LZMA data ended after " + written + " of " + outSize + " bytes");
                }
            }
            // Leaves the input just past the inSize compressed bytes.
            if (inSize >= 0)
            {
                source.CopyTo(Stream.Null);
            }
        }
    }

    internal static class StreamPump
    {
        /// <summary>Copies 'limit' bytes (all, when negative) or until 'from' ends; tells 'counted' the running total. Returns the total.</summary>
        public static long Copy(Stream from, Stream to, long limit, Action<long> counted)
        {
            byte[] buffer = new byte[64 * 1024];
            long total = 0;
            while (limit < 0 || total < limit)
            {
                int want = limit < 0 ? buffer.Length : (int)Math.Min(buffer.Length, limit - total);
                int n = from.Read(buffer, 0, want);
                if (n <= 0)
                {
                    break;
                }
                to.Write(buffer, 0, n);
                total += n;
                if (counted != null)
                {
                    counted(total);
                }
            }
            return total;
        }
    }

    /// <summary>Passes writes through and leaves the inner stream open when disposed.</summary>
    internal class KeepOpenStream : Stream
    {
        private readonly Stream mInner;

        public KeepOpenStream(Stream inner)
        {
            mInner = inner;
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() => mInner.Flush();
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => mInner.Write(buffer, offset, count);
    }

    /// <summary>Reads at most a given number of bytes from the inner stream and leaves it open when disposed.</summary>
    internal class BoundedReadStream : Stream
    {
        private readonly Stream mInner;
        private long mRemaining;

        public BoundedReadStream(Stream inner, long limit)
        {
            mInner = inner;
            mRemaining = limit;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (mRemaining <= 0)
            {
                return 0;
            }
            int n = mInner.Read(buffer, offset, (int)Math.Min(count, mRemaining));
            mRemaining -= n;
            return n;
        }
    }
}
