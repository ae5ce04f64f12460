// Stands in for MonoGame's effect compiler (mgfxc needs Windows): packs GLSL shaders, their parameters, constant buffers,
// samplers and techniques into MGFX version 10, OpenGL profile (what Effect(GraphicsDevice, byte[]) reads), and wraps the
// game's effects in .xnb for the ContentManager. Run from the repository root: dotnet run --project stubs/tools/Mgfx
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

class Shader
{
	public bool Vertex;
	public string Glsl;
	public string[] Uniforms = new string[0];   // parameters in the shader's vs_/ps_uniforms_vec4 array, in order
	public string Texture;                      // parameter bound to sampler ps_s0 (texture slot 0)
	public (string Name, byte Usage)[] Attributes = new (string, byte)[0];
}

static class Mgfx
{
	const string PassThrough = "uniform sampler2D ps_s0;\nvarying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n\n" +
		"void main()\n{\n\tgl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;\n}\n";

	static void Main(string[] args)
	{
		string swf = "004_SwfSharpXNA360/Content/SwfRendererEffect", fx = "001_iPad635/Content/Effects/";
		File.WriteAllBytes(swf + ".mgfxo", Effect(new[] { "float4x4 ViewProj", "float4x4 World", "float4x4 TextureMat", "float2 OffsetScale",
			"float4 ColourXForm[2]", "float4 FillColour", "texture FillTexture", "int FillAddressMode", "int FillFilter", "int GradientType",
			"float4 GradientColours[16]", "float GradientRatios[16]", "int GradientCount" }, new[] {
			new Shader { Vertex = true, Glsl = File.ReadAllText(swf + ".vert.glsl"), Uniforms = new[] { "ViewProj", "World", "TextureMat", "OffsetScale" },
				Attributes = new[] { ("vs_v0", (byte)0), ("vs_v1", (byte)2) } },
			new Shader { Glsl = File.ReadAllText(swf + ".frag.glsl"), Texture = "FillTexture",
				Uniforms = new[] { "ColourXForm", "FillColour", "GradientType", "GradientCount", "GradientColours", "GradientRatios" } } },
			("Swf", 0, 1)));
		var sprite = new[] { new Shader { Glsl = PassThrough, Texture = "Texture" } };
		File.WriteAllBytes(fx + "alphaMap.xnb", Xnb(Effect(new[] { "texture Texture", "float time", "float timeReverse", "float4 alphaInfo" },
			sprite, ("warp", -1, 0), ("warpAlpha", -1, 0))));
		File.WriteAllBytes(fx + "BumpEffect.xnb", Xnb(Effect(new[] { "texture Texture", "float4 SpriteScreenCorners", "float2 ViewportDimensions",
			"float refractionStrength", "float innerRingRadius", "float WaveFrequency", "float WaveOffset" }, sprite, ("WaveySingleRing", -1, 0))));
	}

	// "type Name" or "type Name[n]" -> class (0 scalar, 1 vector, 2 matrix, 3 object), type (2 int, 3 float, 7 Texture2D), rows, columns, elements
	static (string Name, byte Class, byte Type, byte Rows, byte Cols, int Count) Parse(string p)
	{
		string[] s = p.Split(' ', '[', ']');
		int count = s.Length > 2 ? int.Parse(s[2]) : 0;
		switch (s[0])
		{
			case "float": return (s[1], 0, 3, 1, 1, count);
			case "int": return (s[1], 0, 2, 1, 1, count);
			case "float2": return (s[1], 1, 3, 1, 2, count);
			case "float4": return (s[1], 1, 3, 1, 4, count);
			case "float4x4": return (s[1], 2, 3, 4, 4, count);
			default: return (s[1], 3, 7, 0, 0, 0);
		}
	}

	static byte[] Effect(string[] parameters, Shader[] shaders, params (string Name, int Vs, int Ps)[] techniques)
	{
		var pars = parameters.Select(Parse).ToList();
		var cbuffers = shaders.Where(s => s.Uniforms.Length > 0).ToList();
		var ms = new MemoryStream();
		var w = new BinaryWriter(ms);
		w.Write(Encoding.ASCII.GetBytes("MGFX"));
		w.Write((byte)10);
		w.Write((byte)0);
		w.Write(Encoding.ASCII.GetBytes(string.Join("|", parameters.Concat(shaders.Select(s => s.Glsl)).Concat(techniques.Select(t => t.Name))))
			.Aggregate(-2128831035, (h, b) => (h ^ b) * 16777619));
		var declarations = new Dictionary<Shader, string>();
		w.Write(cbuffers.Count);
		foreach (var s in cbuffers)
		{
			string name = (s.Vertex ? "vs" : "ps") + "_uniforms_vec4";
			int slot = 0;
			var offsets = new List<(int, int)>();
			foreach (var u in s.Uniforms)
			{
				var p = pars.First(q => q.Name == u);
				offsets.Add((pars.IndexOf(p), slot * 16));
				slot += Math.Max(p.Count, 1) * (p.Class == 2 ? p.Cols : p.Rows);
			}
			declarations[s] = "uniform vec4 " + name + "[" + slot + "];\n";
			w.Write(name);
			w.Write((short)(slot * 16));
			w.Write(offsets.Count);
			foreach (var (index, offset) in offsets)
			{
				w.Write(index);
				w.Write((ushort)offset);
			}
		}
		w.Write(shaders.Length);
		foreach (var s in shaders)
		{
			w.Write(s.Vertex);
			byte[] code = Encoding.ASCII.GetBytes((declarations.TryGetValue(s, out var d) ? d : "") + s.Glsl);
			w.Write(code.Length);
			w.Write(code);
			w.Write((byte)(s.Texture != null ? 1 : 0));
			if (s.Texture != null)
			{
				w.Write(new byte[] { 0, 0, 0, 0 });   // Sampler2D, texture slot 0, sampler slot 0, no sampler state
				w.Write("ps_s0");
				w.Write((byte)pars.FindIndex(q => q.Name == s.Texture));
			}
			w.Write((byte)(declarations.ContainsKey(s) ? 1 : 0));
			if (declarations.ContainsKey(s))
				w.Write((byte)cbuffers.IndexOf(s));
			w.Write((byte)s.Attributes.Length);
			foreach (var a in s.Attributes)
			{
				w.Write(a.Name);
				w.Write(a.Usage);
				w.Write((byte)0);
				w.Write((short)0);
			}
		}
		w.Write(pars.Count);
		foreach (var p in pars)
			WriteParameter(w, p.Name, p.Class, p.Type, p.Rows, p.Cols, p.Count);
		w.Write(techniques.Length);
		foreach (var t in techniques)
		{
			w.Write(t.Name);
			w.Write(0);           // annotations
			// Every technique gets exactly one pass, named P0, with no render states. mgfxc
			// instead writes each pass that the effect source declares, along with its states.
			w.Write(1);           // passes
			w.Write("P0");
			w.Write(0);
			w.Write(t.Vs);
			w.Write(t.Ps);
			w.Write(new byte[3]); // no blend, depth-stencil or rasterizer state
		}
		w.Write(Encoding.ASCII.GetBytes("MGFX"));
		return ms.ToArray();
	}

	static void WriteParameter(BinaryWriter w, string name, byte cls, byte type, byte rows, byte cols, int count)
	{
		w.Write(cls);
		w.Write(type);
		w.Write(name);
		w.Write("");              // semantic
		w.Write(0);               // annotations
		w.Write(rows);
		w.Write(cols);
		w.Write(count);           // elements
		for (int i = 0; i < count; i++)
			WriteParameter(w, "", cls, type, rows, cols, 0);
		w.Write(0);               // struct members
		if (count == 0 && type != 7)
			w.Write(new byte[rows * cols * 4]);
	}

	// XNB (DesktopGL, version 5, uncompressed) holding one object read by EffectReader: int length + MGFX bytes.
	static byte[] Xnb(byte[] mgfx)
	{
		var ms = new MemoryStream();
		var w = new BinaryWriter(ms);
		w.Write(Encoding.ASCII.GetBytes("XNBd"));
		w.Write((byte)5);
		w.Write((byte)0);
		w.Write(0);
		w.Write7BitEncodedInt(1);
		w.Write("Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework");
		w.Write(0);
		w.Write7BitEncodedInt(0); // shared resources
		w.Write7BitEncodedInt(1); // type reader 1
		w.Write(mgfx.Length);
		w.Write(mgfx);
		w.Seek(6, SeekOrigin.Begin);
		w.Write((int)ms.Length);
		return ms.ToArray();
	}
}
