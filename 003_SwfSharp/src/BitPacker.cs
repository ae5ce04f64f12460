using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;

namespace SwfSharp
{
    /// <summary>
    /// Abstract the file parsing of the swf content. This means we can seamlessly convert between endian's and decode floats etc.
    /// </summary>
    internal class BitPacker
    {
        private BinaryReader m_reader;      //Binary Stream Reader
        private byte m_currByte;            //The last byte read from the stream
        /// <summary>
        /// Bits are taken from m_currByte most significant first; this counts the low bits not yet
        /// consumed and is always between 0 and 8.
        /// </summary>
        private int m_bitsLeft;             //How many bits of @c m_currByte are left unpacked.
        /// <summary>
        /// Scratch space shared by every fixed-size read, so one value must be converted before the
        /// next read overwrites it.
        /// </summary>
        private Byte[] m_buffer = new byte[8];//Temp buffer for reading the bytes

        /// <summary>
        /// Create a new BitpPacker that reads from the stream
        /// </summary>
        /// <param name="stream"></param>
        public BitPacker(Stream stream)
        {
            m_reader = new BinaryReader(stream);
        }

        /// <summary>
        /// Read count bytes from the stream
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public byte[] ReadBytes(int count)
        {
            // Any partly consumed byte is dropped, so the bytes start at the next whole byte of
            // the stream. BinaryReader.ReadBytes returns fewer than count bytes at the end of the
            // stream.
            ByteAlign();
            return m_reader.ReadBytes(count);
        }

        /// <summary>
        /// Discard the state of any packed bits, and ensure that the next read will be byte-aligned from the stream.
        /// </summary>
        public void ByteAlign()
        {
            // Clearing the counter is enough. With zero bits left, ReadPacked masks the old
            // m_currByte to 0 and fetches a fresh byte, and the stream is already past the partial
            // byte.
            m_bitsLeft = 0;
        }
        /// <summary>
        /// Get or set the stream position. All variations of read will call byte Align, since it is not possible to know
        /// that you have correctly jumped to a byte aligned position otherwise.
        /// </summary>
        public long Position { get { return m_reader.BaseStream.Position; } set { m_reader.BaseStream.Position = value; m_bitsLeft = 0; } }

        #region Read All Byte Aligned Types
        /// <summary>
        /// Byte align and read an Int64. This function will use the endian-ness of the architecture.
        /// </summary>
        /// <param name="value"></param>
        public void Read(out Int64 value)
        {
            ByteAlign();
            // ReadExactly throws EndOfStreamException if fewer bytes remain. The stream is
            // little-endian, so the bytes are reversed only on a big-endian host.
            m_reader.BaseStream.ReadExactly(m_buffer,0,8);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(m_buffer);
            value = BitConverter.ToInt64(m_buffer, 0);
        }
        /// <summary>
        /// Byte align and read an Int32. This function will use the endian-ness of the architecture.
        /// </summary>
        /// <param name="value"></param>
        public void Read(out Int32 value)
        {
            ByteAlign();
            m_reader.BaseStream.ReadExactly(m_buffer, 0, 4);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(m_buffer);
                // Reversing the whole 8-byte buffer moves the 4 bytes read at 0..3 to 7..4, so the
                // value now starts at index 4.
                value = BitConverter.ToInt32(m_buffer, 4); //Get the upper 4 bytes
            }
            else
                value = BitConverter.ToInt32(m_buffer, 0);
        }
        /// <summary>
        /// Byte align and read an Int16. This function will use the endian-ness of the architecture.
        /// </summary>
        /// <param name="value"></param>
        public void Read(out Int16 value)
        {
            ByteAlign();
            m_reader.BaseStream.ReadExactly(m_buffer, 0, 2);
            
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(m_buffer);
                // The 2 bytes read at 0..1 land at 7..6 after the 8-byte reverse, so the value
                // starts at index 6.
                value = BitConverter.ToInt16(m_buffer, 6); //Get the upper 2 bytes
            }
            else
                value = BitConverter.ToInt16(m_buffer, 0);
        }
        /// <summary>
        /// Byte align and read an Int8. This function will use the endian-ness of the architecture.
        /// </summary>
        /// <param name="value"></param>
        public void Read(out SByte value)
        {
            ByteAlign();
            value = m_reader.ReadSByte();
        }
        /// <summary>
        /// Byte align and read an UInt64. This function will use the endian-ness of the architecture.
        /// </summary>
        /// <param name="value"></param>
        public void Read(out UInt64 value)
        {
            ByteAlign();
            m_reader.BaseStream.ReadExactly(m_buffer, 0, 8);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(m_buffer);
            value = BitConverter.ToUInt64(m_buffer, 0);
        }
        /// <summary>
        /// Byte align and read an UInt32. This function will use the endian-ness of the architecture.
        /// </summary>
        /// <param name="value"></param>
        public void Read(out UInt32 value)
        {
            ByteAlign();
            m_reader.BaseStream.ReadExactly(m_buffer, 0, 4);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(m_buffer);
                value = BitConverter.ToUInt32(m_buffer, 4);  //Get the upper 4 bytes
            }
            else
                value = BitConverter.ToUInt32(m_buffer, 0);
        }
        /// <summary>
        /// Byte align and read an UInt16. This function will use the endian-ness of the architecture.
        /// </summary>
        /// <param name="value"></param>
        public void Read(out UInt16 value)
        {
            ByteAlign();
            m_reader.BaseStream.ReadExactly(m_buffer, 0, 2);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(m_buffer);
                value = BitConverter.ToUInt16(m_buffer, 6); //Get the upper 2 bytes
            }
            else
                value = BitConverter.ToUInt16(m_buffer, 0);
        }
        /// <summary>
        /// Byte align and read an UInt8. This function will use the endian-ness of the architecture.
        /// </summary>
        /// <param name="value"></param>
        public void Read(out Byte value)
        {
            ByteAlign();
            value = m_reader.ReadByte();
        }
        //I dont know if this needs to support writing back to packedbits or not.
        public void ReadFloat16(out float value)
        {
            ByteAlign();
            throw new NotImplementedException();
        }
        /// <summary>
        /// Byte align and read a Single-Precision Floating Point value. This function will use the endian-ness of the architecture.
        /// </summary>
        /// <param name="value"></param>
        public void ReadFloat(out float value)
        {
            ByteAlign();
            m_reader.BaseStream.ReadExactly(m_buffer, 0, 4);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(m_buffer);
                value = BitConverter.ToSingle(m_buffer, 4);
            }
            else
                value = BitConverter.ToSingle(m_buffer, 0);
        }
        /// <summary>
        /// Byte align and read a Double-Precision Floating Point value. This function will use the endian-ness of the architecture.
        /// </summary>
        /// <param name="value"></param>
        public void ReadDouble(out double value)
        {
            ByteAlign();
            m_reader.BaseStream.ReadExactly(m_buffer, 0, 8);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(m_buffer);
                value = BitConverter.ToDouble(m_buffer, 0);
            }
            else  //Doubles just get returned as is.
                value = BitConverter.ToDouble(m_buffer, 0);
        }
        /// <summary>
        /// Byte align and read 32-bit Fixed Point value. This function will use the endian-ness of the architecture.
        /// </summary>
        /// <param name="value"></param>
        public void ReadFixedPoint32(out float value)
        {
            int result;
            Read(out result);
            // This is 16.16 fixed point. For example, 0x00018000 = 98304, and 98304 / 65536 = 1.5.
            value = ((float)result) / 0x10000; //Shift the binary point 16 bits to the left and convert to float
        }
        /// <summary>
        /// Byte align and read a 16-bit Fixed Point value. This function will use the endian-ness of the architecture.
        /// </summary>
        /// <param name="value"></param>
        public void ReadFixedPoint16(out float value)
        {
            Int16 result;
            Read(out result);
            // This is 8.8 fixed point. For example, 0x0180 = 384, and 384 / 256 = 1.5.
            value = ((float)result)/0x100; //Shift the binary point 8 bits to the left and convert to float
        }
        #endregion
        #region All Packed Bit Readers
        /// <summary>
        /// Read an Int64 using @c bits of space from the packed bits of this stream. The value will be sign extended from 
        /// bits-1 to 63 such that if the number has the first bit set it will be treated as a negative number and all the
        /// upper bits set to 1.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bits"></param>
        public void ReadPacked(out Int64 value, int bits)
        {
            UInt64 parsedValue;

            ReadPacked(out parsedValue, bits);
            // Bit bits-1 is the sign bit. For example, with bits = 5 and raw 0b10110 (22): 22 |
            // (-1 << 5) = 22 | -32 = -10.
            if ((parsedValue >> (bits - 1)) == 0)//Positive value
                value = (Int64)parsedValue;
            else
                value = (((Int64)parsedValue) | ((-1L) << bits)); //Sign extend the bit value
        }
        /// <summary>
        /// Read an Int32 using @c bits of space from the packed bits of this stream. The value will be sign extended from 
        /// bits-1 to 31 such that if the number has the first bit set it will be treated as a negative number and all the
        /// upper bits set to 1.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bits"></param>
        public void ReadPacked(out Int32 value, int bits)
        {
            UInt64 parsedValue;

            ReadPacked(out parsedValue, bits);
            if ((parsedValue >> (bits - 1)) == 0)//Positive value
                value = (Int32)parsedValue;
            else
                value = (Int32)(parsedValue | (UInt32)((-1) << bits)); //Sign extend the bit value
        }
        /// <summary>
        /// Read an Int16 using @c bits of space from the packed bits of this stream. The value will be sign extended from 
        /// bits-1 to 15 such that if the number has the first bit set it will be treated as a negative number and all the
        /// upper bits set to 1.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bits"></param>
        public void ReadPacked(out Int16 value, int bits)
        {
            UInt64 parsedValue;

            ReadPacked(out parsedValue, bits);
            if ((parsedValue >> (bits - 1)) == 0)//Positive value
                value = (Int16)parsedValue;
            else
                value = (Int16)(parsedValue | (UInt16)((-1) << bits)); //Sign extend the bit value
        }
        /// <summary>
        /// Read an Int8 using @c bits of space from the packed bits of this stream. The value will be sign extended from 
        /// bits-1 to 7 such that if the number has the first bit set it will be treated as a negative number and all the
        /// upper bits set to 1.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bits"></param>
        public void ReadPacked(out SByte value, int bits)
        {
            UInt64 parsedValue;

            ReadPacked(out parsedValue, bits);
            if ((parsedValue >> (bits - 1)) == 0)//Positive value
                value = (SByte)parsedValue;
            else
                value = (SByte)(parsedValue | (Byte)((-1) << bits)); //Sign extend the bit value
        }

        /// <summary>
        /// Read an UInt64 using @c bits of space from the packed bits of this stream. No sign extension will be done, and the returned value
        /// will always be positive.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bits"></param>
        public void ReadPacked(out UInt64 value, int bits)
        {
            // For example, with m_currByte = 0b10110011, 3 bits left and 5 wanted: the low 3 bits
            // give 011, the next byte 0b11000000 gives its top 2 bits 11, so the value is 0b01111
            // = 15 and 6 bits are left.
            if (bits > m_bitsLeft)
            {
                //Start with the remaining bits
                value = (Byte)(m_currByte & (((Byte)1 << m_bitsLeft) - 1));
                // Whole bytes are read only while more than 8 bits remain. The last byte always
                // supplies 1 to 8 bits, and when it supplies all 8, m_bitsLeft ends at 0.
                bits -= m_bitsLeft; //Reduce the number of bits needed to read. W
                //Read off bytes
                while (bits > 8)
                {
                    // Each whole byte shifts the earlier bits up by 8. Only the low 64 bits
                    // survive, so bits should stay at 64 or below.
                    value = (value << 8) | m_reader.ReadByte();
                    bits -= 8;
                }
                //Reader off the last byte
                m_currByte = m_reader.ReadByte();
                m_bitsLeft = 8 - bits;
                value = (value << bits) | (Byte)(m_currByte >> m_bitsLeft);
            }
            else //Fits 
            {
                m_bitsLeft -= bits;
                // Here bits is at most m_bitsLeft, which is at most 8, so the result always fits
                // the Byte cast.
                value = (Byte)((m_currByte >> m_bitsLeft) & (((uint)1 << bits) - 1));
            }
        }
        /// <summary>
        /// Read an UInt32 using @c bits of space from the packed bits of this stream. No sign extension will be done, and the returned value
        /// will always be positive.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bits"></param>
        public void ReadPacked(out UInt32 value, int bits)
        {
            UInt64 val;
            ReadPacked(out val, bits);
            value = (UInt32)val;
        }
        /// <summary>
        /// Read an UInt16 using @c bits of space from the packed bits of this stream. No sign extension will be done, and the returned value
        /// will always be positive.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bits"></param>
        public void ReadPacked(out UInt16 value, int bits)
        {
            UInt64 val;
            ReadPacked(out val, bits);
            value = (UInt16)val;
        }
        /// <summary>
        /// Read an UInt8 using @c bits of space from the packed bits of this stream. No sign extension will be done, and the returned value
        /// will always be positive.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bits"></param>
        public void ReadPacked(out Byte value, int bits)
        {
            UInt64 val;
            ReadPacked(out val, bits);
            value = (Byte)val;
        }

        /// <summary>
        /// Read a 16.16 Fixed Point value using @c bits of space from the packed bits of this stream.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bits"></param>
        public void ReadFixedPointPacked(out Single value, int bits)
        {
            int fixedValue;
            ReadPacked(out fixedValue, bits);
            value = ((float)fixedValue) / 0x10000; //Convert to fixed-point
        }

        /// <summary>
        /// The raw value goes through Enum.ToObject, which throws if T is not an enum and accepts
        /// numbers the enum does not name.
        /// </summary>
        public void ReadPackedEnum<T>(out T value, int bits)
        {

            ulong rawValue;
            ReadPacked(out rawValue, bits);
            value = (T)Enum.ToObject(typeof(T), rawValue);
        }

        /// <summary>
        /// Read a Boolean value using @a Bits of space from the packed bits of this stream.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bits"></param>
        public void ReadPacked(out Boolean value, int bits)
        {
            UInt64 rawValue;
            ReadPacked(out rawValue, bits);
            // Any nonzero pattern across the bits counts as true.
            value = rawValue != 0;
        }


        /// <summary>
        /// Each byte carries 7 value bits, lowest group first, and its top bit says another byte
        /// follows. At most 5 bytes are read. For example, 0x96 0x01 gives 0x16 + (1 &lt;&lt; 7) =
        /// 22 + 128 = 150.
        /// </summary>
        public void ReadEncoded(out UInt32 value)
        {
            ByteAlign();
            value = m_reader.ReadByte();
            if ((value & (1 << 7)) == 0) return;

            value = (value & 0x7F) + ((UInt32)m_reader.ReadByte() << 7);
            // Bit 14 is the continuation flag of the second byte, shifted up by 7. The later
            // checks test the same flag of each following byte.
            if ((value & (1 << 14)) == 0) return;

            value = (value & 0x3FFF) + ((UInt32)m_reader.ReadByte() << 14);
            if ((value & (1 << 21)) == 0) return;

            value = (value & 0x1FFFFF) + ((UInt32)m_reader.ReadByte() << 21);
            if ((value & (1 << 28)) == 0) return;

            // Only the low 4 bits of the fifth byte fit in 32 bits.
            value = (value & 0xFFFFFFF) + ((UInt32)m_reader.ReadByte() << 28);
        }
        #endregion

        #region String Reader
        /// <summary>
        /// Reads a zero-terminated string. The terminator is consumed but not kept, and
        /// BinaryReader.ReadByte throws at the end of the stream if no terminator comes. Version 5
        /// and below decode as code page 1252, later versions as UTF-8.
        /// </summary>
        public void Read(out String str, byte version)
        {
            ByteAlign();
            List<Byte> buffer = new List<byte>( 32 );
            Byte input;
            while ((input = m_reader.ReadByte()) != 0)
                buffer.Add( input );

            if (version <= 5)
                str = CodePagesEncodingProvider.Instance.GetEncoding(1252).GetString( buffer.ToArray(), 0, buffer.Count );
            else
                str = Encoding.UTF8.GetString( buffer.ToArray(), 0, buffer.Count );
        }
        #endregion
    }
}
