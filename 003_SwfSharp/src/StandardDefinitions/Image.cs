using System;
using System.Linq;
using System.IO;
using System.IO.Compression;

namespace SwfSharp.StandardDefinitions
{
    /// <summary>
    /// Internal implementation of the ImageDef interface.
    /// </summary>
    class ImageDef : IImageDef, ICharacterDef
    {
        /// <summary>
        /// Pixel format that the Bitmap Data is stored in.
        /// </summary>
        public ImageFormat Format { get { return m_format; } }
        /// <summary>
        /// Gets the colour table, as an array of 32-bit Pixel data.
        /// </summary>
        public RGBA[] ColourTable { get { return m_colourTable; } }
        /// <summary>
        /// Gets the bitmap data as an array of raw bits. 
        /// </summary>
        public byte[] BitmapData { get { return m_bitmapData; } }
        /// <summary>
        /// Gets the Width of the bitmap (and therefore the number of pixels horizontally) in the BitmapData buffer.
        /// </summary>
        public ushort Width { get { return m_width; } }
        /// <summary>
        /// Gets the Height of the bitmap (and therefore the number of pixels vertically) in the BitmapData buffer.
        /// </summary>
        public ushort Height { get { return m_height; } }

        ImageFormat m_format;
        RGBA[] m_colourTable;
        byte[] m_bitmapData;
        ushort m_width;
        ushort m_height;
        IImage m_image;

        #region IImageDef Members
        /// <summary>
        /// Images can't be placed in a frame as a character, so this always throws.
        /// </summary>
        /// <param name="sprite"></param>
        /// <returns></returns>
        public ICharacter Instantiate(ISprite sprite)
        {
            throw new InvalidOperationException("Images can't be created as a character!");
        }
        #endregion


        public static void ReadFromTag(TagHeader header, BitPacker data, SwfTemplate template, ISpriteDef spriteDef)
        {
            ushort characterID;
            // Taken after the tag header, so header.Size - (Position - start) is the number of
            // bytes of this tag still unread.
            var start = data.Position;
            data.Read(out characterID);

            var image = new ImageDef();
            int offset = 0;

            switch (header.Type)
            {
                #region Define Bits
                case TagType.DefineBits:
                    throw new NotImplementedException();
                #endregion
                #region Define BitsJPEG2
                case TagType.DefineBitsJPEG2:
                    image.m_format = ImageFormat.A8R8G8B8;
                    data.ReadBytes((int)(header.Size - offset - (data.Position - start)));   //Clear out the remaining data in the buffer so it will be ready for the first reads of DefineBitsJPEG3
                    if (offset != 0)
                        data.ReadBytes(offset); //Read the padding
                    image.m_colourTable = null;
                    throw new NotImplementedException("JPEG Loading is not currently supported on the 360");
                #endregion
                #region Define BitsJPEG3
                case TagType.DefineBitsJPEG3:
                    data.Read(out offset);
                    //Weird inverse fallthrough since we dont support fall-down
                    goto case TagType.DefineBitsJPEG2;
                #endregion
                #region Define Bits Lossless
                case TagType.DefineBitsLossless:
                case TagType.DefineBitsLossless2:
                    {
                        byte lookupCount = 0;
                        // The pixel format is the first byte after the id, read as an 8-bit enum
                        // value.
                        data.ReadPackedEnum<ImageFormat>(out image.m_format, 8);
                        data.Read(out image.m_width);
                        data.Read(out image.m_height);
                        // Only Index8 carries a colour-table count byte before the compressed
                        // data.
                        if (image.m_format == ImageFormat.Index8)
                            data.Read(out lookupCount);

                        //SharpZipLib offers a DIRECT to memory buffer uncompress for zlib streams, which is used internally by DeflateStream
	                        //however this class assumes integrity checking (which is the whole point of uncompress) and so doesn't work with swfs+compression...
	                        //Also Remote Zip was doing a malloc for each decompress - we can just read streaming and keeping a buffer around
                        var buffer = SwfTemplate.ZLibUncompress( new MemoryStream( data.ReadBytes( (int)(header.Size - (data.Position - start) ) ), false ), -1);

                        switch (image.m_format)
                        {
                            case ImageFormat.Index8:    //Parse Lookup table
                                {//Split this into another buffer
                                    // The table is read through its own BitPacker over the
                                    // inflated buffer. Its Position afterwards is the table's
                                    // length in bytes, and the pixel data starts there.
                                    BitPacker lookup = new BitPacker(new MemoryStream(buffer, false));
                                    // The stored count is one less than the entry count, so 255
                                    // means 256 entries.
                                    image.m_colourTable = new RGBA[lookupCount + 1];
                                    // DefineBitsLossless entries are RGB, and DefineBitsLossless2
                                    // entries are RGBA.
                                    if (header.Type == TagType.DefineBitsLossless)
                                    {
                                        for (int i = 0; i < image.m_colourTable.Length; i++)
                                        {
                                            image.m_colourTable[i].ReadRGB(lookup);
                                        }
                                    }
                                    else
                                    {
                                        for (int i = 0; i < image.m_colourTable.Length; i++)
                                            image.m_colourTable[i].ReadRGBA(lookup);
                                    }
                                    image.m_bitmapData = buffer.Skip((int)lookup.Position).ToArray();

                                    break;
                                }
                            // Formats other than Index8 keep the whole inflated buffer as pixel
                            // data. A format outside these three cases leaves m_bitmapData null.
                            case ImageFormat.X1R5G5B5:
                                image.m_bitmapData = buffer;
                                break;
                            case ImageFormat.A8R8G8B8: //inside SWFs this maps to 24bit without alpha
                                image.m_bitmapData = buffer;
                                break;
                        }



                        break;
                    }
                    #endregion
            }
            // The image is registered only when the switch finishes without throwing.
            // Dictionary.Add throws ArgumentException on a repeated character id.
            template.Characters.Add(characterID, image);
        }

    }
}
