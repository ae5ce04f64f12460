/*
 * Checks SwfSharp.XNA: GenerateShapeMesh is tested with no graphics device by summing the area of
 * the triangles it reports, and Renderer is tested in a real MonoGame window. DrawInAWindow loads
 * a built SWF, draws one instance on the back buffer and reads two pixels back, so each window
 * test picks one point inside the drawn shape and one outside. The window tests need a display.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwfSharp;
using SwfSharp.XNA;
using Xunit;

namespace Echoes.Tests
{
    public class SwfRendererTests
    {
        /// <summary>
        /// Builds a closed square as four straight curves whose control point equals their anchor,
        /// through the corners (x+size, y), (x+size, y+size), (x, y+size) and back to (x, y).
        /// </summary>
        static PathData Square(int x, int y, int size)
        {
            return new PathData { StartPoint = new PathData.Point(x, y), BezierCurves = new[] { (size, 0), (size, size), (0, size), (0, 0) }
                .Select(p => new PathData.BezierRecord { Control = new PathData.Point(x + p.Item1, y + p.Item2), Anchor = new PathData.Point(x + p.Item1, y + p.Item2) }).ToArray() };
        }

        [Fact]
        public void MeshesASquareWithASquareHoleIntoTrianglesOfItsArea()
        {
            double area = 0;
            // Outer square 2000 by 2000 is 4,000,000, less the 1000 by 1000 hole is 3,000,000;
            // each triangle adds half the absolute cross product of two edges, compared to 0
            // decimal places.
            SwfGeometryHelper.GenerateShapeMesh(new[] { Square(0, 0, 2000), Square(500, 500, 1000) }, 20,
                t => area += Math.Abs((t.v2.Position - t.v1.Position).ScalarCross(t.v3.Position - t.v1.Position)) / 2);
            Assert.Equal(3e6, area, 0);
        }

        /// <summary>Draws the SWF's tags through the Renderer in a window, and reads back the pixels at the two points.</summary>
        static (Color, Color) DrawInAWindow(SwfWriter tags, Point first, Point second)
        {
            using var game = new Microsoft.Xna.Framework.Game();
            // 550 by 400 pixels matches the 11000 by 8000 twip stage SwfWriter.File writes, at 20
            // twips a pixel.
            new GraphicsDeviceManager(game) { PreferredBackBufferWidth = 550, PreferredBackBufferHeight = 400, PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8 };
            // One frame is run so GraphicsDevice exists before the Renderer is built on it.
            game.RunOneFrame();
            SwfTemplate.LoadSwf(SwfWriter.File(tags, 1), 0).Create(new Renderer(game.GraphicsDevice)).Draw();

            Color[] a = new Color[1], b = new Color[1];
            game.GraphicsDevice.GetBackBufferData(new Rectangle(first.X, first.Y, 1, 1), a, 0, 1);
            game.GraphicsDevice.GetBackBufferData(new Rectangle(second.X, second.Y, 1, 1), b, 0, 1);
            return (a[0], b[0]);
        }

        /// <summary>Needs a display: run the tests under xvfb-run.</summary>
        [Fact]
        public void DrawsASolidRedShapeInAWindow()
        {
            // A red 2000-twip square, 100 pixels, is placed (0x06: character and matrix) at (100,
            // 200) twips, 5 by 10 pixels, so it covers pixels 5 to 105 across and 10 to 110 down;
            // (50, 50) is red and (300, 300) shows the background.
            var tags = new SwfWriter().Tag(9, new SwfWriter().RGB(0x20, 0x40, 0x60)).SolidShape(1, 255, 0, 0, 2000)
                .Tag(26, new SwfWriter().U8(0x06).U16(1).U16(1).Translate(100, 200)).Tag(1, new SwfWriter()).Tag(0, new SwfWriter());
            // inside the shape, and outside it
            Assert.Equal((Color.Red, new Color(0x20, 0x40, 0x60)), DrawInAWindow(tags, new Point(50, 50), new Point(300, 300)));
        }

        /// <summary>Needs a display: run the tests under xvfb-run.</summary>
        [Fact]
        public void DrawsInsideTheOuterMaskWhereAPoppedInnerMaskWas()
        {
            // Blue is 200 pixels, green 100 and red 300. Blue at depth 1 clips depths up to 4,
            // green at depth 2 clips up to 3, and red is placed plainly at depth 4, so green's
            // mask is popped before red, which is drawn only inside blue: red at (50, 50),
            // background at (250, 250) beyond blue.
            var tags = new SwfWriter().Tag(9, new SwfWriter().RGB(0x20, 0x40, 0x60)).SolidShape(1, 0, 0, 255, 4000).SolidShape(2, 0, 255, 0, 2000).SolidShape(3, 255, 0, 0, 6000)
                .Tag(26, new SwfWriter().U8(0x42).U16(1).U16(1).U16(4)).Tag(26, new SwfWriter().U8(0x42).U16(2).U16(2).U16(3))
                .Tag(26, new SwfWriter().U8(0x02).U16(4).U16(3)).Tag(1, new SwfWriter()).Tag(0, new SwfWriter());
            // where the inner mask was, and outside the outer mask
            Assert.Equal((Color.Red, new Color(0x20, 0x40, 0x60)), DrawInAWindow(tags, new Point(50, 50), new Point(250, 250)));
        }

        /// <summary>Needs a display: run the tests under xvfb-run.</summary>
        [Fact]
        public void MakesALineOfAPathWithoutEdges()
        {
            using var game = new Microsoft.Xna.Framework.Game();
            new GraphicsDeviceManager(game);
            game.RunOneFrame();
            var path = new PathData { StartPoint = new PathData.Point(100, 100), BezierCurves = new PathData.BezierRecord[0] };
            // A path with no edges; the test passes as long as CreateLine and Draw do not throw.
            new Renderer(game.GraphicsDevice).CreateLine(new[] { path }, 20, JoinStyle.Round, CapStyle.Round, CapStyle.Round, false, 1).Draw();
        }
    }
}
