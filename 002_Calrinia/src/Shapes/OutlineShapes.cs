using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Ixrero.Shapes
{

    /// <summary>
    /// A polyline through the stored points, offset by Position. Each segment is drawn as a 1x1
    /// white pixel stretched and rotated between two neighbouring points.
    /// </summary>
    public class PrimitiveOutlineShape : IDisposable
    {
        #region private variables
        private Texture2D pixel;
        private ArrayList vectors;
        private GraphicsDevice device;
        #endregion

        #region public variables
        /// <summary>
        /// Gets the number of vectors
        /// </summary>
        public int CountVectors
        {
            get { return vectors.Count; }
        }
        // holds the colour of the shape

        #endregion

        public Color Colour;
        public Vector2 Position;
        public float Depth;

        #region Constructors
        /// <summary>
        /// Constructor to create a circle, which is just as well as polygon with many sides
        /// </summary>
        protected PrimitiveOutlineShape(GraphicsDevice graphicsDevice, float radius, int sides)
        {
            device = graphicsDevice;
            //setup the 1 pixel texture;
            pixel = new Texture2D(graphicsDevice, 1, 1, false, SurfaceFormat.Color);
            pixel.SetData<Color>(new Color[] { Color.White });
            Colour = Color.White;
            Position = new Vector2(0f);
            Depth = 0f;
            vectors = new ArrayList();
            CreateCircle(radius, sides);
        }

        /// <summary>
        /// Constructor to create a line                
        /// </summary>
        protected PrimitiveOutlineShape(GraphicsDevice graphicsDevice, Vector2 point1, Vector2 point2)
        {
            device = graphicsDevice;

            //setup the 1 pixel texture;
            pixel = new Texture2D(graphicsDevice, 1, 1, false, SurfaceFormat.Color);
            pixel.SetData<Color>(new Color[] { Color.White });
            Colour = Color.White;
            Position = new Vector2(0f);
            Depth = 0f;
            vectors = new ArrayList();

            AddVector(point1);
            AddVector(point2);
        }

        /// <summary>
        /// No parameter constructor, allows you to define you own shapes.
        /// </summary>
        protected PrimitiveOutlineShape(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;

            //setup the 1 pixel texture;
            pixel = new Texture2D(graphicsDevice, 1, 1, false, SurfaceFormat.Color);
            pixel.SetData<Color>(new Color[] { Color.White });
            Colour = Color.White;
            Position = new Vector2(0f);
            Depth = 0f;
            vectors = new ArrayList();
        }
        #endregion

        #region Destructor

        ~PrimitiveOutlineShape()
        {
        }

        /// <summary>
        /// Frees the 1 pixel texture
        /// </summary>
        public void Dispose()
        {
            // Only the pixel texture belongs to the shape; the device is not disposed.
            pixel.Dispose();
        }

        #endregion

        #region public methods
        /// <summary>
        /// Adds a vector to the end of the list of vectors
        /// </summary>
        /// <param name="vector">the vector to add</param>
        public void AddVector(Vector2 vector)
        {
            vectors.Add(vector);
        }

        /// <summary>
        /// Inserts a vector into the specified place in the list of vectors
        /// </summary>
        /// <param name="index">the index at which to add this vector</param>
        /// <param name="vector">the vector to add</param>
        public void InsertVector(int index, Vector2 vector)
        {
            vectors.Insert(index, vector);
        }


        /// <summary>
        /// this function removes the vector specified
        /// </summary>
        /// <param name="vector">the vector to remove</param>
        public void RemoveVector(Vector2 vector)
        {
            vectors.Remove(vector);
        }

        /// <summary>
        /// this method removes the vector specified
        /// </summary>
        /// <param name="index">the index at which to remove the vector from</param>
        public void RemoveVector(int index)
        {
            vectors.RemoveAt(index);
        }

        /// <summary>
        /// this method clears the list of vectors
        /// </summary>
        public void ClearVectors()
        {
            vectors.Clear();
        }

        /// <summary>
        /// Renders the primitive
        /// </summary>
        /// <param name="spriteBatch">a spritebatch object to use for rendering
        /// this must be initialized</param>
        public void Render(SpriteBatch spriteBatch, BlendState blendMode)
        {
            // Records whether the batch is created here, so that only a batch made here is
            // disposed.
            bool NullSpriteBatchPassed = (spriteBatch == null) ? true : false;

            // With fewer than two points there is no segment, so the method returns before any
            // batch is created.
            if (vectors.Count < 2)
                return;

            // A batch that is passed in must not already be between Begin and End, because Render
            // calls Begin itself for each segment.
            if (spriteBatch == null)
            {
                spriteBatch = new SpriteBatch(device);
            }

            for (int i = 1; i < vectors.Count; i++)
            {
                Vector2 pt1 = (Vector2)vectors[i - 1];
                Vector2 pt2 = (Vector2)vectors[i];

                // For example, from (0,0) to (0,10) the distance is 10 and the angle is pi/2: the
                // pixel is stretched to 10x1 and turned to point down the screen.
                float distance = Vector2.Distance(pt1, pt2);

                float angle = (float)Math.Atan2(pt2.Y - pt1.Y, pt2.X - pt1.X);

                // I have to begin and end these, otherwise the rotation occurs around (0,0);
                spriteBatch.Begin(SpriteSortMode.Deferred, blendMode);
                spriteBatch.Draw(pixel,
                    Position + pt1,
                    null,
                    Colour,
                    angle,
                    Vector2.Zero,
                    new Vector2(distance, 1),
                    SpriteEffects.None,
                    Depth);
                spriteBatch.End();
            }

            if (NullSpriteBatchPassed)
                spriteBatch.Dispose();
        }

        /// <summary>
        /// This method allows you to set this up as the definition of a circle, defined by many lines
        /// </summary>
        public void CreateCircle(float radius, int sides)
        {

            // Rebuilding replaces every point, including any added by hand.
            vectors.Clear();

            float twoPi = (float)(Math.PI * 2.0f);
            float sideAngle = twoPi / (float)sides;

            // For example, 4 sides gives points at 0, pi/2, pi and 3pi/2, plus the closing point:
            // 5 points and 4 segments. With 0 sides the step is infinite, so only the point at
            // angle 0 and the closing point are added.
            for (float theta = 0; theta < twoPi; theta += sideAngle)
            {
                vectors.Add(new Vector2(radius * (float)Math.Cos(theta), radius * (float)Math.Sin(theta)));
            }

            // get round back to the beginning to loop it
            vectors.Add(new Vector2(radius * (float)Math.Cos(0), radius * (float)Math.Sin(0)));
        }
        #endregion
    }


    /// <summary>
    /// Keeps radius and sides so that changing either one rebuilds the circle with the other.
    /// </summary>
    public class OutlineCircle : PrimitiveOutlineShape
    {
        private float m_radius;
        private int m_sides;


        /// <summary>
        /// With radius 0 and 0 sides the base builds two points at the origin until Radius and
        /// Sides are set.
        /// </summary>
        public OutlineCircle(GraphicsDevice graphicsDevice): base(graphicsDevice, 0, 0)
        {
            m_radius = 0f;
            m_sides = 0;
        }


        public OutlineCircle(GraphicsDevice graphicsDevice, float radius, int sides)
            : base(graphicsDevice, radius, sides)
        {
            m_radius = radius;
            m_sides = sides;
        }

        public float Radius
        {
            get { return m_radius; }
            set
            {
                m_radius = value;
                // Each set rebuilds the whole point list and discards points added by hand.
                CreateCircle(m_radius, m_sides);
            }
        }

        public int Sides
        {
            get { return m_sides; }
            set
            {
                m_sides = value;
                CreateCircle(m_radius, m_sides);
            }
        }
    }
    public class SimpleLine : PrimitiveOutlineShape
    {
        public SimpleLine(GraphicsDevice graphicsDevice, Vector2 point1, Vector2 point2)
            : base(graphicsDevice, 0, 0)
        {
            Set(point1, point2);
        }

        private void Set(Vector2 point1, Vector2 point2)
        {
            ClearVectors();
            AddVector(point1);
            AddVector(point2);
        }
    }

    public class OutlineRectangle : PrimitiveOutlineShape
    {
        public OutlineRectangle(GraphicsDevice graphicsDevice,
            Vector2 point1, Vector2 point2, Vector2 point3, Vector2 point4)
            : base(graphicsDevice, 0, 0)
        {
            ClearVectors();
            AddVector(point1);
            AddVector(point2);
            AddVector(point3);
            AddVector(point4);
            // Repeating the first point closes the outline: 5 points, 4 edges.
            AddVector(point1);
        }

        private void Set(Vector2 point1, Vector2 point2, Vector2 point3, Vector2 point4)
        {
            ClearVectors();
            AddVector(point1);
            AddVector(point2);
            AddVector(point3);
            AddVector(point4);
            AddVector(point1);
        }
    }

    public class OutlineCurve3D : PrimitiveOutlineShape
    {
        public OutlineCurve3D(GraphicsDevice graphicsDevice, Curve3d curve, float step)
            : base(graphicsDevice, 0, 0)
        {
            CreateCurve(curve, step);
        }

        /// <summary>
        /// Until CreateCurve is called, this keeps the two origin points built by the base
        /// constructor.
        /// </summary>
        public OutlineCurve3D(GraphicsDevice graphicsDevice)
            : base(graphicsDevice, 0, 0)
        {
        }

        public void CreateCurve(Curve3d curve, float step)
        {
            ClearVectors();
            // Step must be positive. Z is dropped. With step 0.3 the samples are t = 0, 0.3, 0.6
            // and 0.9, and the end point is added after the loop.
            for (float t = 0; t < 1.0f; t = t + step)
            {
                Vector3 point = curve.GetPosition(t);
                AddVector(new Vector2(point.X, point.Y));
            }
            // The end point at t = 1 is always included, even when step does not divide 1 evenly.
            Vector3 end = curve.GetPosition(1.0f);
            AddVector(new Vector2(end.X, end.Y));
        }
    }

}
