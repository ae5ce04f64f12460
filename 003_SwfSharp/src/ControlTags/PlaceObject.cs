/*
 * Parses the three place-object tag variants into one record appended to the sprite definition's
 * last frame, and later replays that record onto a live sprite. ReadFromTag decodes the flag set
 * plus whichever fields the flags announce, and derives a Place, Move or Replace action from the
 * character-ID and move bits. StepIntoFrame uses that action to create, find or swap the character
 * at the record's depth. It then copies over only the properties whose flags were set, so
 * unflagged properties keep whatever the character already had.
 */
using System;
using System.Linq;

namespace SwfSharp.ControlTags
{
    internal class ControlPlaceObject : IControlTag
    {
        public enum PlaceAction
        {
            Place,
            Move,
            Replace
        }
        /// <summary>
        /// Bits 0 to 7 are the flags both tag versions share, and the shifts put HasFilterList at
        /// bit 8 up to HasImage at bit 12. The two masks keep the low 8 and low 13 bits
        /// respectively.
        /// </summary>
        [Flags]
        enum PlaceFlags
        {
            HasClipActions = 1 << 7,
            HasClipDepth = 1 << 6,
            HasName = 1 << 5,
            HasRatio = 1 << 4,
            HasColorTransform = 1 << 3,
            HasMatrix = 1 << 2,
            HasCharacterID = 1 << 1,
            Move = 1 << 0,
            MASK_PlaceObject2 = (1 << 8) - 1,
            HasImage = 1 << 12,
            HasClassName = HasImage >> 1,
            HasCacheAsBitmap = HasClassName >> 1,
            HasBlendMode = HasCacheAsBitmap >> 1,
            HasFilterList = HasBlendMode >> 1,
            MASK_PlaceObject3 = (1 << 13) - 1
        }

        /// <summary>
        /// Decides which fields StepIntoFrame copies onto the character; a field is applied only
        /// when its flag bit is set here.
        /// </summary>
        PlaceFlags placeFlags;

        /// <summary>
        /// Left at its default, Place, for the original PlaceObject tag, which never assigns it.
        /// </summary>
        PlaceAction Action;
        ushort CharacterID;
        ushort Depth;
        /// <summary>
        /// The transform, colour transform and filter array start as identities or empty, so they
        /// are not null when the matching flag is absent.
        /// </summary>
        Matrix Xform = Matrix.Identity;
        ColorTransform ColourXForm = ColorTransform.Identity;
        BlendModes Blending;
        IFilter[] SurfaceFilters = new IFilter[0];
        string ClassName;
        /// <summary>
        /// In the range 0 to 1, from the tag's 16-bit ratio divided by 65535.
        /// </summary>
        float MorphRatio;
        string Name;
        ushort ClipDepth;

        public void StepIntoFrame(ISprite sprite)
        {
            // The cast result is used below without a null check, so the sprite passed in must
            // also implement ISpriteInternal.
            var internalSprite = sprite as ISpriteInternal;
            ICharacter ch = null;

            switch (Action)
            {
                case PlaceAction.Place:
                    {
                        ICharacterDef charDef;
                        // A character ID missing from the root definition leaves ch null, so
                        // nothing is added and no properties are applied.
                        if (sprite.Root.Definition.Characters.TryGetValue(CharacterID, out charDef))
                        {
                            ch = charDef.Instantiate(sprite);
                            if (ch != null)
                            {
                                // Characters are keyed by depth; Replace clears this slot before
                                // reaching here.
                                internalSprite.Characters.Add(Depth, ch);
                            }
                        }
                    }
                    break;
                case PlaceAction.Move:
                    // A depth with no character leaves ch null, and the move then changes nothing.
                    internalSprite.Characters.TryGetValue(Depth, out ch);
                    break;
                case PlaceAction.Replace:
                    // Removes the old character, then jumps to Place so the new instance takes the
                    // same depth; if the new ID is unknown, the depth is left empty.
                    internalSprite.Characters.Remove(Depth);
                    goto case PlaceAction.Place;
                default:
                    throw new Exception("Internal error, ecounted unknown PlaceAction type of: " + Action);
            }

            // Each property is copied only when its flag is set. Example: a Move record with just
            // HasMatrix changes the transform and leaves colour, name and clip depth as they were.
            if (ch != null)
            {
                if ((placeFlags & PlaceFlags.HasBlendMode) != 0)
                {
                    ch.Blending = Blending;
                }
                if ((placeFlags & PlaceFlags.HasClassName) != 0)
                {
                    ch.ClassName = ClassName;
                }
                if ((placeFlags & PlaceFlags.HasMatrix) != 0)
                {
                    ch.Xform = Xform;
                }
                if ((placeFlags & PlaceFlags.HasColorTransform) != 0)
                {
                    ch.ColourXForm = ColourXForm;
                }
                if ((placeFlags & PlaceFlags.HasRatio) != 0)
                {
                    ch.MorphRatio = MorphRatio;
                }
                if ((placeFlags & PlaceFlags.HasName) != 0)
                {
                    ch.Name = Name;
                }
                if ((placeFlags & PlaceFlags.HasClipDepth) != 0)
                {
                    ch.ClipDepth = ClipDepth;
                }
                if ((placeFlags & PlaceFlags.HasFilterList) != 0)
                {
                    ch.SurfaceFilters = SurfaceFilters;
                }
            }
        }

        internal static void ReadFromTag(TagHeader header,
                                         BitPacker data, SwfTemplate template,
                                         ISpriteDef spriteDef)
        {
            var obj = new ControlPlaceObject();
            switch (header.Type)
            {
                case TagType.PlaceObject:
                    {
                        // The original tag has no flag byte; its colour transform is optional and
                        // is read only if the tag still has bytes left. Example: when ID, depth
                        // and matrix use up exactly header.Size bytes, HasColorTransform stays
                        // clear.
                        var start = data.Position;
                        data.Read(out obj.CharacterID);
                        data.Read(out obj.Depth);
                        obj.Xform.Read(data);
                        // The matrix is always present in this variant, so its flag is forced on.
                        obj.placeFlags = PlaceFlags.HasMatrix;
                        if (start + header.Size > data.Position)
                        {
                            obj.placeFlags |= PlaceFlags.HasColorTransform;
                            obj.ColourXForm.Read(data);
                        }
                    }
                    break;
                case TagType.PlaceObject2:
                case TagType.PlaceObject3:
                    {
                        if (header.Type == TagType.PlaceObject2)
                        {
                            // PlaceObject2 carries eight flag bits; the mask clears anything above
                            // them, so the PlaceObject3-only fields are never read for it.
                            data.ReadPackedEnum(out obj.placeFlags, 8);
                            obj.placeFlags &= PlaceFlags.MASK_PlaceObject2;
                        }
                        else
                        {
                            ushort flags;
                            // PlaceObject3 reads sixteen bits and keeps the low thirteen, covering
                            // the shared flags plus the five extended ones.
                            data.Read(out flags);
                            obj.placeFlags = (PlaceFlags)flags;
                            obj.placeFlags &= PlaceFlags.MASK_PlaceObject3;
                        }
                      
                        // The action comes from two bits: Move alone moves, both bits replace, and
                        // HasCharacterID alone places; a record with neither bit is rejected.
                        // Example: flags 0x03 select Replace.
                        switch (obj.placeFlags & (PlaceFlags.HasCharacterID | PlaceFlags.Move))
                        {
                            case PlaceFlags.Move:
                                obj.Action = PlaceAction.Move;
                                break;
                            case PlaceFlags.Move | PlaceFlags.HasCharacterID:
                                obj.Action = PlaceAction.Replace;
                                break;
                            case PlaceFlags.HasCharacterID:
                                obj.Action = PlaceAction.Place;
                                break;
                            default:
                                throw new Exception("Error parsing swf file, invalid action specified by a "
                                                     +header.Type+" tag!");
                        }
                        data.Read(out obj.Depth);

                        // A class name is read when HasClassName is set, or when HasCharacterID
                        // and HasImage are both set. Under PlaceObject2 both extended bits are
                        // masked off, so this branch is not taken.
                        if ((obj.placeFlags & PlaceFlags.HasClassName) != 0 ||
                            (obj.placeFlags & (PlaceFlags.HasCharacterID | PlaceFlags.HasImage)) == 
                            (PlaceFlags.HasCharacterID | PlaceFlags.HasImage))
                        {
                            data.Read(out obj.ClassName, template.Version);
                        }
                        // Fields follow in a fixed order and each is read only when flagged, so
                        // reordering these reads would misalign every later one.
                        if ((obj.placeFlags & PlaceFlags.HasCharacterID) != 0)
                        {
                            data.Read(out obj.CharacterID);
                        }
                        if ((obj.placeFlags & PlaceFlags.HasMatrix) != 0)
                        {
                            obj.Xform.Read(data);
                        }
                        if ((obj.placeFlags & PlaceFlags.HasColorTransform) != 0)
                        {
                            // These two tag versions store the colour transform with alpha, unlike
                            // the original tag.
                            obj.ColourXForm.ReadWithAlpha(data);
                        }
                        if ((obj.placeFlags & PlaceFlags.HasRatio) != 0)
                        {
                            ushort tmp;
                            data.Read(out tmp);
                            // Example: a stored 32768 gives about 0.5, and 65535 gives 1.
                            obj.MorphRatio = tmp / (float)ushort.MaxValue;
                        }
                        if ((obj.placeFlags & PlaceFlags.HasName) != 0)
                        {
                            data.Read(out obj.Name, template.Version);
                        }
                        if ((obj.placeFlags & PlaceFlags.HasClipDepth) != 0)
                        {
                            data.Read(out obj.ClipDepth);
                        }
                        if ((obj.placeFlags & PlaceFlags.HasFilterList) != 0)
                        {
                            throw new NotSupportedException();
                        }
                        if ((obj.placeFlags & PlaceFlags.HasBlendMode) != 0)
                        {
                            // Moves to a byte boundary before the blend-mode byte.
                            data.ByteAlign();
                            data.ReadPackedEnum(out obj.Blending, 8);
                        }
                        if ((obj.placeFlags & PlaceFlags.HasClipActions) != 0)
                        {
                            throw new NotSupportedException();
                        }
                    }
                    break;
            }
            // Appends to the definition's current last frame; Enumerable.Last throws on an empty
            // sequence, so a frame must already exist.
            spriteDef.Frames.Last().Add(obj);
        }
    }
}
