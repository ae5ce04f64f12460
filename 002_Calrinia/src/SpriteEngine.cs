/*
 * Loads frame-based sprite animations from a binary file and plays them as a texture.
 * SpriteData.LoadFromFile reads a header, the pixel frames, the boxes and the frame list of each
 * animation. A Sprite shares one SpriteData, steps through the current animation in Update, and
 * rebuilds its texture when the shown frame changes or a control call asks for it. Update must run
 * before Draw, because Draw shows nothing until the first upload has created a texture.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Ixrero
{
    public struct SpriteAnimFrameData
    {
       public int frame_index;
       public float frame_time;
       public int[] bboxes;

       /// <summary>
       /// Packs the six box values into a new array in argument order.
       /// </summary>
       public SpriteAnimFrameData(int fi, float ft, int bb1, int bb2, int bb3, int bb4, int bb5, int bb6)
       {
	      frame_index=fi;
	      frame_time=ft;
	      bboxes = new int[6];
	      bboxes[0]=bb1;
	      bboxes[1]=bb2;
	      bboxes[2]=bb3;
	      bboxes[3]=bb4;
	      bboxes[4]=bb5;
	      bboxes[5]=bb6;
       }
    }

    public class SpriteData
    {
        public int xs;
        public int ys;
        public int nof;
        public int noa;
	    public int nobb;

        public SpriteAnimationData[] animations;
        public SpriteFrame[] frames;
        public SpriteBBox[] bboxes;

        /// <summary>
        /// BinaryReader reads the file in little-endian order: five Int32 header values (xs, ys,
        /// nof, noa, nobb), then nof frames of xs*ys pixels, nobb boxes and noa animations. A file
        /// that is too short makes the reader throw.
        /// </summary>
        public void LoadFromFile(String filename)
        {
            FileStream fs = File.OpenRead(filename);
            BinaryReader br = new BinaryReader(fs);

            xs = br.ReadInt32();
            ys = br.ReadInt32();
	        nof = br.ReadInt32();
            noa = br.ReadInt32();
            nobb = br.ReadInt32();

            animations = new SpriteAnimationData[noa];
	        frames = new SpriteFrame[nof];
            bboxes = new SpriteBBox[nobb];

            for (int i=0;i<nof;i++)
	        {
		        frames[i].frame_buffer = new Vector4[xs*ys];
		
		        // Each pixel is four bytes mapped to floats from 0 to 1 in X, Y, Z, W order: 255
		        // becomes 1.0 and 128 about 0.502.
		        for (int j=0;j<xs*ys;j++)
		        {
			        frames[i].frame_buffer[j].X = br.ReadByte() / 255.0f;
			        frames[i].frame_buffer[j].Y = br.ReadByte() / 255.0f;
			        frames[i].frame_buffer[j].Z = br.ReadByte() / 255.0f;
			        frames[i].frame_buffer[j].W = br.ReadByte() / 255.0f;
		        }
	        }

	        for (int i=0;i<nobb;i++)
	        {
		        // Each box is four Int32 values, read as bottom, top, left, right.
		        bboxes[i].bottom = br.ReadInt32();
		        bboxes[i].top    = br.ReadInt32();
		        bboxes[i].left   = br.ReadInt32();
		        bboxes[i].right  = br.ReadInt32();
	        }

	        for (int i=0;i<noa;i++)
	        {
		        // For each animation: a frame count, an Int32 loop flag where any nonzero value
		        // means looping, then for each frame an Int32 frame index, a Single time and six
		        // Int32 values.
		        animations[i].noaf = br.ReadInt32();

		        int loops = br.ReadInt32();

		        animations[i].loops = loops != 0;

		        animations[i].anim_frames = new SpriteAnimFrameData[animations[i].noaf];

		        for (int j=0;j<animations[i].noaf;j++)
		        {
			        animations[i].anim_frames[j].frame_index = br.ReadInt32();
			        animations[i].anim_frames[j].frame_time  = br.ReadSingle();
			        animations[i].anim_frames[j].bboxes = new int[6];
			        for(int k=0;k<6;k++)
                    {
				        animations[i].anim_frames[j].bboxes[k] = br.ReadInt32();
			        }
		        }
	        }

            // Closing the reader also closes the file stream under it.
            br.Close();
	    }
    }

    public class Sprite
    {
        public SpriteData data;
        public int current_anim;
        public int current_aframe;
        public float time_since_frame;

        /// <summary>
        /// 1 while the animation advances, 0 when stopped or paused; these are the only values set
        /// here.
        /// </summary>
        public int  play_status;
        public Texture2D tex;

        /// <summary>
        /// True when the shown frame may differ from tex, so the next Update uploads it again even
        /// while not playing.
        /// </summary>
        bool need_upload;

        public Vector2 pos;
        public float scale;
        public float rotation;
        public float depth;

        public bool fh;
        public bool fv;

        public float GetRotation()
        {
            return rotation;
        }

        public float GetScale()
        {
            return scale;
        }

        public float GetDepth()
        {
            return depth;
        }

        public Vector2 GetPosision()
        {
            return pos;
        }

        public void SetRotation(float rot)
        {
            rotation = rot;
        }

        public void SetScale(float scl)
        {
            scale = scl;
        }

        public void SetDepth(float dpt)
        {
            depth = dpt;
        }

        public void SetPosision(Vector2 posision)
        {
            pos = posision;
        }
	    /// <summary>
	    /// Starts stopped on animation 0, frame 0, at scale 1 and depth 1; need_upload makes the
	    /// first Update build the texture.
	    /// </summary>
	    public Sprite(SpriteData dat)
	    {
		    data = dat;

            pos = new Vector2(0, 0);
            scale = 1.0f;
            rotation = 0.0f;
            depth = 1.0f;

		    play_status = 0;

		    time_since_frame = 0;
            current_anim = 0;
            current_aframe = 0;

            need_upload = true;
	    }

        public int GetCurrentFrameIndex()
        {
            // Maps the current animation step to an index into data.frames.
            return data.animations[current_anim].anim_frames[current_aframe].frame_index;
        }

        public float GetCurrentFrameTime()
        {
            return data.animations[current_anim].anim_frames[current_aframe].frame_time;
        }

        /// <summary>
        /// Each call disposes the previous texture and creates a new Vector4 texture, so every
        /// frame change costs a full allocation and upload.
        /// </summary>
        public void UploadFrame(int frame, GraphicsDeviceManager dev)
        {
            if (tex != null)
                tex.Dispose();
            tex = new Texture2D(dev.GraphicsDevice, data.xs, data.ys, false, SurfaceFormat.Vector4);
            tex.SetData<Vector4>(data.frames[frame].frame_buffer);
        }

        public void PlayAnimation(int anim)
        {
            current_aframe = 0;
            current_anim = anim;
            play_status = 1;
            need_upload = true;
        }

        public void StopAnimation()
        {
            current_aframe = 0;
            play_status = 0;
            need_upload = true;
        }

        /// <summary>
        /// Pause keeps the current step but still uploads it again on the next Update; Resume does
        /// not, because the texture already matches.
        /// </summary>
        public void PauseAnimation()
        {
            play_status = 0;
            need_upload = true;
        }

        public void ResumeAnimation()
        {
            play_status = 1;
        }

        public int GetCurrentAnimation()
        {
            return current_anim;
        }

        public int GetCurrentAnimationFrame()
        {
            return current_aframe;
        }

        /// <summary>
        /// Vertical comes first, then horizontal.
        /// </summary>
        public void SetFlip(bool flip_vert, bool flip_horz)
        {
	        fv=flip_vert;
	        fh=flip_horz;
        }

        public void Update(GameTime time, GraphicsDeviceManager dev)
        {
            if (play_status == 1)
            {
                bool frame_update = false;

                time_since_frame += (float)time.ElapsedGameTime.TotalSeconds;

                // frame_time is in sixtieths of a second. Example: a frame_time of 6 is 0.1 s, so
                // 0.25 s of elapsed time advances two steps and carries 0.05 s over.
                while (time_since_frame >= data.animations[current_anim].anim_frames[current_aframe].frame_time/60)
                {
                    frame_update = true;

                    time_since_frame -= data.animations[current_anim].anim_frames[current_aframe].frame_time/60;
                    current_aframe++;

                    // A non-looping animation stops on its last step instead of wrapping, and
                    // time_since_frame keeps the leftover time.
                    if (current_aframe == data.animations[current_anim].noaf)
                    {
                        if (data.animations[current_anim].loops)
                        {
                            current_aframe = 0;
                        }
                        else
                        {
                            play_status = 0;
                            current_aframe--;
				            break;
                        }
                    }
                }

                if (frame_update)
                {
                    UploadFrame(GetCurrentFrameIndex(),dev);
                    need_upload = false;
                }
            }

            if (need_upload)
            {
                UploadFrame(GetCurrentFrameIndex(),dev);
                need_upload = false;
            }		
	    }

        public void Draw(GraphicsDeviceManager dev)
        {
            if (tex != null)
            {
                // Each Draw creates and disposes a new SpriteBatch.
                SpriteBatch spriteBatch = new SpriteBatch(dev.GraphicsDevice);
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                // An origin of (0,0) makes rotation and scale pivot on the top-left corner;
                // non-premultiplied blending uses the stored alpha as it is.
                spriteBatch.Draw(tex, pos, null, Color.White, rotation, new Vector2(0,0), scale, (fv ? SpriteEffects.FlipVertically : SpriteEffects.None) | (fh ? SpriteEffects.FlipHorizontally : SpriteEffects.None),depth);
                spriteBatch.End();
                spriteBatch.Dispose();
            }
        }
    }
}
