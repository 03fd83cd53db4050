/*
 * Base of the objects the map draws, the player and the map chips. It holds the colour they draw
 * with, which MapManager sets through DrawColor, and the textures a subclass keeps by name.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MireMex
{
    public abstract class GameObject
    {
        protected Color color = Color.White;

        protected Dictionary<string, Texture2D> textureList;

        public Color DrawColor
        {
            get { return this.color; }
            set { this.color = value; }
        }

        public virtual void Initialize()
        {
        }

        public virtual void LoadContent(List<string> assetCodeList)
        {
        }

        public virtual void UnloadContent()
        {
        }

        public virtual void Update()
        {
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
        }
    }
}
