/*
 * Reads a nested sprite by sending its tags through the shared reader table with itself as target,
 * so ShowFrame and control tags fill this sprite's own frame lists.
 */
using System;
using System.Collections.Generic;

namespace SwfSharp.StandardDefinitions
{
    class SpriteDef : ISpriteDef, ICharacterDef
    {
        List<List<IControlTag>> m_frames = new List<List<IControlTag>>();
        public List<List<IControlTag>> Frames { get { return this.m_frames; } }
        public ICharacter Instantiate(ISprite parent)
        {
            return new InstanceClasses.Sprite(this, parent);
        }
         
        public static void ReadFromTag(TagHeader header, BitPacker data, SwfTemplate template, ISpriteDef spriteDef)
        {
            ushort characterID;
            data.Read(out characterID);
            ushort frameCount;
            data.Read(out frameCount);
            SpriteDef sprite = new SpriteDef();
             
            sprite.Load(data, template);
            template.Characters.Add(characterID, sprite);
        }

        void Load(BitPacker data, SwfTemplate template)
        {
            // Opens the first frame so that control tags read before any ShowFrame have a last
            // list to append to.
            m_frames.Add(new List<IControlTag>());

            var header = new TagHeader();
            //not all children define length for their reads, they will read from the end of stream.
            do
            {
                header.Read(data);
                long srcstart = data.Position + header.Size;
                SwfTemplate.TagReader reader;
                if (SwfTemplate.TagReaders.TryGetValue(header.Type, out reader))
                    if (reader != null)
                    reader(header, data, template, this);

                // Seeking to the header-derived end keeps the loop on tag boundaries whether a
                // reader consumed fewer bytes or there was no reader.
                data.Position = srcstart;
            } while (header.Type != TagType.End);
            // Drops the list opened by the final ShowFrame before End.
            m_frames.RemoveAt(m_frames.Count - 1);
        }
    }
}
