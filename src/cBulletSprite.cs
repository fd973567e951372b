using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Scavenger
{
    /// <summary>
    /// A shot from the drone, the turret or an orb
    /// </summary>
    public class cBulletSprite
    {
        public Game1 Game;
        public Texture2D Texture;

        // Level pixels
        public Vector2 Position;
        // Radians, 0 is up
        public float Direction;
        // Pixels per update
        public float BulletSpeed = 2f;
        public bool HurtPlayer = false;
        public Color scopeColor = Color.White;
        public bool Dead = false;

        // Starts at the ship, heading where it faces
        public cBulletSprite(Game1 game, cSprite ship, Texture2D texture)
        {
            Game = game;
            Texture = texture;
            Position = ship.Position - game.ScreenCoord;
            Direction = ship.Direction;
        }

        // Screen position, in the same coordinates as the ship
        public Vector2 ActualPos
        {
            get { return Position + Game.ScreenCoord; }
        }

        public void Update(GameTime gameTime)
        {
            Position += new Vector2((float)Math.Cos(Direction - MathHelper.PiOver2), (float)Math.Sin(Direction - MathHelper.PiOver2)) * BulletSpeed;
            // Gone once it leaves the play area on screen
            Vector2 tPos = ActualPos;
            if (tPos.X < 0 || tPos.Y < 0 || tPos.X >= Game.ScreenWidth / 4 * 3 || tPos.Y >= Game.ScreenHeight) Dead = true;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Texture, ActualPos, null, scopeColor, Direction,
                new Vector2(Texture.Width / 2f, Texture.Height / 2f), 1f, SpriteEffects.None, 0.23f);
        }
    }
}
