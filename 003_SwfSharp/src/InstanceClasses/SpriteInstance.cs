/*
 * Nested sprite instance that runs its own SpriteDef timeline and draws its characters with the
 * same depth and clip-mask scheme as the root. Frame timing comes from the root definition's
 * SecondsPerFrame. Frames come from this sprite's own definition. The parent calls Update with one
 * frame period per step it takes. Characters maps depth to instance, and Children is the sprite
 * subset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SwfSharp.StandardDefinitions;

namespace SwfSharp.InstanceClasses
{
	class Sprite : ISpriteInternal
	{
		readonly SpriteDef m_def;
		readonly ISprite m_parent;
		readonly Dictionary<int, ICharacter> m_children = new Dictionary<int, ICharacter>();
		/// <summary>
		/// Seconds not yet consumed by frame steps.
		/// </summary>
		float timeRemainder;

		public Sprite(SpriteDef def, ISprite parent)
		{
			m_def = def;
			m_parent = parent;
			Xform = Matrix.Identity;
			ColourXForm = ColorTransform.Identity;
			// Starting at -1 makes the first step enter frame 0. Unlike the root, nothing runs
			// here, so frame 0's commands run on the first Update from the parent.
			CurrentFrame = -1;
			IsPlaying = true;
		}
		public BlendModes Blending { get; set; }
		public string ClassName { get; set; }
		public Matrix Xform { get; set; }
		public ColorTransform ColourXForm { get; set; }
		public float MorphRatio { get; set; }
		public string Name { get; set; }
		public ushort ClipDepth { get; set; }
		public IFilter[] SurfaceFilters { get; set; }
		public ISprite Parent { get { return m_parent; } }
		public void Draw(Matrix currWorld, ColorTransform colXform)
		{
			// With no renderer or no characters, nothing is drawn and no renderer state is set.
			if (Root.Renderer != null && Characters.Count > 0)
			{
				// Local transform is applied before the parent's world transform.
				currWorld *= Xform;
				// Sized to cover the largest clip depth as well as the largest depth, because mask
				// pop counters are indexed by clip depth.
				var maxIdx = Math.Max(Characters.Keys.Max(), Characters.Values.Max(c => (int)c.ClipDepth));
				var maskDepths = new int[maxIdx + 1];

				colXform = ColourXForm * colXform;
				Root.Renderer.Set(colXform);

				for (int i = 1; i <= maxIdx; ++i)
				{
					ICharacter inst;
					if (Characters.TryGetValue(i, out inst))
					{
						if (inst.ClipDepth == 0)
							inst.Draw(currWorld, colXform);
						else
						{
							Root.Renderer.MaskPushBegin();
							inst.Draw(currWorld, colXform);
							Root.Renderer.MaskPushEnd();
							++maskDepths[inst.ClipDepth];
						}
					}

					// Pops every mask whose ClipDepth equals the current depth, after that depth
					// has been drawn.
					while (maskDepths[i] > 0)
					{
						--maskDepths[i];
						Root.Renderer.MaskPop();
					}
				}
			}
		}

		public Dictionary<int, ICharacter> Characters { get { return m_children; } }

		public ISpriteDef Definition { get { return m_def; } }
		public IRoot Root
		{
			// Walks up the parent chain until a parent is the root.
			get { return Parent is IRoot ? Parent as IRoot : Parent.Root; }
		}
		public int CurrentFrame { get; set; }

		public IEnumerable<ISprite> Children
		{
			get { return Characters.Where(val => val.Value is ISprite).Select( pair => pair.Value as ISprite ); }
		}
		public bool IsPlaying { get; set; }
		public bool IsPlayingRecursive
		{
			get
			{
				if (IsPlaying) return true;
				foreach (var child in Children)
				{
					if (child.IsPlayingRecursive)
						return true;
				}
				return false;
			}
			set
			{
				IsPlaying = value;
				foreach (var child in Children)
					child.IsPlayingRecursive = value;
			}
		}
		public void Update(float deltaTime)
		{
			if (IsPlaying)
			{
				var spf = Root.Definition.SecondsPerFrame;
				timeRemainder += deltaTime;
				while (timeRemainder >= spf)
				{
					timeRemainder -= spf;
					var oldFrame = CurrentFrame++;
					// On wrap the display list is cleared, except for a one-frame sprite, which
					// keeps its characters and does not rerun frame 0.
					if (CurrentFrame >= m_def.Frames.Count)
					{
						CurrentFrame = 0;
						if (oldFrame != CurrentFrame)
							Characters.Clear();
					}
					if (oldFrame != CurrentFrame)
					{
						foreach (var cmd in m_def.Frames[CurrentFrame])
							cmd.StepIntoFrame(this);
					}
					// Each step passes exactly one frame period to child sprites.
					foreach (var child in Children)
						child.Update(spf);
				}
			}
		}
	}
}
