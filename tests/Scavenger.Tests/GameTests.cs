/*
 * Drives a real Game1 one frame at a time under xUnit, reading and setting its private fields and
 * calling its private methods by reflection. Keyboard input is faked by editing MonoGame's
 * internal list of pressed keys. Start replaces rnd with a seeded Random before the first frame,
 * runs that frame and releases every key. Place moves the drone by shifting ScreenCoord, because
 * the drone keeps a fixed screen position while the world scrolls under it. Each test then changes
 * state, runs frames (optionally pushing TotalElapsed ahead to get past timers) and asserts on the
 * level, sprites, health, scrap or game-over type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

// A MonoGame Game runs on one thread at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Scavenger.Tests
{
    // Each test runs the real Game1 with its real content, a frame at a time
    public class GameTests
    {
        /// <summary>
        /// Private and public instance members are both matched, because most of the state the
        /// tests touch is non-public.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        /// <summary>
        /// The tests move the drone back to this tile when it has to be away from the sprite under
        /// test.
        /// </summary>
        static readonly Point StartTile = new Point(11, 9);

        /// <summary>
        /// GetField returns null for an unknown name, so a renamed Game1 field shows up here as a
        /// NullReferenceException.
        /// </summary>
        static T Get<T>(Game1 g, string name) { return (T)typeof(Game1).GetField(name, Any).GetValue(g); }
        static void Set(Game1 g, string name, object value) { typeof(Game1).GetField(name, Any).SetValue(g, value); }
        /// <summary>
        /// The arguments must match the parameter types exactly, and any exception thrown inside
        /// the method arrives wrapped in a TargetInvocationException.
        /// </summary>
        static object Call(Game1 g, string name, params object[] args) { return typeof(Game1).GetMethod(name, Any).Invoke(g, args); }
        // MonoGame's Keyboard reads the pressed keys from this list
        static List<Keys> Pressed { get { return (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null); } }

        // Games stay referenced: a finalized Game tears down the graphics and sound that the next one uses
        static readonly List<Game1> Games = new List<Game1>();

        static Game1 Start()
        {
            Game1 g = new Game1();
            Games.Add(g);
            // The seed is set before the first frame runs, so the sprites the tests pick with
            // First and Single come out the same on every run.
            g.rnd = new Random(1);
            g.RunOneFrame();
            // The key list is static and shared by every game, so keys left held by an earlier
            // test are released here.
            Pressed.Clear();
            return g;
        }
        /// <summary>
        /// Adds skipSeconds to TotalElapsed before each frame, count × skipSeconds in all; for
        /// example, 5 frames at 0.2 add one second.
        /// </summary>
        static void Frames(Game1 g, int count, float skipSeconds = 0f)
        {
            for (int i = 0; i < count; i++)
            {
                g.TotalElapsed += skipSeconds;
                g.RunOneFrame();
            }
        }
        static List<cMovSprite> Sprites(Game1 g) { return Get<List<cMovSprite>>(g, "MoveSprites"); }
        static List<cBulletSprite> Bullets(Game1 g) { return Get<List<cBulletSprite>>(g, "BulletSprites"); }
        static cSprite Ship(Game1 g) { return Get<cSprite>(g, "ShipSprite"); }
        static int Health(Game1 g) { return Get<int>(g, "Health"); }
        /// <summary>
        /// Math.Floor is used rather than a cast so that negative pixels fall on tile -1 instead of
        /// tile 0. For example, (40, 17) gives (2, 1) and -4 gives -1.
        /// </summary>
        static Point Tile(Vector2 levelPixels) { return new Point((int)Math.Floor(levelPixels.X / 16), (int)Math.Floor(levelPixels.Y / 16)); }
        /// <summary>
        /// ShipLocation gives tiles as a Vector2, and the casts truncate them to whole tiles.
        /// </summary>
        static Point ShipTile(Game1 g) { Vector2 t = (Vector2)Call(g, "ShipLocation"); return new Point((int)t.X, (int)t.Y); }
        /// <summary>
        /// A tile counts as empty only when its wall id is 0 and MoveSpriteAtLevelLoc returns null
        /// for it.
        /// </summary>
        static bool Empty(Game1 g, Point p) { return Get<int[,]>(g, "level")[p.X, p.Y] == 0 && Call(g, "MoveSpriteAtLevelLoc", p.X, p.Y) == null; }

        // Puts the drone in the middle of a tile
        static void Place(Game1 g, Point p) { g.ScreenCoord = Ship(g).Position - new Vector2(p.X * 16 + 8, p.Y * 16 + 8); }

        // A floor tile with nothing on it next to the sprite, or null
        static Point? Beside(Game1 g, cMovSprite s)
        {
            Point t = Tile(s.Position);
            // Tries east, west, south and north in that order and returns the first empty tile, so
            // the same sprite always gives the same spot.
            foreach (Point d in new[] { new Point(1, 0), new Point(-1, 0), new Point(0, 1), new Point(0, -1) })
                if (Empty(g, t + d)) return t + d;
            return null;
        }
        static bool NoOrbNear(Game1 g, Point p)
        {
            // Looks for an orb in the 9 by 9 tile square centred on p, that is, at most 4 tiles
            // away on each axis.
            return !Sprites(g).Any(o => o.TextureDesc == "enemies\\evilorb" && Math.Abs(Tile(o.Position).X - p.X) <= 4 && Math.Abs(Tile(o.Position).Y - p.Y) <= 4);
        }

        [Fact]
        public void StartBuildsTheLevelAndPlacesTheDrone()
        {
            Game1 g = Start();
            int[,] level = Get<int[,]>(g, "level");
            int[,] overlay = Get<int[,]>(g, "levelO");
            int floor = 0, walls = 0, overlays = 0;
            // Floor may only appear within tiles 5 to 104 on both axes. Every other cell of the
            // 150 by 150 map must be wall.
            for (int x = 0; x < 150; x++)
                for (int y = 0; y < 150; y++)
                {
                    if (level[x, y] == 0)
                    {
                        floor++;
                        Assert.InRange(x, 5, 104);
                        Assert.InRange(y, 5, 104);
                        continue;
                    }
                    // Each wall id has to name a texture under the iron tileset.
                    Assert.StartsWith(@"leveltilesets\iron\", g.SpriteListID[level[x, y]]);
                    walls++;
                    if (overlay[x, y] >= 1) overlays++;
                }
            Assert.True(floor > 5000);
            // Rooms are walled round: every room corner is wall
            for (int r = 0; r < 5; r++)
                Assert.NotEqual(0, level[5 + r * 20, 5 + r * 20]);
            // About 17% of walls carry an RD overlay
            Assert.InRange(overlays / (float)walls, 0.12f, 0.22f);

            // Each kind of level sprite that generation places has to appear at least once,
            // including audio logs 1 to 9.
            List<string> descs = Sprites(g).Select(s => s.TextureDesc).ToList();
            foreach (string d in new[] { "usefuljunk", "enemies\\acid1", "enemies\\evilorb", "flair\\flair3" })
                Assert.Contains(d, descs);
            for (int i = 1; i <= 9; i++)
                Assert.Contains("audio\\audio0" + i, descs);
            Assert.Contains(descs, d => d.StartsWith("rubble"));
            Assert.Contains(descs, d => d.StartsWith("doors\\door_"));
            // Flair spots pick among flair0 to flair4
            Assert.True(descs.Where(d => d.StartsWith("flair\\flair") && d != "flair\\flair3").Distinct().Count() > 1);
            // Single requires exactly one captain's log, and it has to lie in the far corner room,
            // tiles 85 to 104.
            Point captain = Tile(Sprites(g).Single(s => s.TextureDesc == "audio\\audio10").Position);
            Assert.InRange(captain.X, 85, 104);
            Assert.InRange(captain.Y, 85, 104);

            Point ship = ShipTile(g);
            Assert.Equal(0, level[ship.X, ship.Y]);
            // The drone starts on a floor tile, and the test expects a negative result from
            // MoveSpriteTexAtLevelLoc for that tile.
            Assert.True((int)Call(g, "MoveSpriteTexAtLevelLoc", ship.X, ship.Y, true) < 0);
        }

        [Fact]
        public void SteeringTurnsAndThrustMoves()
        {
            Game1 g = Start();
            cSprite ship = Ship(g);
            Pressed.Add(Keys.D);
            // Holds D until the heading reaches a quarter turn, which is east because 0 is up. The
            // 200-frame cap makes a broken turn fail the test instead of hanging it.
            for (int i = 0; i < 200 && ship.Direction < MathHelper.PiOver2; i++) g.RunOneFrame();
            Pressed.Clear();
            Assert.True(ship.Direction >= MathHelper.PiOver2);

            // Gives the drone's position in level space, since movement shows up only as a change
            // in ScreenCoord.
            Vector2 before = ship.Position - g.ScreenCoord;
            Pressed.Add(Keys.W);
            Frames(g, 30);
            Pressed.Clear();
            Vector2 moved = ship.Position - g.ScreenCoord - before;
            // Builds the unit heading with 0 pointing up and y growing downward. Facing east gives
            // roughly (1, 0), so the drone must have moved more than 8 pixels along +X.
            Vector2 facing = new Vector2((float)Math.Sin(ship.Direction), -(float)Math.Cos(ship.Direction));
            Assert.True(Vector2.Dot(moved, facing) > 8f);
            Point t = ShipTile(g);
            // Thrusting must not leave the drone on a wall tile.
            Assert.Equal(0, Get<int[,]>(g, "level")[t.X, t.Y]);
        }

        [Fact]
        public void ScrapIsCollectedAndRestocked()
        {
            Game1 g = Start();
            cMovSprite junk = Sprites(g).First(s => s.TextureDesc == "usefuljunk");
            // Standing on the scrap's tile for one frame picks it up, which brings Scrap to 100
            // and removes the sprite.
            Place(g, Tile(junk.Position));
            g.RunOneFrame();
            Assert.Equal(100, g.Scrap);
            Assert.DoesNotContain(junk, Sprites(g));

            int pieces = Sprites(g).Count(s => s.TextureDesc == "usefuljunk");
            // Pushing the clock 31 seconds ahead must make the next frame add scrap pieces.
            g.TotalElapsed += 31f;
            g.RunOneFrame();
            Assert.True(Sprites(g).Count(s => s.TextureDesc == "usefuljunk") > pieces);
        }

        [Fact]
        public void UpgradeSpinTakesScrapOncePerPress()
        {
            Game1 g = Start();
            g.Scrap = 100;
            Pressed.Add(Keys.E);
            // The first frame with E held starts the spin and takes 50 scrap.
            g.RunOneFrame();
            Assert.True(g.Evolving);
            Assert.Equal(50, g.Scrap);
            // E stays held through the whole spin and after it
            for (int i = 0; i < 20 && g.Evolving; i++) Frames(g, 1, 0.5f);
            Frames(g, 5, 0.5f);
            Assert.False(g.Evolving);
            Assert.Equal(50, g.Scrap);
            string[] bars = { "sbvHack", "sbvDrill", "sbvShield", "sbvTracks", "sbvHull", "sbvRepair" };
            // Exactly one of the six sbv fields has to be raised after one spin.
            Assert.Equal(1, bars.Count(b => Get<int>(g, b) > 0));

            // Too little scrap, or every track at its maximum: no spin
            Pressed.Clear();
            // E is released for one frame so that the next press counts as a new one.
            g.RunOneFrame();
            // 40 is less than the 50 a spin costs.
            g.Scrap = 40;
            Pressed.Add(Keys.E);
            g.RunOneFrame();
            Assert.False(g.Evolving);
            Assert.Equal(40, g.Scrap);

            Pressed.Clear();
            g.RunOneFrame();
            // With hack, drill, shield and hull at 3, and tracks and repair at 1, pressing E must
            // neither start a spin nor take scrap.
            foreach (string lvl in new[] { "lvlHack", "lvlDrill", "lvlShield", "lvlHull" }) Set(g, lvl, 3);
            Set(g, "lvlTracks", 1);
            Set(g, "lvlRepair", 1);
            g.Scrap = 100;
            Pressed.Add(Keys.E);
            g.RunOneFrame();
            Assert.False(g.Evolving);
            Assert.Equal(100, g.Scrap);
        }

        [Fact]
        public void DoorsOpenOnlyToTheHackLevel()
        {
            Game1 g = Start();
            // Picks a locked door, one with LockLevel above 0, that has an empty floor tile next
            // to it.
            cMovSprite door = Sprites(g).First(s => s.TextureDesc.StartsWith("doors\\door_") && s.LockLevel > 0 && Beside(g, s) != null);
            Point near = Beside(g, door).Value;

            // Sets the hack level one below the lock, so the door stays at OriginalLoc and the
            // warning counter is set.
            Set(g, "lvlHack", door.LockLevel - 1);
            Place(g, near);
            Frames(g, 20);
            Assert.Equal(door.OriginalLoc, door.Position);
            Assert.True(Get<int>(g, "DisplayLockWarning") > 0);

            // Away from the door the warning is cleared
            Set(g, "lvlHack", door.LockLevel);
            // Spending a frame away from the door clears the warning before the retry with enough
            // hack level.
            Place(g, StartTile);
            g.RunOneFrame();
            Assert.Equal(0, Get<int>(g, "DisplayLockWarning"));

            Place(g, near);
            // cMovSprite moves a door at most one pixel per update toward TargetLoc, which lies 16
            // pixels away, so 40 frames are enough for the slide.
            Frames(g, 40);
            Assert.Equal(door.TargetLoc, door.Position);
            Assert.Equal(16f, Vector2.Distance(door.OriginalLoc, door.TargetLoc));
        }

        [Fact]
        public void DrillRemovesRubbleUpToItsLevel()
        {
            Game1 g = Start();
            cMovSprite rubble = Sprites(g).First(s => s.Drillable && Beside(g, s) != null);
            Point near = Beside(g, rubble).Value;

            // One drill level below the rubble's DrillLevel, the rubble must stay.
            Set(g, "lvlDrill", rubble.DrillLevel - 1);
            Place(g, near);
            g.RunOneFrame();
            Assert.Contains(rubble, Sprites(g));

            Set(g, "lvlDrill", rubble.DrillLevel);
            // Steps away and comes back, so the drone reaches the rubble again with the higher
            // level.
            Place(g, StartTile);
            g.RunOneFrame();
            Place(g, near);
            g.RunOneFrame();
            Assert.DoesNotContain(rubble, Sprites(g));
        }

        [Fact]
        public void AcidHurtsUntilTheGameIsLost()
        {
            Game1 g = Start();
            // Picks acid with no orb within four tiles, so that orb shots can't change the health
            // being measured.
            cMovSprite acid = Sprites(g).First(s => s.TextureDesc == "enemies\\acid1" && NoOrbNear(g, Tile(s.Position)));
            Place(g, Tile(acid.Position));

            // With lvlTracks at 1, one second on the acid (5 frames at 0.2) must leave health at
            // 50.
            Set(g, "lvlTracks", 1);
            Frames(g, 5, 0.2f);
            Assert.Equal(50, Health(g));

            // With lvlTracks at 0, 0.6 seconds on the acid must cost health.
            Set(g, "lvlTracks", 0);
            Frames(g, 3, 0.2f);
            Assert.True(Health(g) < 50);

            // Starting from 2, health has to stop at exactly 0 and the game has to end as GG_BAD.
            Set(g, "Health", 2);
            Frames(g, 3, 0.2f);
            Assert.Equal(0, Health(g));
            Assert.Equal(Game1.GG_BAD, g.GameOverType);

            // Nothing updates after the game ends
            float direction = Ship(g).Direction;
            // Holding D after the loss must not turn the drone.
            Pressed.Add(Keys.D);
            Frames(g, 5);
            Pressed.Clear();
            Assert.Equal(direction, Ship(g).Direction);
        }

        [Fact]
        public void OrbsFireRedBulletsInRange()
        {
            Game1 g = Start();
            cMovSprite orb = Sprites(g).First(s => s.TextureDesc == "enemies\\evilorb" && Beside(g, s) != null);
            Place(g, Beside(g, orb).Value);
            // Steps a tenth of a second at a time, at most 100 times, until the orb's first shot
            // exists.
            for (int i = 0; i < 100 && Bullets(g).Count == 0; i++) Frames(g, 1, 0.1f);
            cBulletSprite shot = Bullets(g).First();
            Assert.True(shot.HurtPlayer);
            Assert.Equal(Color.Red, shot.scopeColor);

            // Health may only fall in multiples of 6, such as 50 to 44 or 38.
            for (int i = 0; i < 100 && Health(g) == 50; i++) Frames(g, 1, 0.1f);
            Assert.True(Health(g) < 50);
            Assert.Equal(0, (50 - Health(g)) % 6);

            // Out of range it stops
            Place(g, StartTile);
            // Once the drone is out of range, NearPlayer fails inside the orb's Update, which
            // clears FireAtPlayer.
            g.RunOneFrame();
            Assert.False(orb.FireAtPlayer);
        }

        [Fact]
        public void TurretShootsAnOrbIntoScrap()
        {
            Game1 g = Start();
            cMovSprite orb = Sprites(g).First(s => s.TextureDesc == "enemies\\evilorb" && Beside(g, s) != null);
            // With lvlShield at 3, the orb must be destroyed within 300 frames without the game
            // being lost, and scrap must appear at the orb's exact position.
            Set(g, "lvlShield", 3);
            Place(g, Beside(g, orb).Value);
            for (int i = 0; i < 300 && Sprites(g).Contains(orb); i++) g.RunOneFrame();
            Assert.DoesNotContain(orb, Sprites(g));
            Assert.Contains(Sprites(g), s => s.TextureDesc == "usefuljunk" && s.Position == orb.Position);
            Assert.Equal(Game1.GG_NONE, g.GameOverType);
        }

        [Fact]
        public void AudioLogsShowAndTheCaptainsLogWins()
        {
            Game1 g = Start();
            // Picks one of logs 1 to 9; log 10 is the captain's.
            cMovSprite log = Sprites(g).First(s => s.AudioShow > 0 && s.AudioShow < 10);
            Place(g, Tile(log.Position));
            g.RunOneFrame();
            // An ordinary log sets ShowAudio to its own number and does not end the game.
            Assert.Equal(log.AudioShow, Get<int>(g, "ShowAudio"));
            Assert.Equal(Game1.GG_NONE, g.GameOverType);

            Place(g, Tile(Sprites(g).Single(s => s.TextureDesc == "audio\\audio10").Position));
            // Reaching log 10 shows it and ends the game as GG_GOOD.
            g.RunOneFrame();
            Assert.Equal(10, Get<int>(g, "ShowAudio"));
            Assert.Equal(Game1.GG_GOOD, g.GameOverType);
        }

        [Fact]
        public void SelfRepairRegainsHealth()
        {
            Game1 g = Start();
            Set(g, "lvlRepair", 1);
            // The repair layer starts as arm_regen. After 3.6 seconds of skipped time, health must
            // have risen and the layer must read arm_regenon.
            Ship(g).SetTextureLayer(Game1.LAYER_SRS, @"bots\arm_regen");
            Set(g, "Health", 40);
            Frames(g, 6, 0.6f);
            Assert.True(Health(g) > 40);
            Assert.Equal(@"bots\arm_regenon", Ship(g).TextureName[Game1.LAYER_SRS]);
        }

        [Fact]
        public void GamepadFireSendsABulletAheadUntilAWall()
        {
            Game1 g = Start();
            cSprite ship = Ship(g);
            g.TotalElapsed += 1f;
            // EmitBullet builds the bullet with cBulletSprite's constructor, which copies the
            // drone's level position and heading.
            Call(g, "EmitBullet", new GameTime());
            cBulletSprite shot = Bullets(g).Single();
            Assert.Equal(ship.Position - g.ScreenCoord, shot.Position);
            Assert.Equal(ship.Direction, shot.Direction);
            Assert.False(shot.HurtPlayer);

            Vector2 start = shot.Position;
            // Heading 0 gives cos(-π/2) = 0 and sin(-π/2) = -1, so each update moves the bullet by
            // (0, -2). Y falls and X stays put to three decimals.
            g.RunOneFrame();
            Assert.True(shot.Position.Y < start.Y);
            Assert.Equal(start.X, shot.Position.X, 3);
            // The bullet must be gone from BulletSprites within 60 frames.
            Frames(g, 60);
            Assert.Empty(Bullets(g));
        }

        [Fact]
        public void WallTilesAreNamedFromTheirFourNeighbours()
        {
            Game1 g = Start();
            int[,] level = Get<int[,]>(g, "level");
            // Substring(19, 2) reads the two letters that follow the 19-character prefix
            // @"leveltilesets\iron\".
            Func<int, int, string> name = (x, y) => g.SpriteListID[(int)Call(g, "SetCellGeometry", x, y)].Substring(19, 2);
            // Outside the map counts as wall
            Assert.Equal("CC", name(0, 0));
            // Tile (120, 120) lies past the floor band, so all four of its neighbours are wall.
            Assert.Equal("CC", name(120, 120));
            int wall = level[120, 120];
            // Opens one neighbour at a time and restores it afterward: an open west gives WW,
            // north NN, south SS and east EE.
            level[119, 120] = 0;
            Assert.Equal("WW", name(120, 120));
            level[119, 120] = wall;
            level[120, 119] = 0;
            Assert.Equal("NN", name(120, 120));
            level[120, 119] = wall;
            level[120, 121] = 0;
            Assert.Equal("SS", name(120, 120));
            level[120, 121] = wall;
            level[121, 120] = 0;
            Assert.Equal("EE", name(120, 120));
        }

        [Fact]
        public void DamageIsArmedThenApplied()
        {
            Game1 g = Start();
            g.TotalElapsed = 10f;
            // At 10 seconds, the 5 is armed but not applied. The 9 passed at the same instant
            // never appears.
            Call(g, "DecHealth", 5);
            Call(g, "DecHealth", 9);
            Assert.Equal(50, Health(g));
            g.TotalElapsed = 10.2f;
            // 0.2 seconds later, this call applies the armed 5 (50 to 45) and stores its own 7 as
            // the next pending value.
            Call(g, "DecHealth", 7);
            Assert.Equal(45, Health(g));
            Assert.Equal(7, g.LastDecHealthV);
        }

        [Fact]
        public void SafeLocationPushesTheDroneOutOfAWall()
        {
            Game1 g = Start();
            // The top wall of the start room, above floor
            Place(g, new Point(11, 5));
            // The drone sits on wall tile (11, 5) and has to be moved onto the floor tile below
            // it, (11, 6).
            Call(g, "MoveToSafeLoc", 5, false);
            Assert.Equal(new Point(11, 6), ShipTile(g));
        }
    }
}
