/*
 * Draws a fixed vertex array with a BasicEffect, placing it by its own scale, yaw/pitch/roll and
 * position on top of a world matrix the caller supplies. The vertex declaration, vertex buffer and
 * effect are created lazily on the first Draw. They are released whenever the graphics device
 * raises DeviceLost, DeviceReset or Disposing, so the next Draw rebuilds them from the kept vertex
 * array. Dispose unhooks those device events and releases the resources, and a second Dispose
 * returns at once because the device reference has been cleared.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Ixrero
{
    public class BasicRenderable : IDisposable
    {
        private int drawOrder = 0;
        /// <summary>
        /// Setting raises DrawOrderChanged every time, even when the new value equals the old one.
        /// </summary>
        public int DrawOrder
        {
            get
            {
                return drawOrder;
            }
            set
            {
                drawOrder = value;
                if (DrawOrderChanged != null)
                {
                    DrawOrderChanged(this, new System.EventArgs());
                }
            }
        }

        private bool visible = true;
        /// <summary>
        /// As with DrawOrder, setting raises VisibleChanged whether or not the value changed.
        /// </summary>
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
                if (VisibleChanged != null)
                {
                    VisibleChanged(this, new System.EventArgs());
                }
            }
        }

        /// <summary>
        /// vdecl, vbuff and shaderEffect are null until the first Draw and become null again after
        /// any of the three device events.
        /// </summary>
        private GraphicsDevice device;
        private VertexDeclaration vdecl;
        private VertexBuffer vbuff;
        /// <summary>
        /// The caller's array is kept by reference and uploaded only when the buffer is built, so
        /// edits made to it afterwards reach the GPU only after the next device event forces a
        /// rebuild.
        /// </summary>
        private BasicVertex[] verts;
        private PrimitiveType type;
        private BasicEffect shaderEffect;
        public BasicEffect Effect
        {
            get
            {
                return shaderEffect;
            }
        }


        public GraphicsDevice GraphicsDevice
        {
            get
            {
                return device;
            }
        }
        public PrimitiveType PrimitiveType
        {
            get
            {
                return type;
            }
        }
        public BasicVertex[] Verticies
        {
            get
            {
                return verts;
            }
        }

        /// <summary>
        /// Scale starts at 1 on each axis, so a new renderable draws at the size its vertices give.
        /// </summary>
        private Vector3 scale = new Vector3(1, 1, 1);
        private Vector3 pos = Vector3.Zero;
        private Vector3 rotation = Vector3.Zero; //3d rotation (pitch roll yaw)
        public Vector3 Scale
        {
            get
            {
                return scale;
            }
            set
            {
                scale = value;
            }
        }
        public Vector3 Position
        {
            get
            {
                return pos;
            }
            set
            {
                pos = value;
            }
        }
        /// <summary>
        /// Yaw, Pitch and Roll are stored in rotation's Y, Z and X components respectively, and
        /// Draw reads them back through these properties in yaw, pitch, roll order.
        /// </summary>
        public float Yaw
        {
            get
            {
                return rotation.Y;
            }
            set
            {
                rotation.Y = value;
            }
        }
        public float Pitch
        {
            get
            {
                return rotation.Z;
            }
            set
            {
                rotation.Z = value;
            }
        }
        public float Roll
        {
            get
            {
                return rotation.X;
            }
            set
            {
                rotation.X = value;
            }
        }

        /// <summary>
        /// Only the arguments are stored here and no GPU resource is made until Draw. One handler
        /// serves DeviceLost, DeviceReset and Disposing, so any of them drops the lazily built
        /// resources.
        /// </summary>
        public BasicRenderable(GraphicsDevice graphicsDevice, BasicVertex[] verticies, PrimitiveType pt)
        {

            device = graphicsDevice;
            type = pt;
            verts = verticies;

            GraphicsDevice.DeviceLost += GraphicsDevice_DeviceLost;
            GraphicsDevice.DeviceReset += GraphicsDevice_DeviceLost;
            GraphicsDevice.Disposing += GraphicsDevice_DeviceLost;
        }

        /// <summary>
        /// Disposes and nulls each resource that exists, so it can run any number of times, and
        /// Draw's null check on vbuff then rebuilds all three.
        /// </summary>
        void GraphicsDevice_DeviceLost(object sender, EventArgs e)
        {
            if (vdecl != null)
            {
                vdecl.Dispose();
                vdecl = null;
            }
            if (vbuff != null)
            {
                vbuff.Dispose();
                vbuff = null;
            }
            if (shaderEffect != null)
            {
                shaderEffect.Dispose();
                shaderEffect = null;
            }
        }
        /// <summary>
        /// Dispose's null check on device makes this a no-op when Dispose was already called.
        /// </summary>
        ~BasicRenderable()
        {
            Dispose();
        }

        public void Draw(Matrix World, Matrix View, Matrix Projection)
        {

            // A null vbuff means either the first draw or a device event since the last one, and
            // all three resources are rebuilt together.
            if (vbuff == null)
            {
                vdecl = new VertexDeclaration(BasicVertex.Elements);
                vbuff = new VertexBuffer(GraphicsDevice, typeof(BasicVertex), verts.Length, BufferUsage.WriteOnly);
                vbuff.SetData<BasicVertex>(verts);
                shaderEffect = new BasicEffect(GraphicsDevice);
                shaderEffect.FogEnabled = false;
            }
            if (vbuff != null)
            {
                int PrimCount;
                // Converts the vertex count to a primitive count for the topology. With 6 vertices
                // this gives LineList 3, LineStrip 5, TriangleStrip 4, TriangleList 2 and
                // PointList 6. In the list cases integer division drops leftover vertices.
                switch (PrimitiveType)
                {
                    case PrimitiveType.LineList:
                        PrimCount = Verticies.Length / 2;
                        break;
                    case PrimitiveType.LineStrip:
                        PrimCount = Verticies.Length - 1;
                        break;
                    case PrimitiveType.TriangleStrip:
                        PrimCount = Verticies.Length - 2;
                        break;
                    case PrimitiveType.TriangleList:
                        PrimCount = Verticies.Length / 3;
                        break;
                    case PrimitiveType.PointList:
                    default:
                        PrimCount = Verticies.Length;
                        break;
                }



                // Scale is applied first, then rotation, then translation to Position, and the
                // caller's World last, so the caller's matrix acts as a parent transform.
                shaderEffect.World = Matrix.CreateScale(Scale) * Matrix.CreateFromYawPitchRoll(Yaw, Pitch, Roll) * Matrix.CreateTranslation(Position) * World;
                shaderEffect.View = View;
                shaderEffect.Projection = Projection;

                // render the mesh
                this.GraphicsDevice.SetVertexBuffer(vbuff);

                // Each pass of the effect's current technique is applied before drawing from
                // vertex 0.
                foreach (EffectPass pass in shaderEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();

                    this.GraphicsDevice.DrawPrimitives(PrimitiveType, 0, PrimCount);
                }
            }
        }

        /// <summary>
        /// Unhooks all three handlers, then calls the handler directly to free the resources, and
        /// clears device so a repeat call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (device == null)
            {
                return;
            }
            GraphicsDevice.DeviceLost -= GraphicsDevice_DeviceLost;
            GraphicsDevice.DeviceReset -= GraphicsDevice_DeviceLost;
            GraphicsDevice.Disposing -= GraphicsDevice_DeviceLost;
            GraphicsDevice_DeviceLost(null, null);
            device = null;
        }

        public event EventHandler DrawOrderChanged;

        public event EventHandler VisibleChanged;




    }
}
