/*
 * Draws one shape definition through the root's renderer. It sets the combined world transform. It
 * sets colour transform, blending and filters only for ordinary shapes; a non-zero ClipDepth means
 * the shape is being drawn as a mask, so that state and the fill styles are skipped. For each path
 * it takes a renderable from the renderer's cache, keyed by the path data, creating a fill shape
 * or a stroked line on a miss. It then applies the style and draws the renderable.
 */
using System;
using SwfSharp.StandardDefinitions;

namespace SwfSharp.InstanceClasses
{
	class Shape : ICharacter
	{
		private readonly ShapeDef m_def;
		private readonly ISprite m_parent;

		public Shape(ShapeDef def, ISprite parent)
		{
			m_def = def;
			m_parent = parent;
			Blending = BlendModes.Normal;
			ClassName = null;
			Xform = Matrix.Identity;
			ColourXForm = ColorTransform.Identity;
			MorphRatio = 0.0f;
			Name = null;
			ClipDepth = 0;
			SurfaceFilters = new IFilter[0];
		}

		public void Draw(Matrix currWorld, ColorTransform colXform)
		{
			var renderer = Parent.Root.Renderer;
			var def = Parent.Root.Definition;
			renderer.Set(currWorld * Xform);
			if (ClipDepth == 0)
			{
				renderer.Set(ColourXForm * colXform);
				renderer.Set(Blending);
				renderer.Set(SurfaceFilters);
			}

			for (int i = 0; i < m_def.paths.Length; ++i)
			{
				IRenderable r = null;
				FillStyle style;
				if (m_def.paths[i].IsFillPath)
				{
					// Out-of-range style indices are clamped to the last entry. For example, Style
					// 7 with three fill styles uses index 2.
					style = m_def.fillStyles[Math.Min(m_def.paths[i].Style, m_def.fillStyles.Length - 1)];
					// A cached null entry is treated as a miss and rebuilt.
					if (!renderer.RenderableCache.TryGetValue(m_def.paths[i].Data, out r) || r == null)
						renderer.RenderableCache[m_def.paths[i].Data] = r = renderer.CreateShape(m_def.paths[i].Data);
				}
				else
				{
					var lineStyle = m_def.lineStyles[Math.Min(m_def.paths[i].Style, m_def.lineStyles.Length - 1)];
					style = lineStyle.Style;
					if (!renderer.RenderableCache.TryGetValue(m_def.paths[i].Data, out r) || r == null)
						renderer.RenderableCache[m_def.paths[i].Data] = r = renderer.CreateLine(m_def.paths[i].Data, lineStyle.Width, lineStyle.Joins, lineStyle.StartCap, lineStyle.EndCap, lineStyle.NoClose, lineStyle.MiterLimitFactor);
				}
				if (ClipDepth == 0)
				{
					IImageDef img;
					// A BitmapId with no matching character leaves img null, so the style is
					// applied without an image.
					def.Characters.TryGetValue(style.BitmapId, out img);
					if (img != null)
						style.Apply(renderer, renderer.CreateImage(img));
					else
						style.Apply(renderer, null);
				}
				if (r != null)
					r.Draw();
			}
		}
		public BlendModes Blending { get; set; }
		public string ClassName { get; set; }
		public Matrix Xform { get; set; }
		public ColorTransform ColourXForm { get; set; }
		/// <summary>
		/// Morphing is not applied here: reads always return 0 and writes are ignored.
		/// </summary>
		public float MorphRatio
		{
			get { return 0.0f; }
			set { }
		}
		public string Name { get; set; }
		public ushort ClipDepth { get; set; }
		public IFilter[] SurfaceFilters { get; set; }
		public ISprite Parent { get { return m_parent; } }
	}
}
