/*
 * Builds SWF files in memory with SwfWriter, loads them with SwfTemplate.LoadSwf and either reads
 * the template's characters or creates an instance on a RecordingRenderer, draws it and compares
 * the recorded calls and values. The tag codes used include 9 SetBackgroundColor, 2 DefineShape,
 * 36 DefineBitsLossless2, 39 DefineSprite, the place tags 4, 26 and 70, 1 ShowFrame and 0 End.
 * Together they cover the stage, fills, compressed files, image layout, masks, nested colour
 * transforms and sprite frames.
 */
using SwfSharp;
using Xunit;

namespace Echoes.Tests
{
    public class SwfTemplateTests
    {
        [Fact]
        public void LoadsAShapeAndDrawsItThroughTheRenderer()
        {
            var tags = new SwfWriter()
                .Tag(9, new SwfWriter().RGB(0x20, 0x40, 0x60))
                .SolidShape(1, 255, 0, 0, 2000)
                .Tag(26, new SwfWriter().U8(0x06).U16(1).U16(1).Translate(100, 200))
                .Tag(1, new SwfWriter())
                .Tag(0, new SwfWriter());
            SwfTemplate template = SwfTemplate.LoadSwf(SwfWriter.File(tags, 1), 0);
            var renderer = new RecordingRenderer();
            template.Create(renderer).Draw();

            // The stage rectangle comes from the header SwfWriter.File writes, in twips.
            Assert.Equal(11000, template.StageArea.Right);
            Assert.Equal(8000, template.StageArea.Bottom);
            Assert.Equal(8000, renderer.Stage.Bottom);
            Assert.Equal((0x20, 0x40, 0x60), (renderer.Background.R, renderer.Background.G, renderer.Background.B));
            RGBA fill = Assert.Single(renderer.Fills);
            Assert.Equal((255, 0, 0, 255), (fill.R, fill.G, fill.B, fill.A));
            // One CreateShape, then the red fill set just before the single Draw.
            Assert.Equal(new[] { "BeginDraw", "CreateShape", "SetFill", "Draw", "EndDraw" }, renderer.Calls);
        }

        [Fact]
        public void LoadsACompressedFileWithABodyOver64KWhole()
        {
            // Random bytes from the fixed seed 7 hardly compress, so the 65,536 pixel bytes keep
            // the compressed file over 64K on every run.
            var pixels = new byte[128 * 128 * 4];
            new System.Random(7).NextBytes(pixels);
            var tags = new SwfWriter().Image(3, 128, 128, pixels).SolidShape(1, 255, 0, 0, 2000).Tag(1, new SwfWriter()).Tag(0, new SwfWriter());
            // The 'C' signature makes File compress everything after the 8-byte header.
            var file = SwfWriter.File(tags, 1, 'C');
            SwfTemplate template = SwfTemplate.LoadSwf(file, 0);

            Assert.True(file.Length > 65536);
            RGBA last = ((IImageDef)template[3]).GetBitmapFlat()[128 * 128 - 1];
            // Pixels are stored as A, R, G, B, so the last four bytes of the array give the last
            // pixel's alpha, red, green and blue.
            Assert.Equal((pixels[^4], pixels[^3], pixels[^2], pixels[^1]), (last.A, last.R, last.G, last.B));
            Assert.True(template.Characters.ContainsKey(1));
        }

        [Fact]
        public void TheImageGridHoldsThePixelsOfTheFlatList()
        {
            // Two pixels in a row, 2 by 1; flat index 1 must be grid cell [1, 0], the second
            // column of the only row.
            var tags = new SwfWriter().Image(3, 2, 1, new byte[] { 255, 10, 20, 30, 128, 40, 50, 60 }).Tag(0, new SwfWriter());
            var image = (IImageDef)SwfTemplate.LoadSwf(SwfWriter.File(tags, 1), 0)[3];

            Assert.Equal(image.GetBitmapFlat()[1], image.GetBitmap()[1, 0]);
        }

        [Fact]
        public void AMaskClipsTheCharacterAtItsClipDepthAndIsPoppedAfterIt()
        {
            // Flags 0x42 place character 1 at depth 1 as a mask up to depth 2; the same bytes
            // serve in the sprite and on the main timeline.
            var mask = new SwfWriter().U8(0x42).U16(1).U16(1).U16(2);
            // Sprite 2 with one frame: the mask, then the shape at depth 2 under it.
            var sprite = new SwfWriter().U16(2).U16(1).Tag(26, mask).Tag(26, new SwfWriter().U8(0x02).U16(2).U16(1)).Tag(1, new SwfWriter()).Tag(0, new SwfWriter());
            var tags = new SwfWriter().SolidShape(1, 255, 0, 0, 2000).Tag(39, sprite)
                .Tag(26, mask).Tag(26, new SwfWriter().U8(0x02).U16(2).U16(2)).Tag(1, new SwfWriter()).Tag(0, new SwfWriter());
            var renderer = new RecordingRenderer();
            SwfTemplate.LoadSwf(SwfWriter.File(tags, 1), 0).Create(renderer).Draw();

            // The outer mask is drawn first, and the inner mask and the shape then reuse the one
            // created shape. A mask draw comes with no SetFill, and both masks pop after the
            // shape, inner then outer.
            Assert.Equal(new[] { "BeginDraw", "MaskPushBegin", "CreateShape", "Draw", "MaskPushEnd", "MaskPushBegin", "Draw", "MaskPushEnd",
                "SetFill", "Draw", "MaskPop", "MaskPop", "EndDraw" }, renderer.Calls);
        }

        [Fact]
        public void ANestedCharactersColourTransformComesBeforeItsParents()
        {
            // A transform with multiply terms only, 10 bits each: 128 in 8.8 fixed point is 0.5
            // for red, green and blue, and alpha stays at 256, 1.0.
            var half = new SwfWriter().UB(0, 1).UB(1, 1).UB(10, 4).SB(128, 10).SB(128, 10).SB(128, 10).SB(256, 10);
            var inner = new SwfWriter().U16(2).U16(1).Tag(26, new SwfWriter().U8(0x0A).U16(1).U16(1).Bytes(half.ToArray())).Tag(1, new SwfWriter()).Tag(0, new SwfWriter());
            var outer = new SwfWriter().U16(3).U16(1).Tag(26, new SwfWriter().U8(0x0A).U16(1).U16(2).Bytes(half.ToArray())).Tag(1, new SwfWriter()).Tag(0, new SwfWriter());
            // Add terms only: red +100, the rest 0.
            var plus100 = new SwfWriter().UB(1, 1).UB(0, 1).UB(10, 4).SB(100, 10).SB(0, 10).SB(0, 10).SB(0, 10);
            // The shape sits in inner at half, inner sits in outer at half, and outer is placed
            // with +100 (0x0A: character and colour transform).
            var tags = new SwfWriter().SolidShape(1, 255, 0, 0, 2000).Tag(39, inner).Tag(39, outer)
                .Tag(26, new SwfWriter().U8(0x0A).U16(1).U16(3).Bytes(plus100.ToArray())).Tag(1, new SwfWriter()).Tag(0, new SwfWriter());
            var renderer = new RecordingRenderer();
            SwfTemplate.LoadSwf(SwfWriter.File(tags, 1), 0).Create(renderer).Draw();

            ColorTransform shape = renderer.ColourXForms[^1];
            // The two halves give 0.5 × 0.5 = 0.25 on the shape, with the outer +100 applied after
            // them, so addR stays 100.
            Assert.Equal((0.25f, (short)100), (shape.mulR, shape.addR));
        }

        [Fact]
        public void ASpritePlacedWithoutAMatrixDrawsItsFramesAtItsPlace()
        {
            // Two frames: first a PlaceObject of character 1 at depth 1 at (100, 200), then a
            // PlaceObject3 (0x05: move and matrix) moving depth 1 to (300, 400).
            var sprite = new SwfWriter().U16(2).U16(2)
                .Tag(4, new SwfWriter().U16(1).U16(1).Translate(100, 200)).Tag(1, new SwfWriter())
                .Tag(70, new SwfWriter().U8(0x05).U8(0).U16(1).Translate(300, 400)).Tag(1, new SwfWriter()).Tag(0, new SwfWriter());
            var tags = new SwfWriter().SolidShape(1, 255, 0, 0, 2000).Tag(39, sprite)
                .Tag(26, new SwfWriter().U8(0x22).U16(1).U16(2).Bytes(new byte[] { (byte)'c', 0xE9, 0 }))
                .Tag(1, new SwfWriter()).Tag(0, new SwfWriter());
            var renderer = new RecordingRenderer();
            IRoot root = SwfTemplate.LoadSwf(SwfWriter.File(tags, 1, version: 5), 0).Create(renderer);
            root.Draw();
            // One step of 1/24 seconds is one frame at the file's 24 fps, so the second Draw shows
            // frame 2.
            root.Update(1 / 24f);
            root.Draw();

            Assert.Equal("c\u00e9", System.Linq.Enumerable.Single(root.Children).Name);
            // The first and second matrices are just the shape's own placements, scale 1, so the
            // sprite placed without a matrix adds none of its own.
            Assert.Equal((100f, 200f, 1f), (renderer.Matrices[0].M13, renderer.Matrices[0].M23, renderer.Matrices[0].M11));
            Assert.Equal((300f, 400f, 1f), (renderer.Matrices[1].M13, renderer.Matrices[1].M23, renderer.Matrices[1].M11));
        }

        [Fact]
        public void GradientAndBitmapFillsReachTheRendererWithoutAShowFrame()
        {
            // Two fill styles: 0x10, a linear gradient with a zero translation and two records,
            // red at ratio 0 and blue at 255; and 0x41, a clipped bitmap fill of character 3. The
            // final zero byte means no line styles.
            var fills = new SwfWriter().U8(2)
                .U8(0x10).Translate(0, 0).U8(2).U8(0).RGB(255, 0, 0).U8(255).RGB(0, 0, 255)
                .U8(0x41).U16(3).Translate(0, 0).U8(0);
            // Two fill bits and no line bits; the first square starts at the origin without a
            // MoveTo using fill 1, the second is at (2000, 0) with fill 2.
            var shape = new SwfWriter().U16(1).Rect(0, 4000, 0, 2000).Bytes(fills.ToArray()).UB(2, 4).UB(0, 4)
                .Square(0, 0, 2000, 1, 2, false).Square(2000, 0, 2000, 2, 2).UB(0, 6);
            // The timeline has no ShowFrame tag before End.
            var tags = new SwfWriter().Image(3, 2, 2, new byte[16]).Tag(8, new SwfWriter().U16(3).U16(0)).Tag(2, shape)
                .Tag(26, new SwfWriter().U8(0x02).U16(1).U16(1)).Tag(0, new SwfWriter());
            var renderer = new RecordingRenderer();
            SwfTemplate template = SwfTemplate.LoadSwf(SwfWriter.File(tags, 1), 0);
            template.Create(renderer).Draw();

            // The image is created only when its fill is set, after its shape.
            Assert.Equal(new[] { "BeginDraw", "CreateShape", "SetFill Linear 2", "Draw", "CreateShape", "CreateImage 2x2", "SetFill image", "Draw", "EndDraw" }, renderer.Calls);
            Assert.Equal((0f, 0f), (renderer.Shapes[0][0].StartPoint.X, renderer.Shapes[0][0].StartPoint.Y));
            // Only the image and the shape become characters, in the order 3 then 1.
            Assert.Equal(new ushort[] { 3, 1 }, template.Characters.Keys);
        }
    }
}
