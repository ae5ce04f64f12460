/*
 * Implements SwfSharp's IRenderer and IImage by writing things down instead of drawing. Most
 * methods append a label to Calls, and some also keep their arguments in Stage, Background, Fills,
 * Matrices, ColourXForms or Shapes, so a test can draw a template and then compare the order and
 * the values. Set(BlendModes), Set(filters), Apply and CreateMorphShape record nothing.
 * CreateImage hands back the recorder itself as the image.
 */
using System.Collections.Generic;
using SwfSharp;

namespace Echoes.Tests
{
    /// <summary>An IRenderer, as a caller of SwfSharp hands one in, that writes down every call it gets.</summary>
    class RecordingRenderer : IRenderer, IImage
    {
        /// <summary>
        /// Entries follow call order, and tests compare the whole list, so adding a Calls.Add to
        /// any method here changes the expected sequences in SwfTemplateTests.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public Rect Stage;
        public RGBA Background;
        public readonly List<RGBA> Fills = new List<RGBA>();
        public readonly List<Matrix> Matrices = new List<Matrix>();
        public readonly List<ColorTransform> ColourXForms = new List<ColorTransform>();
        public readonly List<PathData[]> Shapes = new List<PathData[]>();

        class Renderable : IRenderable
        {
            public IRenderer Creator { get; set; }
            /// <summary>
            /// Records through Creator, so Creator must be a RecordingRenderer, which CreateShape
            /// and CreateLine always set.
            /// </summary>
            public void Draw() { ((RecordingRenderer)Creator).Calls.Add("Draw"); }
            public void Dispose() { }
        }

        public Dictionary<PathData[], IRenderable> RenderableCache { get; } = new Dictionary<PathData[], IRenderable>();
        public void BeginDraw(Rect stage, RGBA colour) { Stage = stage; Background = colour; Calls.Add("BeginDraw"); }
        public void EndDraw() { Calls.Add("EndDraw"); }
        /// <summary>
        /// The label carries the definition's size, e.g. "CreateImage 2x2", but the returned image
        /// is this recorder, whose Width and Height are 0.
        /// </summary>
        public IImage CreateImage(IImageDef data) { Calls.Add("CreateImage " + data.Width + "x" + data.Height); return this; }
        public IRenderable CreateShape(PathData[] data) { Shapes.Add(data); Calls.Add("CreateShape"); return new Renderable { Creator = this }; }
        public IRenderable CreateLine(PathData[] data, uint width, JoinStyle joins, CapStyle startCap, CapStyle endCap, bool ignoreClose, float miterLimit) { Calls.Add("CreateLine " + width); return new Renderable { Creator = this }; }
        /// <summary>
        /// Returns null, so a caller that uses the morph renderable gets nothing to draw through.
        /// </summary>
        public IMorphRenderable CreateMorphShape(PathData[] start, PathData[] end) { return null; }
        public void Set(BlendModes mode) { }
        public void Set(Matrix m) { Matrices.Add(m); }
        public void Set(ColorTransform c) { ColourXForms.Add(c); }
        public void Set(IEnumerable<IFilter> filters) { }
        public void SetFill(IImage image, Matrix transform, bool clamped, bool point) { Calls.Add("SetFill image"); }
        public void SetFill(RGBA colour) { Fills.Add(colour); Calls.Add("SetFill"); }
        /// <summary>
        /// Gives labels such as "SetFill Linear 2" for a linear gradient with two records; records
        /// must not be null.
        /// </summary>
        public void SetFill(GradientMode mode, Matrix transform, GradientRecord[] records, float focalPoint) { Calls.Add("SetFill " + mode + " " + records.Length); }
        public void MaskPushBegin() { Calls.Add("MaskPushBegin"); }
        public void MaskPushEnd() { Calls.Add("MaskPushEnd"); }
        public void MaskPop() { Calls.Add("MaskPop"); }
        public void Apply() { }
        public int Width { get { return 0; } }
        public int Height { get { return 0; } }
        public void Dispose() { }
    }
}
