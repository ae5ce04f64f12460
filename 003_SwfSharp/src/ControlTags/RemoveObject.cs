/*
 * Parsing adds a depth removal to the current frame, and stepping into that frame deletes the
 * sprite's character at that depth.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SwfSharp.ControlTags
{
    class ControlRemoveObject : IControlTag
    {
        UInt16 Depth;
        
        public void StepIntoFrame(ISprite sprite)
        {
            ISpriteInternal spriteHack = sprite as ISpriteInternal;
            spriteHack.Characters.Remove(this.Depth);
        }

        internal static void ReadFromTag(TagHeader header, BitPacker data, SwfTemplate template, ISpriteDef spriteDef)
        {
            var control = new ControlRemoveObject();
            // RemoveObject carries a character ID before the depth, which is read and dropped so
            // Depth comes from the right bytes.
            if (header.Type == TagType.RemoveObject)
            {
                UInt16 objCid;
                data.Read(out objCid);
            }
            data.Read(out control.Depth);
            spriteDef.Frames.Last().Add(control);
        }
    }
}
