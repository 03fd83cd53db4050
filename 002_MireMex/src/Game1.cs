/*
 * Hosts the game loop. Each frame it polls input, advances sound by the elapsed seconds, and then
 * updates the scene manager. Each draw clears to black and lets the scene manager draw with one
 * shared sprite batch. Scene setup and content loading and unloading are passed straight to the
 * scene manager.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MireMex
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        public static string WindowsDropPath;
        public GraphicsDeviceManager GraphicsDeviceManager
        {
            get;
            private set;
        }
        SpriteBatch spriteBatch;

        SceneManager sceneManager;
        
        public Game1()
        {
            GraphicsDeviceManager = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            sceneManager = new SceneManager(this, null);
            // The back buffer is 960x544, which is the area DrawBG fills exactly.
            GraphicsDeviceManager.PreferredBackBufferWidth = 960;
            GraphicsDeviceManager.PreferredBackBufferHeight = 544;
            GraphicsDeviceManager.IsFullScreen = true;
            IsMouseVisible = true;
            // With this off, each Update gets the real elapsed time, which is passed on to the
            // sound manager.
            IsFixedTimeStep = false;
        }
        
        protected override void Initialize()
        {
            // This runs before base.Initialize, which is what calls LoadContent, so scenes are set
            // up before their content loads.
            sceneManager.Initialize();
            base.Initialize();
        }
        
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            sceneManager.LoadContent(Content);
        }
        
        protected override void UnloadContent()
        {
            sceneManager.UnloadContent();
        }
        
        protected override void Update(GameTime gameTime)
        {
            // Input is polled first so every scene sees this frame's state.
            InputManager.UpdateStatus();

            SoundManager.Instance.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

            sceneManager.Update(gameTime);

            base.Update(gameTime);
        }
        
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            sceneManager.Draw(gameTime, spriteBatch);

            base.Draw(gameTime);
        }
    }
}
