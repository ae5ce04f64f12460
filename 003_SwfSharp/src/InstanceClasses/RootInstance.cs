/*
 * Top of the instance tree: holds the SwfTemplate and renderer, advances the main timeline from
 * accumulated elapsed time, and draws its characters in depth order with clip masks. Characters
 * maps depth to instance, and Children filters that map down to sprites. Each frame step runs the
 * new frame's control commands against this object and then advances every child sprite by one
 * frame period. The constructor starts at frame -1 and calls Update with exactly one frame period,
 * so frame 0's commands have already run when construction returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SwfSharp.StandardDefinitions;

namespace SwfSharp.InstanceClasses
{
	class RootInstance : IRoot, ISpriteInternal
	{
		readonly SwfTemplate m_def;
		readonly IRenderer m_renderer;

		/// <summary>
		/// Seconds received but not yet turned into frame steps; after Update it is below
		/// SecondsPerFrame.
		/// </summary>
		public float timeRemainder;

		ISpriteDef ISprite.Definition { get { return m_def; } }

		public ISprite Parent { get { return null; } }

		public IRoot Root { get { return this; } }

		public int CurrentFrame { get; set; }
		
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

		public IEnumerable<ISprite> Children
		{
			get { return Characters.Where(val => val.Value is ISprite).Select(pair => pair.Value as ISprite); }
		}

		public Dictionary<int, ICharacter> Characters { get { return m_characters; } }


		readonly Dictionary<int, ICharacter> m_characters = new Dictionary<int, ICharacter>();

		internal RootInstance(IRenderer renderer, SwfTemplate template)
		{
			m_def = template;
			m_renderer = renderer;
			IsPlaying = true;
			CurrentFrame = -1;
			Xform = Matrix.Identity;
			ColourXForm = ColorTransform.Identity;
			Update(m_def.SecondsPerFrame);
		}
		
		public void Update(float deltaTime)
		{
			if (IsPlaying)
			{
				var spf = m_def.SecondsPerFrame;
				timeRemainder += deltaTime;
				// Worked example: with SecondsPerFrame 0.04, a remainder of 0 and deltaTime 0.1,
				// the loop steps twice and leaves 0.02 for the next call.
				while (timeRemainder >= spf)
				{
					timeRemainder -= spf;
					var oldFrame = CurrentFrame++;
					// Wrapping to frame 0 clears all characters so the first frame rebuilds the
					// display list. With a one-frame timeline, oldFrame is already 0, so nothing
					// is cleared and no commands run again.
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
					// Children get one frame period per step rather than deltaTime, so nested
					// timelines advance in lockstep with this one.
					foreach (var child in Children)
						child.Update(spf);
				}
			}
		}

		public void Draw()
		{
			Draw(Matrix.Identity, ColorTransform.Identity);
		}

		public void Draw(Matrix currWorld, ColorTransform colXform)
		{
			if (m_renderer != null)
			{
				m_renderer.BeginDraw(m_def.StageArea, BackgroundColour);

				if (Characters.Count > 0)
				{
					currWorld *= Xform;
					// The array must reach the highest clip depth too, because a mask can name a
					// depth above the last character and its pop counter lives at that index.
					var maxIdx = Math.Max(Characters.Keys.Max(), Characters.Values.Max(c => (int)c.ClipDepth));
					var maskDepths = new int[maxIdx+1];

					colXform = ColourXForm * colXform;
					Root.Renderer.Set(colXform);

					// Depth 0 is never drawn because the loop starts at 1.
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
						// A mask drawn at depth d with ClipDepth c stays pushed while depths
						// d+1..c draw and is popped once depth c is passed. For example, a mask at
						// depth 2 with ClipDepth 5 clips depths 3, 4 and 5.
						while (maskDepths[i] > 0)
						{
							--maskDepths[i];
							Root.Renderer.MaskPop();
						}
					}
				}

				m_renderer.EndDraw();
			}
		}
		
		public RGBA BackgroundColour { get; set; }

		public SwfTemplate Definition { get { return m_def; } }
		
		public IRenderer Renderer { get { return m_renderer; } }
		
		public Matrix Xform { get; set; }

		/// <summary>
		/// The root has no placement attributes, so these members throw NotSupportedException on
		/// any get or set.
		/// </summary>
		public string Name { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public BlendModes Blending { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public string ClassName { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public ColorTransform ColourXForm { get; set; }
		public float MorphRatio { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public ushort ClipDepth { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public IFilter[] SurfaceFilters { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
	}
}
