/*
 * Wraps a shader effect with typed properties for the SWF renderer's transforms, colour transform
 * and fill, which is a flat colour, a texture or a gradient. Parameter handles are looked up by
 * name once in Initialise, which both constructors call. FillColour, FillTexture and
 * SetFillGradient each rewrite the texture, colour and gradient parameters together, so the last
 * one called decides the fill. A 1x1 white texture is created here, bound when no fill texture is
 * given, and disposed with the effect.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SwfSharp.XNA
{
	public class SwfRendererEffect : Effect
	{
		private EffectParameter ViewProjMatParam;
		private EffectParameter WorldMatParam;
		private EffectParameter TextureMatParam;
		private EffectParameter OffsetScaleParam;
		private EffectParameter ColourXFormParam;

		private EffectParameter FillColourParam,
								FillTextureParam,
								FillAddressModeParam,
								FillFilterParam;

		private EffectParameter GradientType,
								GradientColours,
								GradientRatios,
								GradientCount;
		
		#region Initialise

		public SwfRendererEffect(GraphicsDevice graphicsDevice, Effect cloneSource)
		: base(cloneSource)
		{ Initialise(); }

		public SwfRendererEffect(GraphicsDevice graphicsDevice, byte[] effectCode)
		: base(graphicsDevice, effectCode)
		{ Initialise(); }

		#endregion

		#region Properties

		public Microsoft.Xna.Framework.Matrix ViewProj
		{
			get { return ViewProjMatParam.GetValueMatrix(); }
			set { ViewProjMatParam.SetValue(value); }
		}

		public Microsoft.Xna.Framework.Matrix World
		{
			get { return WorldMatParam.GetValueMatrix(); }
			set { WorldMatParam.SetValue(value); }
		}

		public Microsoft.Xna.Framework.Matrix TextureTransform
		{
			get { return TextureMatParam.GetValueMatrix(); }
			set { TextureMatParam.SetValue(value); }
		}

		public Vector2 OffsetScale
		{
			get { return OffsetScaleParam.GetValueVector2(); }
			set { OffsetScaleParam.SetValue(value); }
		}

		public Vector4[] ColourXFormVec4
		{
			get { return ColourXFormParam.GetValueVector4Array(); }
			set { ColourXFormParam.SetValue(value); }
		}

		public ColorTransform ColourXForm
		{
			get {
				// Element 0 holds the multipliers and element 1 the additive terms in 0..1, which
				// are scaled back to bytes. For example, 0.5 becomes 127.
				Vector4[] val = ColourXFormVec4;
				return new ColorTransform {
					mulR = val[0].X, mulG = val[0].Y, mulB = val[0].Z, mulA = val[0].W,
					addR = (byte)(val[1].X * 255f), addG = (byte)(val[1].Y * 255f), addB = (byte)(val[1].Z * 255f), addA = (byte)(val[1].W * 255f),
				};
			}
			set {
				// Additive terms are divided by 255 so they share the 0..1 range of the
				// multipliers. For example, addR 51 becomes 0.2.
				ColourXFormVec4 = new[] {
					new Vector4(value.mulR, value.mulG, value.mulB, value.mulA),
					new Vector4(value.addR / 255f, value.addG / 255f, value.addB / 255f, value.addA / 255f)
				};
			}
		}

		public Color FillColour
		{
			get { return new Color(FillColourParam.GetValueVector4()); }
			set
			{
				// A solid colour samples the white texture tinted by the colour, and the gradient
				// is reset to a single stop.
				FillTextureParam.SetValue(FillColourTexture);
				FillColourParam.SetValue(value.ToVector4());
				SetNoGradientFill();
			}
		}

		public Texture2D FillTexture
		{
			get { return FillTextureParam.GetValueTexture2D(); }
			set { 
				// A null value binds NullTexture. The colour is set to white so texels are not
				// tinted.
				if (value != null) 
					FillTextureParam.SetValue(value); 
				else
					FillTextureParam.SetValue(NullTexture);
				FillColourParam.SetValue(Color.White.ToVector4());
				SetNoGradientFill();
			}
		}

		public TextureAddressMode FillAddressMode
		{
			get { return (TextureAddressMode)FillAddressModeParam.GetValueInt32(); }
			set { FillAddressModeParam.SetValue((int)value); }
		}

		public TextureFilter FillFilter
		{
			get { return (TextureFilter)FillFilterParam.GetValueInt32(); }
			set { FillFilterParam.SetValue((int)value); }
		}

		public void SetFillGradient(System.Collections.Generic.IEnumerable<RGBA> colours, 
									System.Collections.Generic.IEnumerable<float> ratios, bool isRadial)
		{
			FillTextureParam.SetValue(FillColourTexture);
			FillColourParam.SetValue(Color.White.ToVector4());

			// Only as many stops as the shorter sequence are counted. For example, 3 colours and 2
			// ratios give a count of 2.
			GradientCount.SetValue(Math.Min(ratios.Count(), colours.Count()));
			// Radial gradients are flagged as 1 and linear gradients as 0.
			GradientType.SetValue(isRadial ? 1 : 0);
			GradientColours.SetValue(colours.Select(colour => colour.ToVec4()).ToArray());
			GradientRatios.SetValue(ratios.ToArray());
		}

		private void SetNoGradientFill()
		{
			// Resets the gradient to one white stop at ratio 1 with a count of 1.
			GradientColours.SetValue(new[] { Vector4.One });
			GradientRatios.SetValue(new[] { 1f });
			GradientCount.SetValue(1);
		}

		#endregion

		public Texture2D FillColourTexture { get; private set; }
		public Texture2D NullTexture { get; set; }
		private void Initialise()
		{
			ViewProjMatParam = Parameters["ViewProj"];
			WorldMatParam = Parameters["World"];
			TextureMatParam = Parameters["TextureMat"];
			OffsetScaleParam = Parameters["OffsetScale"];
			ColourXFormParam = Parameters["ColourXForm"];

			FillColourParam = Parameters["FillColour"];
			FillTextureParam = Parameters["FillTexture"];
			FillAddressModeParam = Parameters["FillAddressMode"];
			FillFilterParam = Parameters["FillFilter"];

			GradientType = Parameters["GradientType"];
			GradientColours = Parameters["GradientColours"];
			GradientRatios = Parameters["GradientRatios"];
			GradientCount = Parameters["GradientCount"];

			// A single white texel that colour and gradient fills sample. NullTexture starts out
			// pointing at it.
			FillColourTexture = new Texture2D(GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
			FillColourTexture.SetData<Color>(new[]{ Color.White });
			NullTexture = FillColourTexture;
			
			// Defaults are unscaled offsets, wrapping texture coordinates and linear filtering.
			OffsetScale = Vector2.One;
			FillAddressMode = TextureAddressMode.Wrap;
			FillFilter = TextureFilter.Linear;
		}

		protected override void Dispose(bool disposing)
		{
			// Only the texture created in Initialise is disposed. NullTexture can be reassigned,
			// and it is not disposed here.
			if (disposing)
				FillColourTexture.Dispose();
			base.Dispose(disposing);
		}
	}
}
