/*
 * Draws SWF content on a graphics device. It sets an orthographic projection over the stage,
 * passes transforms, colour transforms and fills to a shader effect loaded from an embedded
 * resource, and creates shape, line and cached image renderables. Masks use the stencil buffer: a
 * pushed mask is drawn with no colour writes and raises the stencil by one where it equals the
 * current depth, and content then draws only where the stencil equals the new depth. BeginDraw
 * must come first each frame, because it clears the stencil and resets the depth to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace SwfSharp.XNA
{
	public class Renderer : IRenderer
	{
		/// <summary>
		/// Mask shapes change only the stencil, never the colour.
		/// </summary>
		static readonly BlendState MaskBlend = new BlendState { ColorWriteChannels = ColorWriteChannels.None };
		/// <summary>The whole target in clip space, as a triangle strip.</summary>
		static readonly DefaultVertex[] FullTarget = { new DefaultVertex(new Vector3(-1, -1, 0), default), new DefaultVertex(new Vector3(1, -1, 0), default),
			new DefaultVertex(new Vector3(-1, 1, 0), default), new DefaultVertex(new Vector3(1, 1, 0), default) };
		static readonly VertexDeclaration FullTargetDecl = new VertexDeclaration(DefaultVertex.elements);
		readonly Dictionary<IImageDef, IImage> m_images = new Dictionary<IImageDef, IImage>();
		/// <summary>
		/// The number of masks currently pushed; content draws where the stencil equals this value.
		/// </summary>
		int m_maskDepth;

		public Renderer(GraphicsDevice device)
		{
			Device = device;
			Tolerance = 0.5f;
			RenderableCache = new Dictionary<PathData[], IRenderable>();
			using (var stream = typeof(Renderer).Assembly.GetManifestResourceStream("SwfSharp.XNA.SwfRendererEffect.mgfxo"))
			{
				var code = new byte[stream.Length];
				stream.ReadExactly(code);
				Effect = new SwfRendererEffect(device, code);
			}
		}

		public GraphicsDevice Device { get; private set; }
		/// <summary>Curve flattening tolerance in pixels (1/20 of the twips); must stay above 0.</summary>
		public float Tolerance { get; set; }
		public SwfRendererEffect Effect { get; private set; }
		public Dictionary<PathData[], IRenderable> RenderableCache { get; private set; }

		public void BeginDraw(Rect StageArea, RGBA StageColour)
		{
			// Bottom and Top go into the bottom and top slots, so the stage's Top maps to the top
			// of the target.
			Effect.ViewProj = Microsoft.Xna.Framework.Matrix.CreateOrthographicOffCenter(StageArea.Left, StageArea.Right, StageArea.Bottom, StageArea.Top, 0, 1);
			Device.Clear(ClearOptions.Target | ClearOptions.Stencil, StageColour.ToXna(), 1, 0);
			Device.BlendState = BlendState.AlphaBlend;
			Device.DepthStencilState = DepthStencilState.None;
			// No culling, so the winding of shape triangles does not matter.
			Device.RasterizerState = RasterizerState.CullNone;
			m_maskDepth = 0;
		}

		public void EndDraw() { }

		public IImage CreateImage(IImageDef data)
		{
			IImage image;
			if (!m_images.TryGetValue(data, out image))
				m_images[data] = image = new SwfImage(this, data);
			return image;
		}

		public IRenderable CreateShape(PathData[] data)
		{
			return new ShapeRenderable(this, data);
		}

		public IRenderable CreateLine(PathData[] data, uint Width, JoinStyle joins, CapStyle startCap, CapStyle endCap, bool IgnoreClose, float miterLimit)
		{
			return new LineRenderable(this, data, Width, joins, startCap, endCap, IgnoreClose, miterLimit);
		}

		public IMorphRenderable CreateMorphShape(PathData[] start, PathData[] end)
		{
			throw new NotSupportedException();
		}

		public void Set(BlendModes BlendMode) { }

		public void Set(Matrix MeshTransform)
		{
			Effect.World = MeshTransform.ToXna();
		}

		public void Set(ColorTransform ColourTransform)
		{
			Effect.ColourXForm = ColourTransform;
		}

		public void Set(IEnumerable<IFilter> SurfaceFilters) { }

		public void SetFill(IImage image, Matrix transform, bool IsClamped, bool PointSampled)
		{
			image.Apply();
			// The inverse maps stage positions into image pixels, and the scale turns those into
			// 0..1 texture coordinates; for a 64x32 image with an identity transform, (32,16)
			// becomes (0.5,0.5).
			Effect.TextureTransform = transform.Inverse().ToXna() * Microsoft.Xna.Framework.Matrix.CreateScale(1f / image.Width, 1f / image.Height, 1);
			Device.SamplerStates[0] = PointSampled ? (IsClamped ? SamplerState.PointClamp : SamplerState.PointWrap) : (IsClamped ? SamplerState.LinearClamp : SamplerState.LinearWrap);
		}

		public void SetFill(RGBA solidColour)
		{
			Effect.FillColour = solidColour.ToXna();
		}

		public void SetFill(GradientMode mode, Matrix transform, GradientRecord[] records, float focalPoint)
		{
			Effect.TextureTransform = transform.ToXna();
			// Ratios from 0 to 255 become 0 to 1, so 128 gives about 0.502; any mode other than
			// Linear is passed as true.
			Effect.SetFillGradient(records.Select(r => r.Colour), records.Select(r => r.Ratio / 255f), mode != GradientMode.Linear);
		}

		public void MaskPushBegin()
		{
			// Mask pixels drawn where the stencil equals the current depth go up by one.
			Device.DepthStencilState = Stencil(m_maskDepth, StencilOperation.Increment);
			Device.BlendState = MaskBlend;
		}

		public void MaskPushEnd()
		{
			// Example: from depth 0, mask A marks its pixels 1 and content draws only there; a
			// mask B pushed next marks its pixels that lie inside A as 2.
			Device.DepthStencilState = Stencil(++m_maskDepth, StencilOperation.Keep);
			Device.BlendState = BlendState.AlphaBlend;
		}

		public void MaskPop()
		{
			if (--m_maskDepth > 0)
			{
				// Bring what the popped mask marked back to the outer depth, over the whole target.
				var world = Effect.World;
				// World is set to the inverse of ViewProj for this one draw and put back
				// afterwards.
				Effect.World = Microsoft.Xna.Framework.Matrix.Invert(Effect.ViewProj);
				// Apply sends the changed World to the device before the draw.
				Effect.CurrentTechnique.Passes[0].Apply();
				// Less passes where the depth is below the stencil value, so after popping B from
				// depth 2, pixels at 2 become 1 and pixels at 1 or 0 stay as they are.
				Device.DepthStencilState = Stencil(m_maskDepth, StencilOperation.Replace, CompareFunction.Less);
				Device.BlendState = MaskBlend;
				Device.DrawUserPrimitives(PrimitiveType.TriangleStrip, FullTarget, 0, 2, FullTargetDecl);
				Device.BlendState = BlendState.AlphaBlend;
				Effect.World = world;
				Device.DepthStencilState = Stencil(m_maskDepth, StencilOperation.Keep);
			}
			else
			{
				// With the last mask gone, the stencil goes back to 0 and the test is switched
				// off, which matches the state BeginDraw leaves.
				Device.Clear(ClearOptions.Stencil, Microsoft.Xna.Framework.Color.Transparent, 1, 0);
				Device.DepthStencilState = DepthStencilState.None;
			}
		}

		/// <summary>Draws where the mask depth compares to the stencil by func (by default: equals it), doing op there.</summary>
		static DepthStencilState Stencil(int depth, StencilOperation op, CompareFunction func = CompareFunction.Equal)
		{
			return new DepthStencilState { DepthBufferEnable = false, StencilEnable = true, StencilFunction = func, ReferenceStencil = depth, StencilPass = op };
		}
	}
}
