/*
 * Declares the contracts that tie parsed definitions to live instances and to drawing. An
 * ICharacterDef builds an ICharacter bound to an owning ISprite. A sprite definition holds frames
 * of control tags that act on a sprite. All drawing goes through IRenderer, which creates
 * renderables and images from path and bitmap data and holds the blend, transform, colour, filter,
 * fill and mask state.
 */
using System;
using System.Collections.Generic;

namespace SwfSharp
{
    public interface ICharacter
    {
        BlendModes Blending { get; set; }
        string ClassName { get; set; }
        Matrix Xform { get; set; }
        ColorTransform ColourXForm { get; set; }
        float MorphRatio { get; set; }
        string Name { get; set; }
        ushort ClipDepth { get; set; }
        IFilter[] SurfaceFilters { get; set; }
        ISprite Parent { get; }
        /// <summary>
        /// currWorld and colXform carry the transform and colour transform passed down from the
        /// parent.
        /// </summary>
        void Draw(Matrix currWorld, ColorTransform colXform);
    }

    public interface ICharacterDef
    {
        /// <summary>
        /// The sprite is the owner the new instance is bound to; ShapeDef, for example, returns a
        /// new Shape built from itself and this sprite.
        /// </summary>
        ICharacter Instantiate(ISprite sprite);
    }

    public interface IControlTag
    {
        void StepIntoFrame(ISprite sprite);
    }

    public interface IImage : IDisposable
    {
        void Apply();
        int Width { get; }
        int Height { get; }
    }

    public interface IImageDef : ICharacterDef
    {
        ImageFormat Format { get; }
        /// <summary>
        /// Read only for Index8 data, where each byte of BitmapData is an index into this table.
        /// </summary>
        RGBA[] ColourTable { get; }
        byte[] BitmapData { get; }
        ushort Width { get; }
        ushort Height { get; }
    }

    public interface IMorphRenderable : IRenderable, IDisposable
    {
        float MorphAmount { get; set; }
    }

    public interface IRenderable : IDisposable
    {
        IRenderer Creator { get; }
        void Draw();
    }

    public interface IRenderer
    {
        /// <summary>
        /// The keys are PathData arrays, which compare by reference, so a hit needs the same array
        /// instance, not equal contents.
        /// </summary>
        Dictionary<PathData[], IRenderable> RenderableCache { get; }
        void BeginDraw(Rect StageArea, RGBA StageColour);
        void EndDraw();
        IImage CreateImage(IImageDef data);
        IRenderable CreateShape(PathData[] data);
        /// <summary>
        /// A line is built from the same PathData as a fill, plus stroke settings for width, joins,
        /// both end caps and the miter limit.
        /// </summary>
        IRenderable CreateLine(PathData[] data, uint Width, JoinStyle joins, CapStyle startCap, CapStyle endCap, bool IgnoreClose, float miterLimit);
        IMorphRenderable CreateMorphShape(PathData[] start, PathData[] end);
        void Set(BlendModes BlendMode);
        void Set(Matrix MeshTransform);
        void Set(ColorTransform ColourTransform);
        void Set(IEnumerable<IFilter> SurfaceFilters);
        void SetFill(IImage image, Matrix transform, bool IsClamped, bool PointSampled);
        void SetFill(RGBA solidColour);
        void SetFill(GradientMode mode, Matrix transform, GradientRecord[] records, float focalPoint);
        /// <summary>
        /// Three calls for masking: MaskPushBegin and MaskPushEnd enclose the mask content, and
        /// MaskPop removes it.
        /// </summary>
        void MaskPushBegin();
        void MaskPushEnd();
        void MaskPop();
    }

    public interface IRoot : ISprite, ICharacter
    {
        IRenderer Renderer { get; }
        RGBA BackgroundColour { get; set; }
        SwfTemplate Definition { get; }
        void Draw();
    }

    public interface ISprite : ICharacter
    {
        ISpriteDef Definition { get; }
        IRoot Root { get; }
        int CurrentFrame { get; set; }
        IEnumerable<ISprite> Children { get; }
        bool IsPlaying { get; set; }
        bool IsPlayingRecursive { get; set; }
        void Update(float deltaTime);
    }

    public interface ISpriteDef : ICharacterDef
    {
        /// <summary>
        /// The outer list has one entry per frame; each inner list holds the control tags for that
        /// frame, in order.
        /// </summary>
        List<List<IControlTag>> Frames { get; }
    }

    internal interface ISpriteInternal : ISprite, ICharacter
    {
        /// <summary>
        /// Child instances keyed by an int.
        /// </summary>
        Dictionary<int, ICharacter> Characters { get; }
    }

    /// <summary>
    /// Declares no members, so any type can be used as a filter.
    /// </summary>
    public interface IFilter
    {
    }

    internal interface IShapeDef : ICharacterDef
    {
    }
}
