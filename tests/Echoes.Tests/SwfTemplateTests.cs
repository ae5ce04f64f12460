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

            Assert.Equal(11000, template.StageArea.Right);
            Assert.Equal(8000, template.StageArea.Bottom);
            Assert.Equal(8000, renderer.Stage.Bottom);
            Assert.Equal((0x20, 0x40, 0x60), (renderer.Background.R, renderer.Background.G, renderer.Background.B));
            RGBA fill = Assert.Single(renderer.Fills);
            Assert.Equal((255, 0, 0, 255), (fill.R, fill.G, fill.B, fill.A));
            Assert.Equal(new[] { "BeginDraw", "CreateShape", "SetFill", "Draw", "EndDraw" }, renderer.Calls);
        }
    }
}
