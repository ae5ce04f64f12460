/*
 * Builds SWF byte streams for the tests out of a byte list with a bit cursor. UB and SB pack bits
 * most significant first into the last byte, while the byte writers realign first and store
 * integers little-endian. Tag wraps another writer's bytes in a short or long record header, and
 * Square, SolidShape and Image put together shape and bitmap tags from these pieces. File puts the
 * header and stage rectangle in front and can zlib-compress the body. Each writing method returns
 * the writer, so calls chain.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Echoes.Tests
{
    /// <summary>Writes SWF bytes for tests: MSB-first bit fields, little-endian integers, tag headers.</summary>
    class SwfWriter
    {
        readonly List<byte> bytes = new List<byte>();
        /// <summary>
        /// 8 means the last byte is full, so the next bit opens a new byte; Align sets it to leave
        /// the rest of a partial byte zero.
        /// </summary>
        int bitsUsed = 8;

        public SwfWriter UB(long value, int bits)
        {
            for (int i = bits - 1; i >= 0; i--)
            {
                if (bitsUsed == 8) { bytes.Add(0); bitsUsed = 0; }
                // On a fresh writer UB(5, 3) adds a 0 byte and sets 0x80 and 0x20, giving 0xA0.
                if (((value >> i) & 1) != 0) bytes[bytes.Count - 1] |= (byte)(0x80 >> bitsUsed);
                bitsUsed++;
            }
            return this;
        }

        /// <summary>
        /// Masks to two's complement in the given width: SB(-1, 4) writes the bits 1111.
        /// </summary>
        public SwfWriter SB(long value, int bits) { return UB(value & ((1L << bits) - 1), bits); }
        public SwfWriter Align() { bitsUsed = 8; return this; }
        public SwfWriter U8(int v) { Align(); bytes.Add((byte)v); return this; }
        public SwfWriter U16(int v) { return U8(v & 0xFF).U8(v >> 8); }
        public SwfWriter U32(long v) { return U16((int)(v & 0xFFFF)).U16((int)(v >> 16)); }
        public SwfWriter Bytes(byte[] b) { Align(); bytes.AddRange(b); return this; }
        public SwfWriter RGB(int r, int g, int b) { return U8(r).U8(g).U8(b); }

        public SwfWriter Rect(int xmin, int xmax, int ymin, int ymax)
        {
            // All four values use 15 bits, which holds up to 16383, enough for 11000; 5 + 60 bits
            // pad out to 9 bytes.
            return UB(15, 5).SB(xmin, 15).SB(xmax, 15).SB(ymin, 15).SB(ymax, 15).Align();
        }

        /// <summary>A MATRIX with only a translation.</summary>
        public SwfWriter Translate(int x, int y)
        {
            // No scale, no rotation, and 16 bits each for the x and y translation.
            return UB(0, 1).UB(0, 1).UB(16, 5).SB(x, 16).SB(y, 16).Align();
        }

        public SwfWriter Tag(int code, SwfWriter body)
        {
            byte[] b = body.ToArray();
            // Bodies under 63 bytes put the length in the low 6 bits: code 2 with 40 bytes is
            // 0x00A8, written A8 00. Longer ones write 0x3F there and a 32-bit length after.
            if (b.Length < 63) U16(code << 6 | b.Length);
            else U16(code << 6 | 0x3F).U32(b.Length);
            return Bytes(b);
        }

        /// <summary>Shape records of a closed axis-aligned square with the given fill style 1; no MoveTo when moveTo is false.</summary>
        public SwfWriter Square(int x, int y, int size, int fill = 1, int fillBits = 1, bool moveTo = true)
        {
            // A style change record whose flags only set fill style 1, with a move when moveTo is
            // true.
            UB(0, 1).UB(0, 1).UB(0, 1).UB(1, 1).UB(0, 1).UB(moveTo ? 1 : 0, 1);
            if (moveTo) UB(16, 5).SB(x, 16).SB(y, 16);
            UB(fill, fillBits);
            // Four straight edges of 16-bit deltas (14 + 2): right, down, left and up, back to the
            // start.
            foreach (var (vert, d) in new[] { (false, size), (true, size), (false, -size), (true, -size) })
                UB(1, 1).UB(1, 1).UB(14, 4).UB(0, 1).UB(vert ? 1 : 0, 1).SB(d, 16);
            return this;
        }

        /// <summary>DefineShape with one solid fill.</summary>
        public SwfWriter SolidShape(int id, int r, int g, int b, int size)
        {
            // Bounds, one solid fill, no line styles, 1 fill bit and 0 line bits, the square, then
            // six zero bits as the end record.
            var body = new SwfWriter().U16(id).Rect(0, size, 0, size).U8(1).U8(0).RGB(r, g, b).U8(0).UB(1, 4).UB(0, 4).Square(0, 0, size).UB(0, 6);
            return Tag(2, body);
        }

        /// <summary>DefineBitsLossless2 (format 5): premultiplied ARGB pixels, zlib-compressed.</summary>
        public SwfWriter Image(int id, int width, int height, byte[] argb)
        {
            // Format 5 is 32-bit pixels; the pixel data follows width and height compressed.
            return Tag(36, new SwfWriter().U16(id).U8(5).U16(width).U16(height).Bytes(Zlib(argb)));
        }

        static byte[] Zlib(byte[] data)
        {
            var z = new MemoryStream();
            // The zlib stream is disposed before ToArray, so all compressed output is in the
            // MemoryStream.
            using (var zs = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Optimal)) zs.Write(data, 0, data.Length);
            return z.ToArray();
        }

        public byte[] ToArray() { return bytes.ToArray(); }

        /// <summary>The whole file: header, 11000x8000 twip stage at 24 fps, then the tags.</summary>
        public static MemoryStream File(SwfWriter tags, int frames, char signature = 'F', int version = 8)
        {
            // 0x1800 is 24.0 frames per second in 8.8 fixed point.
            byte[] body = new SwfWriter().Rect(0, 11000, 0, 8000).U16(0x1800).U16(frames).Bytes(tags.ToArray()).ToArray();
            // The file length counts the 8-byte header and the uncompressed body, since it is
            // taken before the body is compressed.
            var head = new SwfWriter().Bytes(Encoding.ASCII.GetBytes(signature + "WS")).U8(version).U32(body.Length + 8);
            if (signature == 'C') body = Zlib(body);
            return new MemoryStream(head.Bytes(body).ToArray());
        }
    }
}
