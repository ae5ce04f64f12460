/*
 * Shared value types and unit conversions for decoding SWF data. These are twip and fixed-point
 * conversions plus Rect, RGBA, Matrix and ColorTransform, each with readers that pull fields from
 * a BitPacker in stream order. Matrix is a 2x3 affine transform whose translation stays in twips
 * as read. ColorTransform holds per-channel multipliers and additive offsets. Both define * so the
 * instances can combine a parent's transform with a child's while drawing.
 */
using System;
using System.Linq;
using System.Text;

namespace SwfSharp
{
	public static class Extensions
	{
		/// <summary>
		/// Twips are twentieths of a unit; for example, 30 twips becomes 1.5.
		/// </summary>
		public static float Twip2Float(this long twips)
		{
			return twips / 20f;
		}

		public static float Twip2Float(this ulong twips)
		{
			return twips / 20f;
		}

		public static float Twip2Float(this int twips)
		{
			return twips / 20f;
		}

		public static float Twip2Float(this uint twips)
		{
			return twips / 20f;
		}

		public static float Twip2Float(this short twips)
		{
			return twips / 20f;
		}

		public static float Twip2Float(this ushort twips)
		{
			return twips / 20f;
		}

		public static float Twip2Float(this sbyte twips)
		{
			return twips / 20f;
		}

		public static float Twip2Float(this byte twips)
		{
			return twips / 20f;
		}

		/// <summary>
		/// Rounds half up. For example, 1.52 gives 30.4 + 0.5, which floors to 30, and -0.025 gives
		/// -0.5 + 0.5, which floors to 0.
		/// </summary>
		public static int Float2Twip(this float pos)
		{
			return (int)Math.Floor(pos * 20.0f + 0.5f);
		}

		/// <summary>
		/// Reads a 32-bit value as 16.16 fixed point; for example, 0x00018000 (98304) gives 1.5.
		/// </summary>
		public static float Fixed2Float(this int value)
		{
			return (value / (float)(1 << 8) / (1 << 8));
		}

		/// <summary>
		/// Reads a 16-bit value as 8.8 fixed point; for example, 0x0180 (384) gives 1.5.
		/// </summary>
		public static float Fixed2Float(this short value)
		{
			return (value / (float)(1 << 8));
		}

		public static float Fixed2Float(this uint value)
		{
			return (value / (float)(1 << 8) / (1 << 8));
		}

		public static float Fixed2Float(this ushort value)
		{
			return (value / (float)(1 << 8));
		}
	}


	public struct Rect
	{
		/// <summary>Minimum x value, defines the left edge of the rectangle</summary> 
		public int Left;
		/// <summary>Maximum x value, defines the right edge of the rectangle</summary>
		public int Right;
		/// <summary>Minimum y value, defines the top edge of the rectangle</summary>
		public int Top;
		/// <summary>Maximum y value, defines the bottom edge fo the rectangle</summary>
		public int Bottom;

		public int Width { get { return Right - Left; } }

		public int Height { get { return Bottom - Top; } }

		/// <summary>
		/// Starts on a byte boundary, reads a 5-bit field width, then reads four fields of that
		/// width in the order left, right, top, bottom.
		/// </summary>
		internal void Read(BitPacker packer)
		{
			packer.ByteAlign();
			byte nBits;
			packer.ReadPacked(out nBits, 5);
			packer.ReadPacked(out Left, nBits);
			packer.ReadPacked(out Right, nBits);
			packer.ReadPacked(out Top, nBits);
			packer.ReadPacked(out Bottom, nBits);
		}

		/// <summary>
		/// Prints as "Left, Top; Right, Bottom".
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append(Left);
			builder.Append(", ");
			builder.Append(Top);
			builder.Append("; ");
			builder.Append(Right);
			builder.Append(", ");
			builder.Append(Bottom);
			return builder.ToString();
		}
	}

	public struct RGBA
	{
		public byte R, G, B, A;

		internal void ReadRGBA(BitPacker packer)
		{
			packer.Read(out R);
			packer.Read(out G);
			packer.Read(out B);
			packer.Read(out A);
		}

		internal void ReadARGB(BitPacker packer)
		{
			packer.Read(out A);
			packer.Read(out R);
			packer.Read(out G);
			packer.Read(out B);
		}

		internal void ReadRGB(BitPacker packer)
		{
			// Colours read without alpha are fully opaque.
			A = 255;
			packer.Read(out R);
			packer.Read(out G);
			packer.Read(out B);
		}
		/// <summary>
		/// Packs the colour as ARGB and prints 8 hex digits; for example, A=255, R=16, G=32, B=48
		/// prints FF102030.
		/// </summary>
		public override string ToString()
		{
			return ((A << 24) | (R << 16) | (G << 8) | B).ToString("X8");
		}
	}

	/// <summary>
	/// The first row maps x as M11*x + M12*y + M13, and the second row maps y as M21*x + M22*y +
	/// M23; the implied third row is 0 0 1.
	/// </summary>
	public struct Matrix
	{
		public float M11, M12, M13;
		public float M21, M22, M23;

		public static Matrix Identity { get { return _Identity; } }

		private static Matrix _Identity = new Matrix(1, 0, 0, 0, 1, 0);

		/// <summary>
		/// Accepts only rows 0 to 1 and columns 0 to 2; any other index throws
		/// IndexOutOfRangeException.
		/// </summary>
		public float this[int row, int column]
		{
			get
			{
				switch (row)
				{
					case 0:
						switch (column)
						{
							case 0: return M11;
							case 1: return M12;
							case 2: return M13;
						}
						break;

					case 1:
						switch (column)
						{
							case 0: return M21;
							case 1: return M22;
							case 2: return M23;
						}
						break;
				}
				throw new IndexOutOfRangeException();
			}
			set
			{
				switch (row)
				{
					case 0:
						switch (column)
						{
							case 0: M11 = value; return;
							case 1: M12 = value; return;
							case 2: M13 = value; return;
						}
						break;

					case 1:
						switch (column)
						{
							case 0: M21 = value; return;
							case 1: M22 = value; return;
							case 2: M23 = value; return;
						}
						break;
				}
				throw new IndexOutOfRangeException();
			}
		}

		public Matrix(Matrix copy)
		{
			this.M11 = copy.M11; this.M12 = copy.M12; this.M13 = copy.M13;
			this.M21 = copy.M21; this.M22 = copy.M22; this.M23 = copy.M23;
		}

		public Matrix(float _00, float _01, float _02, float _10, float _11, float _12)
		{
			this.M11 = _00; this.M12 = _01; this.M13 = _02;
			this.M21 = _10; this.M22 = _11; this.M23 = _12;
		}

		public static Matrix Inverse(Matrix rhs)
		{
			return rhs.Inverse();
		}

		public Matrix Inverse()
		{
			// Uses the reciprocal of the 2x2 determinant. A determinant of zero gives infinite or
			// NaN entries rather than an exception.
			float det = 1.0f / (M11 * M22 - M12 * M21);
			return new Matrix(M22 * det, -M12 * det, (M12 * M23 - M22 * M13) * det,
				-M21 * det, M11 * det, -(M11 * M23 - M21 * M13) * det);
		}

		/// <summary>
		/// The result applies rhs first and then lhs, so currWorld * Xform places a child in its
		/// parent's space. The translation becomes lhs's linear part times rhs's translation plus
		/// lhs's translation.
		/// </summary>
		public static Matrix operator *(Matrix lhs, Matrix rhs)
		{
			return new Matrix(lhs[0, 0] * rhs[0, 0] + lhs[0, 1] * rhs[1, 0], lhs[0, 0] * rhs[0, 1] + lhs[0, 1] * rhs[1, 1], lhs[0, 0] * rhs[0, 2] + lhs[0, 1] * rhs[1, 2] + lhs[0, 2],
							  lhs[1, 0] * rhs[0, 0] + lhs[1, 1] * rhs[1, 0], lhs[1, 0] * rhs[0, 1] + lhs[1, 1] * rhs[1, 1], lhs[1, 0] * rhs[0, 2] + lhs[1, 1] * rhs[1, 2] + lhs[1, 2]);
		}

		public static Matrix operator *(Matrix lhs, float rhs)
		{
			return new Matrix(lhs.M11 * rhs, lhs.M12 * rhs, lhs.M13 * rhs,
							  lhs.M21 * rhs, lhs.M22 * rhs, lhs.M23 * rhs);
		}

		public static Matrix operator *(float lhs, Matrix rhs)
		{
			return new Matrix(lhs * rhs.M11, lhs * rhs.M12, lhs * rhs.M13,
							  lhs * rhs.M21, lhs * rhs.M22, lhs * rhs.M23);
		}

		public static Matrix operator /(Matrix lhs, float rhs)
		{
			return lhs * (1 / rhs);
		}

		/// <summary>
		/// Reads an optional scale pair and an optional rotate/skew pair, each with its own 5-bit
		/// width and defaulting to identity when absent, and then a translation that is always
		/// present.
		/// </summary>
		internal void Read(BitPacker data)
		{
			data.ByteAlign();
			int yes_no;
			data.ReadPacked(out yes_no, 1);
			byte num_bits;
			if (yes_no != 0)
			{
				data.ReadPacked(out num_bits, 5);
				data.ReadFixedPointPacked(out M11, num_bits);
				data.ReadFixedPointPacked(out M22, num_bits);
			}
			else
			{
				M11 = 1.0f;
				M22 = 1.0f;
			}
			
			data.ReadPacked(out yes_no, 1);
			if (yes_no != 0)
			{
				data.ReadPacked(out num_bits, 5);
				// The first rotate/skew value read goes to M21 and the second to M12.
				data.ReadFixedPointPacked(out M21, num_bits);
				data.ReadFixedPointPacked(out M12, num_bits);
			}
			else
			{
				M12 = 0.0f;
				M21 = 0.0f;
			}
			
			data.ReadPacked(out num_bits, 5);
			int transX, transY;
			data.ReadPacked(out transX, num_bits);
			data.ReadPacked(out transY, num_bits);
			// Translation is stored as raw twips, not converted with Twip2Float.
			M13 = transX;
			M23 = transY;
		}
	}

	public struct ColorTransform
	{
		public float mulR, mulG, mulB, mulA;
		public short addR, addG, addB, addA;

		public static ColorTransform Identity { get { return _Identity; } }

		private static ColorTransform _Identity = new ColorTransform(1, 1, 1, 1, 0, 0, 0, 0);

		public ColorTransform(float MulR, float MulG, float MulB, float MulA, short AddR, short AddG, short AddB, short AddA)
		{
			mulR = MulR;
			mulG = MulG;
			mulB = MulB;
			mulA = MulA;
			addR = AddR;
			addG = AddG;
			addB = AddB;
			addA = AddA;
		}

		/// <summary>
		/// The result applies lhs first and then rhs. The offsets are rhs.mul * lhs.add + rhs.add,
		/// truncated to short. For example, lhs add 10 followed by rhs mul 0.5 and add 20 gives 0.5
		/// * 10 + 20 = 25.
		/// </summary>
		public static ColorTransform operator *(ColorTransform lhs, ColorTransform rhs)
		{
			return new ColorTransform(lhs.mulR * rhs.mulR, lhs.mulG * rhs.mulG, lhs.mulB * rhs.mulB, lhs.mulA * rhs.mulA, (short)(rhs.mulR * lhs.addR + rhs.addR), (short)(rhs.mulG * lhs.addG + rhs.addG), (short)(rhs.mulB * lhs.addB + rhs.addB), (short)(rhs.mulA * lhs.addA + rhs.addA));
		}

		/// <summary>
		/// The add flag is read before the mult flag, and both share one 4-bit field width.
		/// Multipliers are 8.8 fixed point.
		/// </summary>
		internal void Read(BitPacker data)
		{
			data.ByteAlign();
			bool has_add;
			data.ReadPacked(out has_add, 1);
			bool has_mult;
			data.ReadPacked(out has_mult, 1);
			byte num_bit;
			data.ReadPacked(out num_bit, 4);

			if (has_mult)
			{
				short mul;
				data.ReadPacked(out mul, num_bit);
				mulR = mul.Fixed2Float();
				data.ReadPacked(out mul, num_bit);
				mulG = mul.Fixed2Float();
				data.ReadPacked(out mul, num_bit);
				mulB = mul.Fixed2Float();
			}
			else
			{
				mulR = 1.0f;
				mulG = 1.0f;
				mulB = 1.0f;
			}

			if (has_add)
			{
				data.ReadPacked(out addR, num_bit);
				data.ReadPacked(out addG, num_bit);
				data.ReadPacked(out addB, num_bit);
			}
			else
			{
				addR = 0;
				addG = 0;
				addB = 0;
			}
			// This variant carries no alpha, so the alpha channel is left as identity.
			mulA = 1;
			addA = 0;
		}

		/// <summary>
		/// Same layout as Read, but each group has a fourth alpha value after blue.
		/// </summary>
		internal void ReadWithAlpha(BitPacker data)
		{
			data.ByteAlign();
			bool has_add;
			data.ReadPacked(out has_add, 1);
			bool has_mult;
			data.ReadPacked(out has_mult, 1);
			byte num_bit;
			data.ReadPacked(out num_bit, 4);

			if (has_mult)
			{
				short mul;
				data.ReadPacked(out mul, num_bit);
				mulR = mul.Fixed2Float();
				data.ReadPacked(out mul, num_bit);
				mulG = mul.Fixed2Float();
				data.ReadPacked(out mul, num_bit);
				mulB = mul.Fixed2Float();
				data.ReadPacked(out mul, num_bit);
				mulA = mul.Fixed2Float();
			}
			else
			{
				mulR = 1.0f;
				mulG = 1.0f;
				mulB = 1.0f;
				mulA = 1.0f;
			}

			if (has_add)
			{
				data.ReadPacked(out addR, num_bit);
				data.ReadPacked(out addG, num_bit);
				data.ReadPacked(out addB, num_bit);
				data.ReadPacked(out addA, num_bit);
			}
			else
			{
				addR = 0;
				addG = 0;
				addB = 0;
				addA = 0;
			}
		}
	}
}
