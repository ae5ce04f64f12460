/*
 * Converts SwfSharp matrices, colours and points into XNA types and back. Colours in their XNA
 * forms carry premultiplied alpha.
 */
using Matrix = Microsoft.Xna.Framework.Matrix;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using Color = Microsoft.Xna.Framework.Color;

namespace SwfSharp.XNA
{
	internal static class Extensions
	{
		public static Microsoft.Xna.Framework.Matrix ToXna(this SwfSharp.Matrix mtx)
		{
			// The linear 2x2 part is transposed into XNA's row-vector layout, and mtx[0,2] and
			// mtx[1,2] go to the fourth row, where XNA keeps translation.
			return new Microsoft.Xna.Framework.Matrix(mtx[0, 0], mtx[1, 0], 0, 0,
							  mtx[0, 1], mtx[1, 1], 0, 0,
							  0, 0, 1, 0,
							  mtx[0, 2], mtx[1, 2], 0, 1);
		}

		public static Vector3 ToVec3(this RGBA colour)
		{
			return new Vector3(colour.R / 255f,
							   colour.G / 255f,
							   colour.B / 255f) * (colour.A / 255f);
		}

		public static Microsoft.Xna.Framework.Vector4 ToVec4(this RGBA colour)
		{
			return new Microsoft.Xna.Framework.Vector4(colour.ToVec3(), colour.A / 255f);
		}

		public static Color ToXna(this RGBA colour)
		{
			return new Color(colour.ToVec4());
		}

		public static RGBA ToSwf(this Color colour)
		{
			// Undoes premultiplication by dividing by alpha. For example, R=64 at A=128 gives
			// a≈0.502, so R becomes 127.
			float a = colour.A / 255f;
			return new RGBA { A = colour.A, 
							  R = (byte)(colour.R / a),
							  G = (byte)(colour.G / a),
							  B = (byte)(colour.B / a) };
		}

		public static Vector3 ToVec3(this PathData.Point pt)
		{
			return new Vector3(pt.X, pt.Y, 0f);
		}

		public static Vector3 ToVec3(this PathData.Point pt, float z)
		{
			return new Vector3(pt.X, pt.Y, z);
		}
	}
}
