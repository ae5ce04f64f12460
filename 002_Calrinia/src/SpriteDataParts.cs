/*
 * Plain data records for sprites: animation frame count, looping and frames, an integer bounding
 * box, and a frame's Vector4 buffer.
 */
using Microsoft.Xna.Framework;

namespace Ixrero
{
    public struct SpriteAnimationData
    {
        public int noaf;
        public bool loops;
        public SpriteAnimFrameData[] anim_frames;
    }

    public struct SpriteBBox
    {
        public int bottom;
        public int top;
        public int left;
        public int right;
    }

    public struct SpriteFrame
    {
        public Vector4[] frame_buffer;
    }
}
