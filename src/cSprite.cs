using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Scavenger
{
    /// <summary>
    /// The player's drone: a track texture with device layers drawn over it
    /// </summary>
    public class cSprite
    {
        public Game1 Game;
        public Texture2D Texture;
        // One texture and name per device layer, indexed by Game1's LAYER_ constants
        public Texture2D[] Textures = new Texture2D[Game1.LAYER_TOPMOST + 1];
        public string[] TextureName = new string[Game1.LAYER_TOPMOST + 1];

        // Screen pixels; the drone stays put while the world scrolls
        public Vector2 Position;
        public Vector2 Size;
        public Vector2 Velocity = Vector2.Zero;
        public float Speed = 0f;
        // Radians, 0 is up
        public float Direction = 0f;
        public bool Thrusting = false;

        // Track animation
        public int FrameCount = 0;
        public float TimePerFrame = 0.05f;
        public string BotType = "0";
        private int Frame = 0;
        private float FrameTime = 0f;

        // The frame size is kept by Game1, which does the movement
        public cSprite(Texture2D texture, Vector2 position, Vector2 size, int screenWidth, int screenHeight)
        {
            Texture = texture;
            Position = position;
            Size = size;
        }

        public void SetTextureLayer(int layer, string name)
        {
            Textures[layer] = Game.GetSprite(name);
            TextureName[layer] = name;
        }

        public void Update(GameTime gameTime)
        {
            if (!Thrusting) return;
            FrameTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (FrameTime >= TimePerFrame)
            {
                FrameTime -= TimePerFrame;
                Frame = (Frame + 1) % (FrameCount + 1);
                Texture = Game.GetSprite(@"bots\" + BotType + @"\robotrack" + Frame);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Texture, Position, null, Color.White, Direction,
                new Vector2(Texture.Width / 2f, Texture.Height / 2f), 1f, SpriteEffects.None, 0.25f);
            // Each layer sits at its own angle round the drone, so arms sharing a texture all show;
            // a higher layer is drawn above a lower one, the dome on top
            for (int i = 0; i <= Game1.LAYER_TOPMOST; i++)
            {
                if (Textures[i] == null) continue;
                spriteBatch.Draw(Textures[i], Position, null, Color.White, Direction + i * MathHelper.TwoPi / (Game1.LAYER_TOPMOST + 1),
                    new Vector2(Textures[i].Width / 2f, Textures[i].Height / 2f), 1f, SpriteEffects.None, 0.25f + i * 0.004f);
            }
        }
    }
}
