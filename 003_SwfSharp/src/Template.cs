using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace SwfSharp
{
    /// <summary>
    /// The 16-bit record header holds the type in the upper 10 bits and the length in the low 6.
    /// For example, 0x08BF gives type 2239 &gt;&gt; 6 = 34 and length 63.
    /// </summary>
    internal struct TagHeader
    {
        public TagType Type; //The type of the tag.
        public uint Size;   //The size of the tag in bytes, not including the header.

        //Read the tag header info from a packer
        internal void Read(BitPacker packer)
        {
            ushort recordHeader;
            packer.Read(out recordHeader);
            Type = (TagType)(recordHeader >> 6);
            Size = (uint)(recordHeader & 0x3F);
            // A length of 0x3F means the real length follows as a 32-bit value.
            if (Size == 0x3F)
                packer.Read(out Size);
        }
    }
    /// <summary>
    /// Read and store the entire contents of a swf file. This class allows a single parsed template to be cloned into many
    /// flash movie instances such that we can parse the file once, and then re-use that parsed information to create all the 
    /// cloned instances of images instead of having to re-parse the file each time.
    /// </summary>
    public class SwfTemplate : ISpriteDef, ICharacterDef
    {
        #region Properties
        //Map our CID to our characters, for faster lookups
        private Dictionary<ushort, ICharacterDef> m_characters = new Dictionary<ushort, ICharacterDef>();
        /// <summary>
        /// Starts with one open frame, which ShowFrame tags close by appending the next one.
        /// </summary>
        private List<List<IControlTag>> m_frames = new List<List<IControlTag>>(new List<IControlTag>[] {
            new List<IControlTag>() });  
        /// <summary>
        /// Get a list of all the frames in this SWF
        /// </summary>
        public List<List<IControlTag>> Frames { get { return m_frames; } }
        /// <summary>
        /// Get the stored characters of this swf file, the resulting mapping of is from the character ID to the
        /// character definition. 
        /// </summary>
        public Dictionary<ushort, ICharacterDef> Characters { get { return m_characters; } }
        public ICharacterDef this[ushort idx]
        {
            get
            {
                ICharacterDef ret = null;
                if( m_characters.TryGetValue( idx, out ret ) )
                    return ret;

                // An unknown id throws rather than returning null.
                throw new ArgumentOutOfRangeException();
            }
            // Character id 0 is rejected on set. Adding through Characters skips this check.
            set{ if (idx != 0) m_characters[idx] = value; else throw new ArgumentOutOfRangeException(); } 
        }

        byte m_version;
        Rect m_frame;
        float m_frameRate;
        ushort m_frameCount;
        
        /// <summary>
        /// Gets the version of the Swf Template that was loaded
        /// </summary>
        public byte Version { get { return m_version; } }
        /// <summary>
        /// Gets the number of frames per second that will play when this swf is played back
        /// </summary>
        public float FrameRate { get { return m_frameRate; } }
        /// <summary>
        /// Gets the seconds per frame that will play when this swf is played back (eg 1/FrameRate)
        /// </summary>
        public float SecondsPerFrame { get { return 1.0f / FrameRate; } }
        /// <summary>
        /// Gets the area of the stage that will be visible, this allows us to normalise the entire stage world
        /// to within 0-1 normalised space. 
        /// </summary>
        public Rect StageArea { get { return m_frame; } }
        #endregion

        
        private SwfTemplate() { }

        #region ZLib Stream Decompression Routines
        internal static byte[] ZLibUncompress(Stream source, int expectedSize)
        {
            byte[] buffer;
            int read; //Run count

            // Check zlib header
            int b1 = source.ReadByte();
            int b2 = source.ReadByte();
            if ((((b1 << 8) + b2) % 31) != 0)
                throw new Exception("Checksum failed: Invalid header for zlib 'uncompress' routine!");

            //Wrap the remaining in a DeflateStream
            int compressionMethod = b1 & 0x0F;   //Flag fields in RFC1950
            // The low nibble of the first byte is the method, and only 8 (deflate) is accepted.
            if (compressionMethod == 8)
            {
                // leaveOpen is true, so disposing the inflater leaves the source stream open.
                using (DeflateStream inflater = new DeflateStream(source, CompressionMode.Decompress, true ))
                {
                    if (expectedSize > 0)
                    {
                        //Read 'expectedSize' bytes directly into one buffer.
                        buffer = new byte[expectedSize];
                        // With throwOnEndOfStream false, a short stream returns fewer bytes and
                        // the buffer is trimmed. Data past expectedSize is left unread.
                        read = inflater.ReadAtLeast( buffer, expectedSize, false );
                        if (read < expectedSize) //Resize when needed.
                            buffer = buffer.Take( read ).ToArray();
                    }
                    else
                    {
                        // Unknown size: start with 8 MiB (8 * 1024 * 1024) and grow by 1 MiB each
                        // time the buffer fills, then trim to the bytes read.
                        buffer = new byte[8388608];
                        int startOffset = 0; //Start reading here
                        while ((read = inflater.Read( buffer, startOffset, buffer.Length - startOffset )) > 0)
                        {
                            startOffset += read; //Read another 0x100000 into the buffer
                            // Growing as soon as the buffer is full keeps the next Read from being
                            // asked for 0 bytes. That would return 0 and end the loop early.
                            if (startOffset == buffer.Length)
                            {
                                Array.Resize( ref buffer, startOffset + 1048576 );
                            }
                        }
                        Array.Resize( ref buffer, startOffset );
                    }
                }
            }
            else throw new Exception("Unsupported compression type: " + (b1 & 0x0F));
            return buffer;
        }
        #endregion
        /// <summary>
        /// Quick route to loading an swf from disc
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static SwfTemplate LoadSwf(string filepath)
        {
            // The cache key is the hash of the full path, and string hashes are only stable within
            // one process.
            using (var fileStream = File.OpenRead(filepath))
                return LoadSwf(fileStream, new FileInfo(filepath).FullName.GetHashCode());
        }

        //Static template cache storing image info so we don't have to reload it from the file
        private static Dictionary<int, WeakReference> cachedTemplates = new Dictionary<int, WeakReference>();

        /// <summary>
        /// Load an SWF template from a file stream, and cache the results under the given GUID. This function can be used to allocate
        /// instances of a specific swf template by storing the swf templates cache against an integer identifer and re-using the
        /// same cached template for each subsequent load.
        /// </summary>
        /// <param name="swfFile"></param>
        /// <param name="GUID"></param>
        /// <returns></returns>
        public static SwfTemplate LoadSwf(Stream swfFile, int GUID)
        {
            #region Template Caching
            //Access the template cache - if we already loaded the asset from a file
            //return the cached template.
            WeakReference cachedRef;
            // GUID 0 turns off both lookup and storing. A cached template that has been collected
            // falls through, is parsed again and replaces the entry.
            if (GUID != 0 && cachedTemplates.TryGetValue(GUID, out cachedRef))
            {
                SwfTemplate cachedTemplate = cachedRef.Target as SwfTemplate;

                if (cachedTemplate != null)
                    return cachedTemplate;
            }
            #endregion Template Caching

            byte[] header = new byte[4];
            if (swfFile.Read(header, 0, 4) < 4)
                throw new EndOfStreamException("Unexpected end of file");
            
            // The signature is "FWS" for an uncompressed file or "CWS" for a zlib-compressed one.
            // Byte 3 is the version, and versions above 9 are rejected.
            if (header[2] != 'S' || header[1] != 'W' || (header[0] != 'F' && header[0] != 'C'))
                throw new Exception("Invalid swf file header");

            if (header[3] > 9) //IF we are loading something from the future stop
                throw new Exception("Unsupported swf version: " + header[3]);

            // This is a 32-bit little-endian file length that includes the 8 header bytes, so the
            // body is sourceSize - 8. For example, 1000 gives a 992-byte body.
            int sourceSize = swfFile.ReadByte() | (swfFile.ReadByte() << 8) | (swfFile.ReadByte() << 16) | (swfFile.ReadByte() << 24);
            //ZLib Decompress
            Stream decompressed = null;
            if (header[0] == 'C')
            {
                var buffer = ZLibUncompress(swfFile, sourceSize - 8);
                // swfFile now points at the inflated body. An uncompressed file is parsed straight
                // from the caller's stream, just after the 8 header bytes.
                decompressed = swfFile = new MemoryStream(buffer, false );
            }


            // using accepts null, so nothing is disposed for an uncompressed file, and the
            // caller's stream is never disposed here.
            using (decompressed) //Decompressed might not be set.
            {
                SwfTemplate swf = new SwfTemplate();
                swf.m_version = header[3];
                swf.ParseSwf(new BitPacker(swfFile));
                if (GUID != 0)
                    cachedTemplates[GUID] = new WeakReference( swf );
                return swf;
            }
        }

        /// <summary>
        /// Internal Parsing routine, takes a bitpacker and loads the SWF data from it.
        /// </summary>
        /// <param name="data"></param>
        private void ParseSwf(BitPacker data)
        {
            // The body starts with the stage rectangle, the frame rate as 8.8 fixed point and the
            // frame count, in that order, before the first tag.
            m_frame.Read(data);
            data.ReadFixedPoint16(out m_frameRate);
            data.Read(out m_frameCount);

            var header = new TagHeader();
            do
            {
                header.Read(data);
                // Taken after the header so that every tag, read or not, is left by seeking to its
                // declared end.
                long srcstart = data.Position + header.Size;
                TagReader reader;
                // Types missing from the table and End, which maps to null, are not dispatched,
                // but the loop still seeks past them.
                if (TagReaders.TryGetValue(header.Type, out reader))
                    if (reader != null)
                        reader( header, data, this, this );

                data.Position = srcstart;
            } while (header.Type != TagType.End);
            // Drops the open frame after the last ShowFrame. The check keeps one frame when the
            // file has no ShowFrame.
            if (m_frames.Count > 1)
                m_frames.RemoveAt(m_frames.Count - 1);
        }

        internal delegate void TagReader(TagHeader header, BitPacker data, SwfTemplate template, ISpriteDef spriteDef);
        static Dictionary<TagType, TagReader> _tagReaders = null;
        internal static Dictionary<TagType, TagReader> TagReaders
        {
            get
            {
                // The table is built on first access and then shared by the template and nested
                // sprites.
                if (_tagReaders == null)
                {
                    _tagReaders = new Dictionary<TagType, TagReader>(90);
                    _tagReaders[TagType.End] = null;

                    _tagReaders[TagType.ShowFrame] = (TagHeader header, BitPacker data, SwfTemplate template, ISpriteDef spriteDef) =>
                    {
                        // Appends to whichever sprite definition is being read, so the same entry
                        // serves the root and DefineSprite bodies.
                        spriteDef.Frames.Add(new List<IControlTag>());
                    };
                    _tagReaders[TagType.SetBackgroundColor] = ControlTags.ControlSetBackgroundColour.ReadFromTag;
                    _tagReaders[TagType.DefineShape] = StandardDefinitions.ShapeDef.ReadFromTag;
                    _tagReaders[TagType.DefineShape2] = StandardDefinitions.ShapeDef.ReadFromTag;
                    _tagReaders[TagType.DefineShape3] = StandardDefinitions.ShapeDef.ReadFromTag;
                    _tagReaders[TagType.DefineShape4] = StandardDefinitions.ShapeDef.ReadFromTag;
                    _tagReaders[TagType.PlaceObject] = ControlTags.ControlPlaceObject.ReadFromTag;
                    _tagReaders[TagType.PlaceObject2] = ControlTags.ControlPlaceObject.ReadFromTag;
                    _tagReaders[TagType.PlaceObject3] = ControlTags.ControlPlaceObject.ReadFromTag;
                    _tagReaders[TagType.RemoveObject] = ControlTags.ControlRemoveObject.ReadFromTag;
                    _tagReaders[TagType.RemoveObject2] = ControlTags.ControlRemoveObject.ReadFromTag;
                    _tagReaders[TagType.DefineSprite] = StandardDefinitions.SpriteDef.ReadFromTag;
                    _tagReaders[TagType.DefineBits] = StandardDefinitions.ImageDef.ReadFromTag;
                    _tagReaders[TagType.DefineBitsLossless] = StandardDefinitions.ImageDef.ReadFromTag;
                    _tagReaders[TagType.DefineBitsJPEG2] = StandardDefinitions.ImageDef.ReadFromTag;
                    _tagReaders[TagType.DefineBitsJPEG3] = StandardDefinitions.ImageDef.ReadFromTag;
                    _tagReaders[TagType.DefineBitsLossless2] = StandardDefinitions.ImageDef.ReadFromTag;

                }
                return _tagReaders;
            }
        }
        #region Render Instantiation
        public delegate IImage TextureParser(BinaryReader reader);
        public static TextureParser BitmapReader = null;
        public static TextureParser JPEGReader = null;
        public IRoot Create(IRenderer renderer)
        {
            InstanceClasses.RootInstance instance = new InstanceClasses.RootInstance( renderer, this );

            return instance;
        }
        public ICharacter Instantiate(ISprite sprite)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
