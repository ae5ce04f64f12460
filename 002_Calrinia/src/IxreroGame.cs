using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Ixrero.GamerServices;

namespace Ixrero
{
    /// <summary>
    /// Base of the game: owns the graphics device manager and the gamer services, and pumps the Guide each frame.
    /// </summary>
    public class IxreroGame : Game
    {
        public static IxreroGame Instance { get; private set; }

        /// <summary>
        /// Name of the game's folder on the storage device.
        /// </summary>
        public static string GameName;

        public GraphicsDeviceManager GraphicsManager { get; private set; }
        public GamerServicesComponent GamerServices { get; private set; }

        public IxreroGame()
        {
            Instance = this;
            // GameName may be set before the game is constructed; if it is left null, the assembly
            // name is used as the storage folder name.
            if (GameName == null) { GameName = GetType().Assembly.GetName().Name; }
            GraphicsManager = new GraphicsDeviceManager(this);
            GamerServices = new GamerServicesComponent(this);
            // The component has to be in Components so that base.Update (reached through
            // BaseUpdate) updates the gamer services each frame.
            Components.Add(GamerServices);
        }

        protected override void Update(GameTime gameTime)
        {
            // The Guide is pumped first, before the overridable update, on every frame.
            GuideHelper.Update(gameTime);
            HBUpdate(gameTime);
        }

        /// <summary>
        /// Overrides must reach BaseUpdate, or the game's components, gamer services included, stop
        /// updating.
        /// </summary>
        protected virtual void HBUpdate(GameTime gameTime)
        {
            BaseUpdate(gameTime);
        }

        protected void BaseUpdate(GameTime gameTime)
        {
            base.Update(gameTime);
        }
    }
}
