using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Scavenger
{
    /// <summary>
    /// An object on the level: scrap, acid, orbs, rubble, logs, flair and doors
    /// </summary>
    public class cMovSprite
    {
        public Game1 Game;
        public Texture2D Texture;
        public string TextureDesc;

        // Level pixels (tile * 16)
        public Vector2 Position;
        public Vector2 OriginalLoc;
        public Vector2 TargetLoc;

        public bool Stationery = false;
        public bool Solid = false;
        public bool Hurts = false;
        public bool Drillable = false;
        public bool WaitForPlayer = false;
        public bool Move = false;
        public bool FireAtPlayer = false;

        public int DrillLevel = 0;
        public int LockLevel = 0;
        public int AudioShow = 0;
        // Turret hits an orb takes
        public int Health = 3;
        // Seconds between an orb's shots
        public float ROF = 1f;
        private float LastFired = 0f;

        public cMovSprite(Game1 game, cSprite ship, Texture2D texture, string textureDesc)
        {
            Game = game;
            Texture = texture;
            TextureDesc = textureDesc;
        }

        // Screen position, in the same coordinates as the ship
        public Vector2 ActualPos
        {
            get { return Position + Game.ScreenCoord; }
        }

        public void Update(GameTime gameTime)
        {
            // Doors wait shut until opened, then slide one tile and stay there
            if (!Stationery && WaitForPlayer)
            {
                if (!Move) Position = OriginalLoc;
                else if (Position != TargetLoc)
                {
                    Vector2 tStep = TargetLoc - Position;
                    if (tStep.Length() > 1f) tStep.Normalize();
                    Position += tStep;
                }
            }
            // Orbs fire while the drone is in range
            if (FireAtPlayer)
            {
                if (!Game.NearPlayer(Position, 3)) FireAtPlayer = false;
                else if (Game.TotalElapsed >= LastFired + ROF)
                {
                    Game.EmitEnemyBullet(gameTime, Position, new Vector2(Texture.Width / 2, Texture.Height / 2));
                    LastFired = Game.TotalElapsed;
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Texture, ActualPos, null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.21f);
        }
    }
}
