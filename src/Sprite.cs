using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Xbox360Game4
{
    /// <summary>
    /// A texture drawn at a position. Position is a field, so its X and Y can be set one by one.
    /// </summary>
    public class Sprite
    {
        public Vector2 Position;
        private Texture2D texture;

        public void LoadContent(ContentManager contentManager, string assetName)
        {
            texture = contentManager.Load<Texture2D>(assetName);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(texture, Position, Color.White);
        }
    }
}
