/*
 * Runs a top-down game on the XNA Game loop in which the player steers through a generated 150x150
 * tile grid, collects junk as scrap and spends it on random upgrades. LoadContent registers
 * textures by name in parallel lists, turns block images into cell maps, stitches 25 of them into
 * the grid and replaces placed objects with cMovSprite instances. Update scrolls the world under a
 * ship fixed on screen by moving ScreenCoord, resolves collisions by tile and reruns proximity
 * checks whenever the ship enters a new tile. Draw renders world and sidebar into a render target
 * a third of the back buffer's size, advances the upgrade roll, then scales the image up and adds
 * full-size text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
namespace Scavenger
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        #region Variables
        // Imagesize scalefactor
        // (this is the art source size to screen size multiplier)
        private const float IM_SCALE = 3f;

        // Maximum tiles (blocklist)
        private const int MAX_BLOCKS = 29;

        // Clockscanpattern types
        private const int AT_ALL = 0;
        /// <summary>
        /// Pattern selectors for GetNearbyCellPattern: AT_UDLR keeps only the four edge neighbours,
        /// which is the form CellMatches is keyed on, while AT_ALL matches no case in its switch
        /// and so returns the full nine-character pattern.
        /// </summary>
        private const int AT_UDLR = 1;
        private const int AT_CORN = 2;

        // Max tick range
        private const int MAX_TICK = 8;

        // Ticker names
        private const int TICK_LASTBULLET = 0;
        /// <summary>
        /// Each TICK_ value is an index into Tickers, whose entries hold the TotalElapsed time at
        /// which that timer was last reset; PrepareTickers fills indexes 0 to MAX_TICK, so a new
        /// timer needs an index of at most 8.
        /// </summary>
        private const int TICK_INERTIA = 1;
        private const int TICK_LOCKWARNING = 2;
        private const int TICK_EVOSTEP1 = 3;
        private const int TICK_EVOSTEP2 = 4;
        private const int TICK_DECHEALTH = 5;
        private const int TICK_INCHEALTH = 6;
        private const int TICK_NEWJUNK = 7;
        /// <summary>
        /// Damage amounts handed to DecHealth: acid under the ship costs 2 and a hostile bullet
        /// costs 6 each time a pending hit is applied.
        /// </summary>
        private const int HLTH_ACID = 2;
        private const int HLTH_TURRET = 6;

        // Device Layers
        public const int LAYER_HACK1 = 1;
        /// <summary>
        /// Slot numbers passed to ShipSprite.SetTextureLayer. Each hack and drill level writes the
        /// same arm texture into a further slot, the turret and repair arms use one slot each, and
        /// the dome goes into LAYER_TOPMOST.
        /// </summary>
        public const int LAYER_HACK2 = 2;
        public const int LAYER_HACK3 = 3;
        public const int LAYER_DRILL1 = 4;
        public const int LAYER_DRILL2 = 5;
        public const int LAYER_DRILL3 = 6;
        public const int LAYER_LASER = 7;
        public const int LAYER_SRS = 8;
        public const int LAYER_TOPMOST = 10;

        /// <summary>
        /// Values of GameOverType: GG_NONE lets Update run, GG_BAD is set when health reaches zero
        /// and makes Draw cover the frame with the game over image, and GG_GOOD is set by Draw when
        /// the tenth log is shown, which stops Update but keeps drawing.
        /// </summary>
        public const int GG_NONE = 0;
        public const int GG_GOOD = 1;
        public const int GG_BAD = 2;

        // Upgrade cost and limits
        private const int SCRAP_COST = 50;
        /// <summary>
        /// Levels at which an upgrade stops being offered: the pick in Draw rerolls any upgrade
        /// already at its maximum, and MaxEvo refuses a new roll once all six have reached theirs.
        /// </summary>
        private const int LVLHACK_MAX = 3;
        private const int LVLDRILL_MAX = 3;
        private const int LVLSHIELD_MAX = 3;
        private const int LVLTRACKS_MAX = 1;
        private const int LVLHULL_MAX = 3;
        private const int LVLREPAIR_MAX = 1;
        /// <summary>
        /// Amount a roll adds to that upgrade's 0 to 100 progress bar; a full bar raises the level.
        /// For the hack tool, 18 per roll gives 18, 36, 54, 72, 90 and then 100 after clamping, so
        /// six rolls per level; the drill, turret and hull need four and the tracks and repair ten.
        /// </summary>
        private const int LVLHACK_EVOBY = 18;
        private const int LVLDRILL_EVOBY = 25;
        private const int LVLSHIELD_EVOBY = 25;
        private const int LVLTRACKS_EVOBY = 10;
        private const int LVLHULL_EVOBY = 25;
        private const int LVLREPAIR_EVOBY = 10;
        #endregion

        #region Stuff to local
        // Basic stuff
        GraphicsDeviceManager graphics;
        /// <summary>
        /// Shared by both passes of Draw and by DrawScrollBar, which assumes a Begin call is
        /// already open.
        /// </summary>
        SpriteBatch spriteBatch;

        // Render target
        RenderTarget2D renderTarget;
        /// <summary>
        /// Set each frame to renderTarget once it is unbound, so the small frame can be drawn
        /// scaled onto the back buffer.
        /// </summary>
        Texture2D imageFrame;
        /// <summary>
        /// Size of the render target, not of the window; with the 960x480 back buffer requested in
        /// the constructor these are 160 high and 320 wide.
        /// </summary>
        public int ScreenHeight;
        public int ScreenWidth;

        // Sounds
        SoundEffect sndThrust;
        SoundEffectInstance sndThrustInstance;
        SoundEffect[] sndPew = new SoundEffect[2];
        SoundEffect sndPickup;
        SoundEffect sndSplode;
        SoundEffect sndTumbler;
        SoundEffect sndHiss;
        /// <summary>
        /// Looping background track, started in LoadContent and stopped when the game ends either
        /// way.
        /// </summary>
        SoundEffect sndBGS;
        SoundEffectInstance sndBGSI;
        /// <summary>
        /// End track, started once when the last log is shown; Draw checks its State so it is not
        /// restarted every frame.
        /// </summary>
        SoundEffect sndBGSE;
        SoundEffectInstance sndBGSEI;

        // Font
        public SpriteFont fntAcknowledge;

        /// <summary>
        /// Holds the last thrust direction in X and Y and the per-call speed increment in Z,
        /// written by AccelerateShip.
        /// </summary>
        private Vector3 ShipMainVector = new Vector3();
        /// <summary>
        /// Culling rectangle in render-target pixels for the map loop in Draw; LoadContent sets it
        /// to the play area left of the sidebar grown by 32 pixels on each side, so tiles partly
        /// off the edge still draw.
        /// </summary>
        private Rectangle ScreenRect = new Rectangle();

        // Level stuff
        private int levelWidth;
        /// <summary>
        /// Cell counts of level, read once in the constructor; every bounds check uses these two
        /// fields rather than the array.
        /// </summary>
        private int levelHeight;
        /// <summary>
        /// Cell grid, one entry per 16-pixel tile: 0 is floor and values of 1 or more are
        /// SpriteList indexes of the wall tile drawn there, while values below 1 are neither drawn
        /// nor blocking. During CreateLevel it also briefly holds sprite indexes of placed objects.
        /// </summary>
        private int[,] level = new int[150, 150];
        /// <summary>
        /// Overlay grid the same size as level, drawn above the wall tiles; SetCellGeometry fills
        /// it with RD sprite indexes, and cells it never touches stay 0, which Draw skips.
        /// </summary>
        private int[,] levelO = new int[150, 150];

        // Player sprite
        private cSprite ShipSprite;

        // Sprite, block and ticker lists
        private List<cMovSprite> MoveSprites = new List<cMovSprite>();
        /// <summary>
        /// Cell maps built by PrepareBlocks, one per block image in load order; CreateLevel
        /// reserves the last entry for the bottom-right slot.
        /// </summary>
        private List<uint[,]> BlockList = new List<uint[,]>();
        /// <summary>
        /// SpriteList and SpriteListID are parallel: the texture at an index belongs to the name at
        /// the same index, and that index is the value stored in level, levelO and the block maps.
        /// Both only grow, so indexes stay valid for the whole run.
        /// </summary>
        public List<Texture2D> SpriteList = new List<Texture2D>();
        public List<string> SpriteListID = new List<string>();
        /// <summary>
        /// Maps a five-character AT_UDLR pattern to the two-letter prefix of a wall tile name;
        /// PrepareStaticLists fills all 16 possible patterns.
        /// </summary>
        private Dictionary<string, string> CellMatches = new Dictionary<string, string>();
        /// <summary>
        /// Live bullets from both sides; UpdateBullets drops the ones marked Dead after each update
        /// pass.
        /// </summary>
        private List<cBulletSprite> BulletSprites = new List<cBulletSprite>();
        /// <summary>
        /// Timestamps on the TotalElapsed clock, one per TICK_ index; a timer has expired when its
        /// entry plus its delay is below TotalElapsed.
        /// </summary>
        private List<float> Tickers = new List<float>();

        // Load key states
        private KeyboardState oldState;

        // Input states
        private bool Colliding = false;
        private Vector2 LastGoodPos = Vector2.Zero;
        public Vector2 LastScreenCoord = Vector2.Zero;
        /// <summary>
        /// Scroll offset in render-target pixels: a world position p appears on screen at p plus
        /// ScreenCoord, so the ship's world position is its fixed screen Position minus
        /// ScreenCoord. Update subtracts the ship's motion from it each frame.
        /// </summary>
        public Vector2 ScreenCoord = Vector2.Zero;
        /// <summary>
        /// Target for the automatic turret in the same coordinates as ActualPos; Vector2.Zero means
        /// no target, and Update fires only while it is non-zero.
        /// </summary>
        public Vector2 FireAtLoc = Vector2.Zero;
        /// <summary>
        /// Tile the ship was in at the last proximity check; UpdateNearbyThings runs only when
        /// ShipLocation differs from it.
        /// </summary>
        private Vector2 LastShipLocation = Vector2.Zero;

        // Game over
        public int GameOverType = GG_NONE;

        // Health display
        private Vector3 sbHealth;

        // Upgrade display
        private bool ShowUpgrade = false;

        // Lock warning and audio log display
        private int DisplayLockWarning = 0;
        /// <summary>
        /// ShowAudio is the number of the log under the ship, 1 to 10, or 0 for none, and Draw
        /// shows the matching text. DisplayLockWarning holds the lock level of the last locked
        /// sprite found near the ship, or 0.
        /// </summary>
        private int ShowAudio = 0;

        // Scrap
        public int Scrap = 0;
        #endregion

        #region Public declarations'
        /// <summary>
        /// Single generator for the level layout, tile variants, junk placement and the upgrade
        /// roll; created without a seed, so each run builds a different level.
        /// </summary>
        public Random rnd = new Random();
        /// <summary>
        /// True from the E press until the roll in Draw finishes; a second roll cannot start
        /// meanwhile.
        /// </summary>
        public bool Evolving = false;
        /// <summary>
        /// Seconds of game time summed by Update, including after the game ends; every Tickers
        /// timestamp is on this clock.
        /// </summary>
        public float TotalElapsed = 0f;

        /// <summary>
        /// State for the two-step damage in DecHealth: DecHealthN is true while a hit is pending
        /// and LastDecHealthV is its amount. IncHealthN plays the same role for IncHealth.
        /// </summary>
        public int LastDecHealthV = 1;
        public bool DecHealthN = false;
        public bool IncHealthN = false;
        #endregion

        /// <summary>
        /// Requests a 960x480 back buffer, which LoadContent divides by 3 for the render target.
        /// The timer list and the tile lookup are filled here because they need no content.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            graphics.PreferredBackBufferHeight = 480;
            graphics.PreferredBackBufferWidth = 960;

            // The grid is square at 150 by 150, so these are both 150.
            levelWidth = level.GetLength(0);
            levelHeight = level.GetLength(1);

            PrepareTickers();
            PrepareStaticLists();

            // X and Y place the health bar inside the sidebar; Z is rewritten with the current
            // health every frame in Draw.
            sbHealth = new Vector3(9, 10, 0);
        }

        #region Movement stuff
        // Get the name destination from the path string
        private string GetElementName(string aName)
        {
            // Splits on backslashes and returns the last part, so bots\arm_gun gives arm_gun; a
            // name with no backslash comes back whole.
            string[] strNameParts;
            strNameParts = aName.Split('\\');
            return strNameParts[strNameParts.Count() - 1];
        }
        // Get the two-letter type prefix of the name
        private string GetElementType(string aName)
        {
            // Takes the first two characters of that last part, so leveltilesets\iron\NW2 gives
            // NW; a last part shorter than two characters makes Substring throw.
            return GetElementName(aName).Substring(0, 2);
        }
        #endregion

        #region Ticker Stuff
        /// <summary>
        /// Resets every timer to time 0, with entries 0 through MAX_TICK, nine in all. Starting at
        /// 0 means each first delay counts from the start of the game, so the new-junk check first
        /// passes after 30 seconds.
        /// </summary>
        private void PrepareTickers()
        {
            // Clearing first means a repeated call leaves exactly MAX_TICK + 1 entries instead of
            // appending more.
            Tickers.Clear();
            for (int i = 0; i <= MAX_TICK; i++)
                Tickers.Add(0);
        }
        #endregion

        #region Sprite/Texture Stuff
        // Static lists for converting neighbour bitmasking
        private void PrepareStaticLists()
        {
            // Keys follow the AT_UDLR pattern from GetNearbyCellPattern: west, north, the cell
            // itself as x, south, east, with 1 for wall. A wall with walls only to its west and
            // north gives 11x00, which maps to SE, and SetCellGeometry then picks SE1, SE2 or SE3.
            // Dictionary.Add throws on a repeated key, so this runs once, from the constructor.
            CellMatches.Add("00x00", "XX");
            CellMatches.Add("00x01", "WC");
            CellMatches.Add("00x10", "NC");
            CellMatches.Add("00x11", "NW");
            CellMatches.Add("01x00", "SC");
            CellMatches.Add("01x01", "SW");
            CellMatches.Add("01x10", "UU");
            CellMatches.Add("01x11", "WW");
            CellMatches.Add("10x00", "EC");
            CellMatches.Add("10x01", "LL");
            CellMatches.Add("10x10", "NE");
            CellMatches.Add("10x11", "NN");
            CellMatches.Add("11x00", "SE");
            CellMatches.Add("11x01", "SS");
            CellMatches.Add("11x10", "EE");
            CellMatches.Add("11x11", "CC");
        }
        #endregion

        #region Sprite Loading
        // Loads an image
        private void AddSprite(string ID, Texture2D texture)
        {
            // Appends without checking for an existing ID; IndexOf and GetSprite find the first
            // entry, so a repeated ID would hide the later texture.
            SpriteListID.Add(ID);
            SpriteList.Add(texture);
        }
        // Gets the image ID
        public Texture2D GetSprite(string ID)
        {
            // Linear search by name, returning null for a name that was never registered.
            int Index = SpriteListID.IndexOf(ID);
            if (Index >= 0)
            {
                return SpriteList[Index];
            }
            else return null;
        }
        #endregion

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load content.
        /// </summary>
        protected override void Initialize()
        {
            // The base Initialize is what calls LoadContent, where all setup happens.
            base.Initialize();
        }
        #region Basic Geometry
        /// <summary>
        /// Builds a nine-character string over the 3x3 block around the cell with x as the outer
        /// loop, so character (dx+1)*3+(dy+1) describes the cell at offset dx, dy and the middle
        /// character is always x. Cells outside the grid count as wall, so tiles at the border
        /// close off against the edge.
        /// </summary>
        private string GetNearbyCellPattern(int aXCoord, int aYCoord, int aType)
        {
            string aResult = "";
            string aValue;
            for (int aTmpX = aXCoord - 1; aTmpX <= aXCoord + 1; aTmpX++)
            {
                for (int aTmpY = aYCoord - 1; aTmpY <= aYCoord + 1; aTmpY++)
                {
                    bool aInBounds = aTmpX >= 0 && aTmpY >= 0 && aTmpX < levelWidth && aTmpY < levelHeight;
                    // Any value of 1 or more is wall, including cells already turned into tile
                    // indexes earlier in FillInGeometry, so converting one cell does not change
                    // its neighbours' patterns; values of 0 or below count as open.
                    aValue = (aInBounds == false || level[aTmpX, aTmpY] >= 1) ? "1" : "0";
                    if (aTmpX == aXCoord && aTmpY == aYCoord) aResult += "x";
                    else aResult += aValue;
                }
            }
            switch (aType)
            {
                // Characters 1, 3, 5 and 7 are the cells to the west, north, south and east, since
                // x is horizontal and y grows downwards in Draw.
                case AT_UDLR:
                    aResult = aResult.Substring(1, 1) + aResult.Substring(3, 1) + "x" + aResult.Substring(5, 1) + aResult.Substring(7, 1);
                    break;
                case AT_CORN:
                    aResult = aResult.Substring(0, 1) + aResult.Substring(2, 1) + "x" + aResult.Substring(4, 1) + aResult.Substring(6, 1);
                    break;
            }
            return aResult;
        }

        // Get tile
        private int SetCellGeometry(int x, int y)
        {
            // Returns the SpriteList index of a wall tile chosen from the cell's four edge
            // neighbours, and may also set an overlay in levelO. DUMMY0 holds index 0, so a tile
            // found here can never take the floor value.
            string tTileName = "";
            string aTmpCell = GetNearbyCellPattern(x, y, AT_UDLR);
            if (CellMatches.ContainsKey(aTmpCell))
            {
                // rnd.Next(1, 4) yields 1, 2 or 3, one of three art variants per pattern.
                tTileName = CellMatches[aTmpCell] + rnd.Next(1, 4).ToString();
            }
            // About 17% of wall cells (values 83 to 99 out of 0 to 99) get an overlay, RD1 to RD3,
            // on levelO.
            // The overlay index is looked up by name, so a name with no loaded sprite gives -1,
            // and Draw skips it.
            if (rnd.Next(0, 100) >= 83)
            {
                levelO[x, y] = SpriteListID.IndexOf("leveltilesets\\iron\\RD" + rnd.Next(1, 4));
            }
            // If the pattern has no entry, tTileName stays empty and IndexOf looks up the bare
            // folder name. That name is never registered, so the cell becomes -1, which is treated
            // as floor for drawing and collision.
            return SpriteListID.IndexOf(@"leveltilesets\iron\" + tTileName);
        }

        // Is an object near the player
        public bool NearPlayer(Vector2 Check, int Radius)
        {
            // Converts a pixel position to its tile, using Math.Floor so negative positions fall
            // in negative tiles rather than rounding towards 0.
            Check.X = (float)Math.Floor(Check.X / 16);
            Check.Y = (float)Math.Floor(Check.Y / 16);

            bool ret = false;
            // Scans every tile of the square Radius tiles around the checked tile and compares
            // each with ShipLocation, so the result is true exactly when the ship's tile is at
            // most Radius tiles away on both axes; Radius 1 is the 3x3 block.
            for (int x = (int)Check.X - Radius; x <= (int)Check.X + Radius; x++)
                for (int y = (int)Check.Y - Radius; y <= (int)Check.Y + Radius; y++)
                    if (x == (int)ShipLocation().X && y == (int)ShipLocation().Y) ret = true;
            return ret;
        }

        /// <summary>
        /// Sets Colliding when the ship's tile holds a wall or a solid cMovSprite. LevelAt gives -1
        /// outside the grid, which does not count as wall, so only solid sprites can stop the ship
        /// there.
        /// </summary>
        private void CheckCollision()
        {
            Colliding = false;
            Vector2 shipLoc = ShipLocation();
            if (LevelAt((int)shipLoc.X, (int)shipLoc.Y) >= 1)
            {
                Colliding = true;
            }

            // Passing true skips non-solid sprites such as junk, acid and logs on the same tile
            // and keeps looking for a solid one.
            if (MoveSpriteTexAtLevelLoc((int)shipLoc.X, (int)shipLoc.Y, true) > -1)
            {
                Colliding = true;
            }
        }
        #endregion

        /// <summary>
        /// Turns every raw wall marker 1 into a wall tile index. It runs after the blocks are
        /// copied in and before objects are scattered, since scattering looks for cells equal to 0.
        /// Door, orb and log cells copied from the block maps are not 1, so they are left alone,
        /// but they count as wall when their neighbours' tiles are chosen.
        /// </summary>
        private void FillInGeometry()
        {
            for (int aTmpX = 0; aTmpX < levelWidth; aTmpX++)
            {
                for (int aTmpY = 0; aTmpY < levelHeight; aTmpY++)
                {
                    if (level[aTmpX, aTmpY] == 1) level[aTmpX, aTmpY] = SetCellGeometry(aTmpX, aTmpY);
                }
            }
        }

        // Prepare the blocks; we need to do a second pass after we're done with file ops to turn
        // the mask (probably best not to through the first one away...)
        private void PrepareBlocks()
        {
            // Loads block1 to block29 and converts each image into a cell map. It reads
            // SpriteListID, so it must run after LoadContent has registered the door, log and orb
            // sprites; otherwise IndexOf gives -1, which the uint cast turns into uint.MaxValue.
            BlockList.Clear();
            for (int i = 1; i <= MAX_BLOCKS; i++)
            {
                Texture2D tTex = Content.Load<Texture2D>("blocks\\block" + i);
                // GetData fills a flat array in row order, one packed color per pixel, and the
                // loop below walks it with tX and tY to rebuild the two-dimensional map.
                uint[] colors1D = new uint[tTex.Width * tTex.Height];
                uint[,] map = new uint[tTex.Width,tTex.Height];

                // get the color data out of the texture
                tTex.GetData(colors1D);
                tTex.Dispose();

                // initialize the map
                int tX = 0;
                int tY = 0;
                for (int pos = 0; pos < colors1D.GetLength(0); pos++)
                {
                    // Pixels equal to one of the listed values become a cell value and any other
                    // pixel leaves 0, meaning floor. The first value marks wall with 1; the rest
                    // store the sprite index of a door facing, the tenth log or an orb.
                    if (colors1D[pos] == 0xff000000) map[tX, tY] = 1;
                    if (colors1D[pos] == 0xff0000ff) map[tX, tY] = (uint)SpriteListID.IndexOf("doors\\door_l");
                    if (colors1D[pos] == 0xff0000c0) map[tX, tY] = (uint)SpriteListID.IndexOf("doors\\door_r");
                    if (colors1D[pos] == 0xff000080) map[tX, tY] = (uint)SpriteListID.IndexOf("doors\\door_u");
                    if (colors1D[pos] == 0xff000040) map[tX, tY] = (uint)SpriteListID.IndexOf("doors\\door_d");
                    if (colors1D[pos] == 0xff00ff00) map[tX, tY] = (uint)SpriteListID.IndexOf("audio\\audio10"); // Logs
                    if (colors1D[pos] == 0xffff0000) map[tX, tY] = (uint)SpriteListID.IndexOf("enemies\\evilorb");
                    // tX wraps at the image width and moves tY down one row, matching the row
                    // order of GetData.
                    tX++;
                    if (tX >= map.GetLength(0))
                    {
                        tX = 0;
                        tY++;
                    }
                }
                BlockList.Add(map);
            }
        }

        /// <summary>
        /// Here we go
        /// </summary>
        private void CreateLevel()
        {
            // Clear the floor
            for (int tmpX = 0; tmpX < level.GetLength(0); tmpX++)
                for (int tmpY = 0; tmpY < level.GetLength(1); tmpY++)
                    level[tmpX, tmpY] = 1;

            // Make the mess
            for (int tmpX = 0; tmpX < 5; tmpX++)
            {
                // Copies a 5x5 arrangement of blocks into the grid. Block (tmpX, tmpY) covers
                // cells 20*tmpX+5 to 20*tmpX+24, so the blocks fill cells 5 to 104 on each axis
                // and every cell outside that stays wall. The offsets assume 20x20 block images.
                for (int tmpY = 0; tmpY < 5; tmpY++)
                {
                    // Random.Next excludes its upper bound, so random picks come from index 0 to
                    // Count-2 and the last block only appears in the bottom-right slot.
                    int tmpNum = rnd.Next(0, BlockList.Count - 1);
                    if (tmpX == 4 && tmpY == 4)
                    {
                        tmpNum = BlockList.Count - 1;
                    }
                    uint[,] blockToUse = BlockList[tmpNum];
                    for (int bX = 0; bX < blockToUse.GetLength(0); bX++)
                    {
                        for (int bY = 0; bY < blockToUse.GetLength(1); bY++)
                        {
                            bool Carve = true;

                            // Edge cells 9 and 10 on every side that faces another block are
                            // forced to 0, open floor, so neighbouring blocks join through a
                            // two-cell gap whatever the images hold. For block (1, 0), bX 0 and bY
                            // 9 lands on level[25, 14]. Outer edges of the arrangement keep the
                            // image's own value.
                            if (bX == 9 && bY == 0 && tmpY > 0) Carve = false;
                            if (bX == 10 && bY == 0 && tmpY > 0) Carve = false;
                            if (bX == 9 && bY == 19 && tmpY < 4) Carve = false;
                            if (bX == 10 && bY == 19 && tmpY < 4) Carve = false;
                            if (bX == 0 && bY == 9 && tmpX > 0) Carve = false;
                            if (bX == 0 && bY == 10 && tmpX > 0) Carve = false;
                            if (bX == 19 && bY == 9 && tmpX < 4) Carve = false;
                            if (bX == 19 && bY == 10 && tmpX < 4) Carve = false;

                            if (Carve == true)
                            {
                                // The uint map value is cast back to int, so 1 stays the wall
                                // marker and sprite indexes carry over unchanged.
                                level[bX + tmpX * 20 + 5, bY + tmpY * 20 + 5] = (int)blockToUse[bX, bY];
                            } 
                            else 
                            {
                                level[bX + tmpX * 20 + 5, bY + tmpY * 20 + 5] = 0;
                            }
                        }
                    }
                }
            }

            // Do geometry
            FillInGeometry();

            // Prepare junk slices
            int aCount = 0;

            // Places 100 junk markers on random floor cells; rolls that land on walls or taken
            // cells are retried, so the loop ends only once all 100 are placed.
            while (true)
            {
                int tmpX = rnd.Next(0, levelWidth);
                int tmpY = rnd.Next(0, levelWidth);
                if (level[tmpX, tmpY] == 0)
                {
                    level[tmpX, tmpY] = SpriteListID.IndexOf("usefuljunk");
                    aCount++;
                }
                if (aCount >= 100) break;
            }
            // Acid spots
            aCount = 0;
            while (true)
            {
                int tmpX = rnd.Next(0, levelWidth);
                int tmpY = rnd.Next(0, levelWidth);
                // Acid pools need a 2x2 square of floor and put one acid quarter in each cell; 35
                // pools are placed.
                if (level[tmpX, tmpY] == 0 && level[tmpX + 1, tmpY] == 0 && level[tmpX, tmpY + 1] == 0 && level[tmpX + 1, tmpY + 1] == 0)
                {
                    level[tmpX, tmpY] = SpriteListID.IndexOf("enemies\\acid1");
                    level[tmpX + 1, tmpY] = SpriteListID.IndexOf("enemies\\acid2");
                    level[tmpX, tmpY + 1] = SpriteListID.IndexOf("enemies\\acid3");
                    level[tmpX + 1, tmpY + 1] = SpriteListID.IndexOf("enemies\\acid4");
                    aCount++;
                }
                if (aCount >= 35) break;
            }
            // Enemy spots
            aCount = 0;
            while (true)
            {
                int tmpX = rnd.Next(0, levelWidth);
                int tmpY = rnd.Next(0, levelWidth);
                // With a 150-cell grid tqX and tqY are 37, so the start corner excluded here is
                // every cell with both coordinates below 41; 35 orbs go outside it.
                int tqX = levelWidth / 4;
                int tqY = levelHeight / 4;
                bool OutsideStart = true;
                if (tmpX < tqX + 4 && tmpY < tqY + 4) OutsideStart = false;
                if (level[tmpX, tmpY] == 0 && OutsideStart)
                {
                    level[tmpX, tmpY] = SpriteListID.IndexOf("enemies\\evilorb");
                    aCount++;
                }
                if (aCount >= 35) break;
            }
            // Audio logs
            aCount = 0;
            while (true)
            {
                int tmpX = rnd.Next(0, levelWidth);
                int tmpY = rnd.Next(0, levelWidth);
                int tqX = levelWidth / 4;
                int tqY = levelHeight / 4;
                bool OutsideStart = true;
                if (tmpX < tqX + 4 && tmpY < tqY + 4) OutsideStart = false;
                if (level[tmpX, tmpY] == 0 && OutsideStart)
                {
                    aCount++;
                    // aCount is raised before use, so the names run audio01 to audio09; audio10
                    // only comes from block pixels.
                    level[tmpX, tmpY] = SpriteListID.IndexOf("audio\\audio0" + aCount);
                }
                if (aCount >= 9) break;
            }
            // Rubble
            aCount = 0;
            while (true)
            {
                int tmpX = rnd.Next(0, levelWidth);
                int tmpY = rnd.Next(0, levelWidth);
                int tqX = levelWidth / 4;
                int tqY = levelHeight / 4;

                // Rubble level grows with distance from the top-left corner in bands at 41, 78 and
                // 115 cells. A cell at (50, 30) is outside the start corner but below 78 on both
                // axes, so it gets level 1. Level 0, the start corner, gets no rubble.
                int RubbleLevel = 3;
                if (tmpX < tqX * 3 + 4 && tmpY < tqY * 3 + 4) RubbleLevel = 2;
                if (tmpX < tqX * 2 + 4 && tmpY < tqY * 2 + 4) RubbleLevel = 1;
                if (tmpX < tqX + 4 && tmpY < tqY + 4) RubbleLevel = 0;
                

                if (level[tmpX, tmpY] == 0 && level[tmpX + 1, tmpY] == 0 && level[tmpX, tmpY + 1] == 0 && level[tmpX + 1, tmpY + 1] == 0 && RubbleLevel > 0)
                {
                    level[tmpX, tmpY] = SpriteListID.IndexOf("rubble" + RubbleLevel);
                    // All four cells share one index, so the final pass makes four separate rubble
                    // sprites, each drilled away on its own.
                    level[tmpX + 1, tmpY] = level[tmpX, tmpY];
                    level[tmpX, tmpY + 1] = level[tmpX, tmpY];
                    level[tmpX + 1, tmpY + 1] = level[tmpX, tmpY];
                    
                    
                    aCount++;
                }
                if (aCount >= 50) break;
            }
            // Flair
            aCount = 0;
            while (true)
            {
                int tmpX = rnd.Next(0, levelWidth);
                int tmpY = rnd.Next(0, levelWidth);
                int tqX = levelWidth / 4;
                int tqY = levelHeight / 4;
                bool OutsideStart = true;
                if (tmpX < tqX + 4 && tmpY < tqY + 4) OutsideStart = false;
                // flair1 marks the top-left cell and flair2 the other three; the final pass makes
                // a sprite only from the flair1 cell, so each flair is one sprite on a 2x2 patch
                // kept clear of other objects.
                if (level[tmpX, tmpY] == 0 && level[tmpX + 1, tmpY] == 0 && level[tmpX, tmpY + 1] == 0 && level[tmpX + 1, tmpY + 1] == 0 && OutsideStart)
                {
                    level[tmpX, tmpY] = SpriteListID.IndexOf("flair\\flair1");
                    level[tmpX + 1, tmpY] = SpriteListID.IndexOf("flair\\flair2");
                    level[tmpX, tmpY + 1] = SpriteListID.IndexOf("flair\\flair2");
                    level[tmpX + 1, tmpY + 1] = SpriteListID.IndexOf("flair\\flair2");

                    aCount++;
                }
                if (aCount >= 15) break;
            }

            // Add junk in place
            for (int x = 0; x < level.GetLength(0); x++)
            {
                for (int y = 0; y < level.GetLength(1); y++)
                {
                    // Looks each cell up against the known object names. A match resets the cell
                    // to 0 and creates a cMovSprite at the cell's pixel position, so afterwards
                    // level holds only floor and wall tiles and every object lives in MoveSprites.
                    string tType = "";
                    if (level[x, y] == SpriteListID.IndexOf("doors\\door_u")) tType = "doors\\door_u";
                    if (level[x, y] == SpriteListID.IndexOf("doors\\door_d")) tType = "doors\\door_d";
                    if (level[x, y] == SpriteListID.IndexOf("doors\\door_l")) tType = "doors\\door_l";
                    if (level[x, y] == SpriteListID.IndexOf("doors\\door_r")) tType = "doors\\door_r";

                    if (level[x, y] == SpriteListID.IndexOf("usefuljunk")) tType = "usefuljunk";
                    if (level[x, y] == SpriteListID.IndexOf("enemies\\acid1")) tType = "enemies\\acid1";
                    if (level[x, y] == SpriteListID.IndexOf("enemies\\acid2")) tType = "enemies\\acid2";
                    if (level[x, y] == SpriteListID.IndexOf("enemies\\acid3")) tType = "enemies\\acid3";
                    if (level[x, y] == SpriteListID.IndexOf("enemies\\acid4")) tType = "enemies\\acid4";
                    if (level[x, y] == SpriteListID.IndexOf("enemies\\evilorb")) tType = "enemies\\evilorb";
                    
                    if (level[x, y] == SpriteListID.IndexOf("flair\\flair1")) tType = "flair\\flair1";
                    if (level[x, y] == SpriteListID.IndexOf("flair\\flair2")) tType = "flair\\flair2";

                    if (level[x, y] == SpriteListID.IndexOf("rubble1")) tType = "rubble1";
                    if (level[x, y] == SpriteListID.IndexOf("rubble2")) tType = "rubble2";
                    if (level[x, y] == SpriteListID.IndexOf("rubble3")) tType = "rubble3";

                    if (level[x, y] == SpriteListID.IndexOf("audio\\audio01")) tType = "audio\\audio01";
                    if (level[x, y] == SpriteListID.IndexOf("audio\\audio02")) tType = "audio\\audio02";
                    if (level[x, y] == SpriteListID.IndexOf("audio\\audio03")) tType = "audio\\audio03";
                    if (level[x, y] == SpriteListID.IndexOf("audio\\audio04")) tType = "audio\\audio04";
                    if (level[x, y] == SpriteListID.IndexOf("audio\\audio05")) tType = "audio\\audio05";
                    if (level[x, y] == SpriteListID.IndexOf("audio\\audio06")) tType = "audio\\audio06";
                    if (level[x, y] == SpriteListID.IndexOf("audio\\audio07")) tType = "audio\\audio07";
                    if (level[x, y] == SpriteListID.IndexOf("audio\\audio08")) tType = "audio\\audio08";
                    if (level[x, y] == SpriteListID.IndexOf("audio\\audio09")) tType = "audio\\audio09";
                    if (level[x, y] == SpriteListID.IndexOf("audio\\audio10")) tType = "audio\\audio10";

                    if (tType != "")
                    {
                        level[x, y] = 0;
                        bool Used = false;
                        // Useful junk
                        if (tType == "usefuljunk")
                        {
                            Used = true;
                            // Junk is stationary and non-solid, so the ship can drive onto it and
                            // UpdateNearbyThings collects it.
                            cMovSprite junkSprite = new cMovSprite(this, ShipSprite, GetSprite(tType), tType);
                            junkSprite.Position = new Vector2(x * 16, y * 16);
                            junkSprite.OriginalLoc = junkSprite.Position;
                            junkSprite.Stationery = true;
                            junkSprite.Solid = false;
                            MoveSprites.Add(junkSprite);
                        }
                        // Evil Orbs
                        if (tType == "enemies\\evilorb")
                        {
                            Used = true;
                            int aqX = levelWidth / 4;
                            int aqY = levelHeight / 4;
                            // aTime becomes ROF: 1 when both coordinates are below 78, 0.5 when
                            // both are below 115, and 0.25 otherwise.
                            float aTime = 0.25f;
                            if (x < aqX * 3 + 4 && y < aqY * 3 + 4) aTime = 0.5f;
                            if (x < aqX * 2 + 4 && y < aqY * 2 + 4) aTime = 1f;
                            cMovSprite junkSprite = new cMovSprite(this, ShipSprite, GetSprite(tType), tType);
                            junkSprite.Position = new Vector2(x * 16, y * 16);
                            junkSprite.OriginalLoc = junkSprite.Position;
                            junkSprite.Stationery = true;
                            junkSprite.Solid = true;
                            junkSprite.ROF = aTime;
                            MoveSprites.Add(junkSprite);
                        }
                        // non moving flair
                        if (tType == "flair\\flair1")
                        {
                            Used = true;
                            int RandomFlair = -1;
                            while (RandomFlair < 0 || RandomFlair >= 5)
                            {
                                // Next(0, 5) returns 0 to 4, so any of flair0 to flair4 may be
                                // chosen, including the flair1 and flair2 images.
                                RandomFlair = rnd.Next(0, 5);
                            }
                            tType = "flair\\flair" + RandomFlair;
                            cMovSprite junkSprite = new cMovSprite(this, ShipSprite, GetSprite(tType), tType);
                            junkSprite.Position = new Vector2(x * 16, y * 16);
                            junkSprite.OriginalLoc = junkSprite.Position;
                            junkSprite.Stationery = true;
                            junkSprite.Solid = false;
                            junkSprite.Hurts = false;
                            MoveSprites.Add(junkSprite);
                        }
                        // blank flair
                        if (tType == "flair\\flair2")
                        {
                            // flair2 cells produce no sprite; they only keep the rest of the 2x2
                            // patch clear.
                            Used = true;
                        }
                        // Acid
                        if (tType.Substring(0, tType.Length - 1) == "enemies\\acid")
                        {
                            // The prefix test covers acid1 to acid4. Acid is non-solid; the damage
                            // is applied in Update when the first sprite on the ship's tile is one
                            // of these.
                            Used = true;
                            cMovSprite junkSprite = new cMovSprite(this, ShipSprite, GetSprite(tType), tType);
                            junkSprite.Position = new Vector2(x * 16, y * 16);
                            junkSprite.OriginalLoc = junkSprite.Position;
                            junkSprite.Stationery = true;
                            junkSprite.Solid = false;
                            junkSprite.Hurts = true;
                            MoveSprites.Add(junkSprite);
                        }
                        // Rubble
                        if (tType.Substring(0, tType.Length - 1) == "rubble")
                        {
                            Used = true;
                            cMovSprite junkSprite = new cMovSprite(this, ShipSprite, GetSprite(tType), tType);
                            junkSprite.Position = new Vector2(x * 16, y * 16);
                            junkSprite.OriginalLoc = junkSprite.Position;
                            junkSprite.Stationery = true;
                            junkSprite.Solid = true;
                            junkSprite.Hurts = false;
                            junkSprite.Drillable = true;
                            // The last character of rubble1 to rubble3 becomes DrillLevel, which
                            // UpdateNearbyThings compares with lvlDrill.
                            junkSprite.DrillLevel = Convert.ToInt32(tType.Substring(tType.Length - 1, 1));
                            MoveSprites.Add(junkSprite);
                        }
                        // Audio
                        if (tType.Substring(0, tType.Length - 2) == "audio\\audio")
                        {
                            Used = true;
                            cMovSprite junkSprite = new cMovSprite(this, ShipSprite, GetSprite(tType), tType);
                            junkSprite.Position = new Vector2(x * 16, y * 16);
                            junkSprite.OriginalLoc = junkSprite.Position;
                            junkSprite.Stationery = true;
                            junkSprite.Solid = false;
                            junkSprite.Hurts = false;
                            junkSprite.Drillable = false;
                            // The two-digit suffix becomes AudioShow, the log number Draw uses to
                            // pick the text; audio10 gives 10, whose display ends the game.
                            junkSprite.AudioShow = Convert.ToInt32(tType.Substring(tType.Length - 2, 2));
                            MoveSprites.Add(junkSprite);
                        }

                        // Doors
                        if (!Used)
                        {
                            // Only door names reach here, because every other matched type sets
                            // Used. LockLevel uses the same bands as rubble but includes 0 for the
                            // start corner, and TargetLoc is one tile in the direction given by
                            // the name's last letter.
                            cMovSprite junkSprite = new cMovSprite(this, ShipSprite, GetSprite(tType), tType);
                            junkSprite.Position = new Vector2(x * 16, y * 16);
                            junkSprite.OriginalLoc = junkSprite.Position;
                            junkSprite.WaitForPlayer = true;
                            int aqX = levelWidth / 4;
                            int aqY = levelHeight / 4;
                            junkSprite.LockLevel = 3;
                            if (x < aqX * 3 + 4 && y < aqY * 3 + 4) junkSprite.LockLevel = 2;
                            if (x < aqX * 2 + 4 && y < aqY * 2 + 4) junkSprite.LockLevel = 1;
                            if (x < aqX + 4 && y < aqY + 4) junkSprite.LockLevel = 0;
                            if (tType.Substring(tType.Length - 1, 1) == "u") junkSprite.TargetLoc = new Vector2(junkSprite.OriginalLoc.X, junkSprite.OriginalLoc.Y - 16);
                            if (tType.Substring(tType.Length - 1, 1) == "d") junkSprite.TargetLoc = new Vector2(junkSprite.OriginalLoc.X, junkSprite.OriginalLoc.Y + 16);
                            if (tType.Substring(tType.Length - 1, 1) == "l") junkSprite.TargetLoc = new Vector2(junkSprite.OriginalLoc.X - 16, junkSprite.OriginalLoc.Y);
                            if (tType.Substring(tType.Length - 1, 1) == "r") junkSprite.TargetLoc = new Vector2(junkSprite.OriginalLoc.X + 16, junkSprite.OriginalLoc.Y);
                            junkSprite.Solid = true;
                            MoveSprites.Add(junkSprite);
                        }
                    }
                }
            }

            // Do some door evaluation
            foreach (cMovSprite Door in MoveSprites)
            {
                // Each pair of doors on orthogonally adjacent tiles is set to the higher of their
                // two lock levels, so both halves of a double door open at the same hack level;
                // levels 1 and 2 both end at 2.
                if (Door.TextureDesc.Substring(0, Door.TextureDesc.Length - 1) == "doors\\door_")
                {
                    foreach (cMovSprite DoorTest in MoveSprites)
                    {
                        if (DoorTest.TextureDesc.Substring(0, DoorTest.TextureDesc.Length - 1) == "doors\\door_")
                        {
                            bool foundone = false;
                            if (DoorTest.Position.X == Door.Position.X + 16 && DoorTest.Position.Y == Door.Position.Y) foundone = true;
                            if (DoorTest.Position.X == Door.Position.X - 16 && DoorTest.Position.Y == Door.Position.Y) foundone = true;
                            if (DoorTest.Position.X == Door.Position.X && DoorTest.Position.Y == Door.Position.Y + 16) foundone = true;
                            if (DoorTest.Position.X == Door.Position.X && DoorTest.Position.Y == Door.Position.Y - 16) foundone = true;
                            if (foundone)
                            {
                                if (Door.LockLevel > DoorTest.LockLevel)
                                {
                                    DoorTest.LockLevel = Door.LockLevel;
                                }
                                else
                                {
                                    Door.LockLevel = DoorTest.LockLevel;
                                }
                            }
                        }
                    }
                }
            }

            // Make the door texture
            cMovSprite tDoor = new cMovSprite(this, ShipSprite, GetSprite("flair\\flair3"), "flair\\flair3");
            // Adds one fixed non-solid flair3 sprite at pixel (1600, 1600), tile (100, 100), which
            // lies in the bottom-right block slot that always uses the last block.
            tDoor.Position = new Vector2(1600f, 1600f);
            tDoor.OriginalLoc = tDoor.Position;
            tDoor.Stationery = true;
            tDoor.Solid = false;
            tDoor.Hurts = false;
            MoveSprites.Add(tDoor);
            
        }

        // Load stuffs
        protected override void LoadContent()
        {
            // Create sprite batch
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Load font
            fntAcknowledge = Content.Load<SpriteFont>("fonts\\Acknowledge14");

            // Create a scaled output for whatever we've got
            int scaleBackBufferWidth = GraphicsDevice.PresentationParameters.BackBufferWidth / 3;
            // The render target is a third of the back buffer, matching IM_SCALE, so 960x480 gives
            // a 320x160 frame that Draw scales back up.
            int scaleBackBufferHeight = GraphicsDevice.PresentationParameters.BackBufferHeight / 3;
            renderTarget = new RenderTarget2D(GraphicsDevice, scaleBackBufferWidth,
                 scaleBackBufferHeight, false,
                 GraphicsDevice.DisplayMode.Format, DepthFormat.Depth24);
            ScreenHeight = renderTarget.Height;
            ScreenWidth = renderTarget.Width;
            // The play area is the left three quarters of the frame, 240 of 320 pixels, and the
            // sidebar starts at that x. The -32 origin and +64 size add a two-tile margin to the
            // culling test.
            ScreenRect = new Rectangle(-32, -32, ((ScreenWidth / 2) + (ScreenWidth / 4)) + 64, ScreenHeight + 64);

            // DUMMY0 and black take indexes 0 and 1, so every real tile and object has an index of
            // at least 2 and cannot be confused with floor 0 or the raw wall marker 1 used while
            // the level is built.
            AddSprite("DUMMY0", Content.Load<Texture2D>("black"));
            AddSprite("black", Content.Load<Texture2D>("black"));

            AddSprite("floor", Content.Load<Texture2D>("floor"));
            AddSprite("usefuljunk", Content.Load<Texture2D>("usefuljunk"));

            // Wall tiles: three variants of each of the 16 CellMatches prefixes, plus RD1 to RD3
            // for the overlay. These IDs must match the names SetCellGeometry builds.
            AddSprite("leveltilesets\\iron\\NN1", Content.Load<Texture2D>(@"leveltilesets\iron\NN1"));
            AddSprite("leveltilesets\\iron\\NN2", Content.Load<Texture2D>(@"leveltilesets\iron\NN2"));
            AddSprite("leveltilesets\\iron\\NN3", Content.Load<Texture2D>(@"leveltilesets\iron\NN3"));

            AddSprite("leveltilesets\\iron\\EE1", Content.Load<Texture2D>(@"leveltilesets\iron\EE1"));
            AddSprite("leveltilesets\\iron\\EE2", Content.Load<Texture2D>(@"leveltilesets\iron\EE2"));
            AddSprite("leveltilesets\\iron\\EE3", Content.Load<Texture2D>(@"leveltilesets\iron\EE3"));

            AddSprite("leveltilesets\\iron\\SS1", Content.Load<Texture2D>(@"leveltilesets\iron\SS1"));
            AddSprite("leveltilesets\\iron\\SS2", Content.Load<Texture2D>(@"leveltilesets\iron\SS2"));
            AddSprite("leveltilesets\\iron\\SS3", Content.Load<Texture2D>(@"leveltilesets\iron\SS3"));

            AddSprite("leveltilesets\\iron\\WW1", Content.Load<Texture2D>(@"leveltilesets\iron\WW1"));
            AddSprite("leveltilesets\\iron\\WW2", Content.Load<Texture2D>(@"leveltilesets\iron\WW2"));
            AddSprite("leveltilesets\\iron\\WW3", Content.Load<Texture2D>(@"leveltilesets\iron\WW3"));

            AddSprite("leveltilesets\\iron\\NW1", Content.Load<Texture2D>(@"leveltilesets\iron\NW1"));
            AddSprite("leveltilesets\\iron\\NW2", Content.Load<Texture2D>(@"leveltilesets\iron\NW2"));
            AddSprite("leveltilesets\\iron\\NW3", Content.Load<Texture2D>(@"leveltilesets\iron\NW3"));

            AddSprite("leveltilesets\\iron\\NE1", Content.Load<Texture2D>(@"leveltilesets\iron\NE1"));
            AddSprite("leveltilesets\\iron\\NE2", Content.Load<Texture2D>(@"leveltilesets\iron\NE2"));
            AddSprite("leveltilesets\\iron\\NE3", Content.Load<Texture2D>(@"leveltilesets\iron\NE3"));

            AddSprite("leveltilesets\\iron\\SE1", Content.Load<Texture2D>(@"leveltilesets\iron\SE1"));
            AddSprite("leveltilesets\\iron\\SE2", Content.Load<Texture2D>(@"leveltilesets\iron\SE2"));
            AddSprite("leveltilesets\\iron\\SE3", Content.Load<Texture2D>(@"leveltilesets\iron\SE3"));

            AddSprite("leveltilesets\\iron\\SW1", Content.Load<Texture2D>(@"leveltilesets\iron\SW1"));
            AddSprite("leveltilesets\\iron\\SW2", Content.Load<Texture2D>(@"leveltilesets\iron\SW2"));
            AddSprite("leveltilesets\\iron\\SW3", Content.Load<Texture2D>(@"leveltilesets\iron\SW3"));

            AddSprite("leveltilesets\\iron\\LL1", Content.Load<Texture2D>(@"leveltilesets\iron\LL1"));
            AddSprite("leveltilesets\\iron\\LL2", Content.Load<Texture2D>(@"leveltilesets\iron\LL2"));
            AddSprite("leveltilesets\\iron\\LL3", Content.Load<Texture2D>(@"leveltilesets\iron\LL3"));

            AddSprite("leveltilesets\\iron\\UU1", Content.Load<Texture2D>(@"leveltilesets\iron\UU1"));
            AddSprite("leveltilesets\\iron\\UU2", Content.Load<Texture2D>(@"leveltilesets\iron\UU2"));
            AddSprite("leveltilesets\\iron\\UU3", Content.Load<Texture2D>(@"leveltilesets\iron\UU3"));

            AddSprite("leveltilesets\\iron\\NC1", Content.Load<Texture2D>(@"leveltilesets\iron\NC1"));
            AddSprite("leveltilesets\\iron\\NC2", Content.Load<Texture2D>(@"leveltilesets\iron\NC2"));
            AddSprite("leveltilesets\\iron\\NC3", Content.Load<Texture2D>(@"leveltilesets\iron\NC3"));

            AddSprite("leveltilesets\\iron\\EC1", Content.Load<Texture2D>(@"leveltilesets\iron\EC1"));
            AddSprite("leveltilesets\\iron\\EC2", Content.Load<Texture2D>(@"leveltilesets\iron\EC2"));
            AddSprite("leveltilesets\\iron\\EC3", Content.Load<Texture2D>(@"leveltilesets\iron\EC3"));

            AddSprite("leveltilesets\\iron\\SC1", Content.Load<Texture2D>(@"leveltilesets\iron\SC1"));
            AddSprite("leveltilesets\\iron\\SC2", Content.Load<Texture2D>(@"leveltilesets\iron\SC2"));
            AddSprite("leveltilesets\\iron\\SC3", Content.Load<Texture2D>(@"leveltilesets\iron\SC3"));

            AddSprite("leveltilesets\\iron\\WC1", Content.Load<Texture2D>(@"leveltilesets\iron\WC1"));
            AddSprite("leveltilesets\\iron\\WC2", Content.Load<Texture2D>(@"leveltilesets\iron\WC2"));
            AddSprite("leveltilesets\\iron\\WC3", Content.Load<Texture2D>(@"leveltilesets\iron\WC3"));

            AddSprite("leveltilesets\\iron\\XX1", Content.Load<Texture2D>(@"leveltilesets\iron\XX1"));
            AddSprite("leveltilesets\\iron\\XX2", Content.Load<Texture2D>(@"leveltilesets\iron\XX2"));
            AddSprite("leveltilesets\\iron\\XX3", Content.Load<Texture2D>(@"leveltilesets\iron\XX3"));

            AddSprite("leveltilesets\\iron\\CC1", Content.Load<Texture2D>(@"leveltilesets\iron\CC1"));
            AddSprite("leveltilesets\\iron\\CC2", Content.Load<Texture2D>(@"leveltilesets\iron\CC2"));
            AddSprite("leveltilesets\\iron\\CC3", Content.Load<Texture2D>(@"leveltilesets\iron\CC3"));

            AddSprite("leveltilesets\\iron\\RD1", Content.Load<Texture2D>(@"leveltilesets\iron\RD1"));
            AddSprite("leveltilesets\\iron\\RD2", Content.Load<Texture2D>(@"leveltilesets\iron\RD2"));
            AddSprite("leveltilesets\\iron\\RD3", Content.Load<Texture2D>(@"leveltilesets\iron\RD3"));

            AddSprite("bots\\0\\dome0", Content.Load<Texture2D>("bots\\0\\dome0"));
            AddSprite("bots\\0\\robotrack0", Content.Load<Texture2D>("bots\\0\\robotrack0"));
            AddSprite("bots\\0\\robotrack1", Content.Load<Texture2D>("bots\\0\\robotrack1"));
            AddSprite("bots\\0\\robotrack2", Content.Load<Texture2D>("bots\\0\\robotrack2"));
            AddSprite("bots\\0\\robotrack3", Content.Load<Texture2D>("bots\\0\\robotrack3"));

            AddSprite("bots\\arm_drill", Content.Load<Texture2D>("bots\\arm_drill"));
            AddSprite("bots\\arm_gun", Content.Load<Texture2D>("bots\\arm_gun"));
            AddSprite("bots\\arm_hack", Content.Load<Texture2D>("bots\\arm_hack"));
            AddSprite("bots\\arm_regen", Content.Load<Texture2D>("bots\\arm_regen"));
            AddSprite("bots\\arm_regenon", Content.Load<Texture2D>("bots\\arm_regenon"));

            AddSprite("pew\\pew_basic0", Content.Load<Texture2D>("pew\\pew_basic0"));
            AddSprite("pew\\pew_basic1", Content.Load<Texture2D>("pew\\pew_basic1"));
            AddSprite("pew\\pew_basic2", Content.Load<Texture2D>("pew\\pew_basic2"));
            AddSprite("pew\\pew_basic3", Content.Load<Texture2D>("pew\\pew_basic3"));

            // Door, acid, orb, rubble, log and flair IDs must be registered before PrepareBlocks
            // and CreateLevel run, since both turn names into indexes with IndexOf.
            AddSprite("doors\\door_d", Content.Load<Texture2D>("doors\\door_d"));
            AddSprite("doors\\door_u", Content.Load<Texture2D>("doors\\door_u"));
            AddSprite("doors\\door_l", Content.Load<Texture2D>("doors\\door_l"));
            AddSprite("doors\\door_r", Content.Load<Texture2D>("doors\\door_r"));

            AddSprite("enemies\\acid1", Content.Load<Texture2D>("enemies\\acid1"));
            AddSprite("enemies\\acid2", Content.Load<Texture2D>("enemies\\acid2"));
            AddSprite("enemies\\acid3", Content.Load<Texture2D>("enemies\\acid3"));
            AddSprite("enemies\\acid4", Content.Load<Texture2D>("enemies\\acid4"));
            AddSprite("enemies\\evilorb", Content.Load<Texture2D>("enemies\\evilorb"));

            AddSprite("ui\\gameover", Content.Load<Texture2D>("ui\\gameover"));
            AddSprite("ui\\backpanel", Content.Load<Texture2D>("ui\\backpanel"));
            AddSprite("ui\\logscreen", Content.Load<Texture2D>("ui\\logscreen"));
            AddSprite("ui\\locked1", Content.Load<Texture2D>("ui\\locked1"));
            AddSprite("ui\\locked2", Content.Load<Texture2D>("ui\\locked2"));
            AddSprite("ui\\locked3", Content.Load<Texture2D>("ui\\locked3"));
            AddSprite("ui\\scrollborder64", Content.Load<Texture2D>("ui\\scrollborder64"));
            AddSprite("ui\\scrollborder48", Content.Load<Texture2D>("ui\\scrollborder48"));
            AddSprite("ui\\scrollslice", Content.Load<Texture2D>("ui\\scrollslice"));
            AddSprite("ui\\icon_drill", Content.Load<Texture2D>("ui\\icon_drill"));
            AddSprite("ui\\icon_hack", Content.Load<Texture2D>("ui\\icon_hack"));
            AddSprite("ui\\icon_hazardtrax", Content.Load<Texture2D>("ui\\icon_hazardtrax"));
            AddSprite("ui\\icon_hull", Content.Load<Texture2D>("ui\\icon_hull"));
            AddSprite("ui\\icon_lasershield", Content.Load<Texture2D>("ui\\icon_lasershield"));
            AddSprite("ui\\icon_repair", Content.Load<Texture2D>("ui\\icon_repair"));
            AddSprite("ui\\select", Content.Load<Texture2D>("ui\\select"));
            AddSprite("ui\\junktumbler", Content.Load<Texture2D>("ui\\junktumbler"));
            AddSprite("ui\\upgradenotifier", Content.Load<Texture2D>("ui\\upgradenotifier"));

            AddSprite("rubble1", Content.Load<Texture2D>("rubble1"));
            AddSprite("rubble2", Content.Load<Texture2D>("rubble2"));
            AddSprite("rubble3", Content.Load<Texture2D>("rubble3"));

            AddSprite("audio\\audio01", Content.Load<Texture2D>("audio\\audio01"));
            AddSprite("audio\\audio02", Content.Load<Texture2D>("audio\\audio02"));
            AddSprite("audio\\audio03", Content.Load<Texture2D>("audio\\audio03"));
            AddSprite("audio\\audio04", Content.Load<Texture2D>("audio\\audio04"));
            AddSprite("audio\\audio05", Content.Load<Texture2D>("audio\\audio05"));
            AddSprite("audio\\audio06", Content.Load<Texture2D>("audio\\audio06"));
            AddSprite("audio\\audio07", Content.Load<Texture2D>("audio\\audio07"));
            AddSprite("audio\\audio08", Content.Load<Texture2D>("audio\\audio08"));
            AddSprite("audio\\audio09", Content.Load<Texture2D>("audio\\audio09"));
            AddSprite("audio\\audio10", Content.Load<Texture2D>("audio\\audio10"));

            AddSprite("flair\\flair0", Content.Load<Texture2D>("flair\\flair0"));
            AddSprite("flair\\flair1", Content.Load<Texture2D>("flair\\flair1"));
            AddSprite("flair\\flair2", Content.Load<Texture2D>("flair\\flair2"));
            
            AddSprite("flair\\flair3", Content.Load<Texture2D>("flair\\flair3"));
            AddSprite("flair\\flair4", Content.Load<Texture2D>("flair\\flair4"));

            sndThrust = Content.Load<SoundEffect>(@"sounds\burn");
            sndThrustInstance = sndThrust.CreateInstance();
            sndBGS = Content.Load<SoundEffect>(@"sounds\junkmain");
            sndBGSI = sndBGS.CreateInstance();
            sndBGSE = Content.Load<SoundEffect>(@"sounds\gameend");
            sndBGSEI = sndBGSE.CreateInstance();
            for (int i = 0; i < 2; i++)
            {
                sndPew[i] = Content.Load<SoundEffect>(@"sounds\pew" + i);
            }
            sndPickup = Content.Load<SoundEffect>(@"sounds\pickup");
            sndSplode = Content.Load<SoundEffect>(@"sounds\splode");
            sndTumbler = Content.Load<SoundEffect>(@"sounds\tumbler");
            sndHiss = Content.Load<SoundEffect>(@"sounds\acidhiss");

            // The ship is drawn at a fixed point, the centre of the play area, (120, 80) in a
            // 320x160 frame. Only ScreenCoord moves, so ShipLocation derives the ship's tile from
            // that offset.
            ShipSprite = new cSprite(GetSprite("bots\\0\\robotrack0"), new Vector2(((ScreenWidth / 2) + (ScreenWidth / 4)) / 2, ScreenHeight / 2), new Vector2(16, 16), ScreenWidth, ScreenHeight);
            ShipSprite.Game = this;
            ShipSprite.FrameCount = 3;
            ShipSprite.TimePerFrame = 0.05f;
            ShipSprite.BotType = "0";
            ShipSprite.SetTextureLayer(LAYER_TOPMOST, @"bots\" + ShipSprite.BotType + @"\dome0");
            // An offset of -64 puts the ship's world position at (184, 144), tile (11, 9), inside
            // the first block; the check after CreateLevel moves it if that tile is wall.
            ScreenCoord.X = -64;
            ScreenCoord.Y = -64;

            sndBGSI.Volume = 1f;
            sndBGSI.IsLooped = true;
            sndBGSI.Play();

            // Order matters: the blocks read sprite indexes, CreateLevel needs the blocks and
            // ShipSprite, which each cMovSprite receives, and the start-tile check needs the
            // finished level.
            PrepareBlocks();
            CreateLevel();
            PrepareEnemies();

            // Only a wall tile triggers the move; with RestrictVel false all four directions are
            // searched up to five tiles out, and if none is free the ship stays where it is.
            if (LevelAt((int)ShipLocation().X, (int)ShipLocation().Y) > 0)
                MoveToSafeLoc(5, false);
        }

        private void PrepareEnemies()
        {
        }
        protected override void UnloadContent()
        {
            // Disposes the ship's current texture; nothing else is released here.
            if (ShipSprite != null) ShipSprite.Texture.Dispose();
        }

        // Emit bullets from player
        protected void EmitBullet(GameTime gameTime)
        {
            // Fires at most once per 0.3 seconds. It shares TICK_LASTBULLET with the turret, so a
            // shot from either resets the cooldown of both.
            if (Tickers[TICK_LASTBULLET] + 0.3f < TotalElapsed)
            {
                sndPew[0].Play();
                cBulletSprite tBullet = new cBulletSprite(this, ShipSprite, GetSprite("pew\\pew_basic0"));
                BulletSprites.Add(tBullet);
                Tickers[TICK_LASTBULLET] = TotalElapsed;
            }
        }

        // Emit bullets from enemies
        public void EmitEnemyBullet(GameTime gameTime, Vector2 position, Vector2 origin)
        {
            // Spawns a red hostile bullet at position plus origin, aimed at the ship's screen
            // Position. Adding PiOver2 puts the angle in the ship's convention, where a direction
            // of 0 points up.
            sndPew[0].Play();

            cBulletSprite tBullet = new cBulletSprite(this, ShipSprite, GetSprite("pew\\pew_basic0"));
            tBullet.HurtPlayer = true;
            tBullet.Position = position + origin;
    
            tBullet.scopeColor = Color.Red;

            tBullet.Direction = (float)Math.Atan2(
                    ShipSprite.Position.Y - tBullet.ActualPos.Y,
                    ShipSprite.Position.X - tBullet.ActualPos.X) + MathHelper.PiOver2;
            BulletSprites.Add(tBullet);
        }

        // Pew from the weapon turret.  Takes a target vector, in graphics coordinates
        private void EmitPlayerBullet(Vector2 Target)
        {
            // Cooldown falls with turret level: 1 second at level 1, 0.5 at level 2 and 0.2 at
            // level 3.
            float tROF = 0f;
            if (lvlShield == 1) tROF = 1f;
            if (lvlShield == 2) tROF = 0.5f;
            if (lvlShield == 3) tROF = 0.2f;
            if (Tickers[TICK_LASTBULLET] + tROF < TotalElapsed)
            {
                sndPew[1].Play();

                cBulletSprite tBullet = new cBulletSprite(this, ShipSprite, GetSprite("pew\\pew_basic0"));
                tBullet.HurtPlayer = false;
                // Starts the shot at the corner of the ship's tile in world pixels plus half the
                // ship's size, which is the tile centre for a 16x16 ship.
                tBullet.Position = ShipLocation() * 16 + ShipSprite.Size / 2;
                tBullet.scopeColor = Color.Blue;
                tBullet.BulletSpeed = 3f;
                tBullet.Direction = (float)Math.Atan2(
                        ( Target.Y ) - ( tBullet.ActualPos.Y - 8 ),
                        ( Target.X ) - ( tBullet.ActualPos.X - 8 )) + MathHelper.PiOver2;
                BulletSprites.Add(tBullet);

                Tickers[TICK_LASTBULLET] = TotalElapsed;
            }
        }
        // Snaps the ship out of a collision state
        private void MoveToSafeLoc(int Range, bool RestrictVel = true)
        {
            // If the ship's tile is already free it only recentres the ship on that tile;
            // otherwise it looks 1 to Range tiles left, right, up and down for a free tile and
            // moves there, leaving ScreenCoord alone if none is found. Free means floor 0 with no
            // solid sprite.
            Vector2 shipLoc = ShipLocation();
            if (LevelAt((int)shipLoc.X, (int)shipLoc.Y) == 0 && MoveSpriteTexAtLevelLoc((int)shipLoc.X, (int)shipLoc.Y, true) <= 0)
            {
                // Solves world = Position - ScreenCoord for the tile centre, giving ScreenCoord =
                // Position - tile*16 - 8. With Position (120, 80) and tile (11, 9) this is (-64,
                // -72), which puts the ship at world (184, 152), the middle of that tile.
                Vector2 tScreenLoc = -1 * (shipLoc * 16 - ShipSprite.Position);
                ScreenCoord.X = tScreenLoc.X - 8;
                ScreenCoord.Y = tScreenLoc.Y - 8;
            }
            else
            {
                for (int checkCount = 1; checkCount <= Range; checkCount++)
                {
                    // With RestrictVel the search only goes back against the motion: moving left,
                    // negative X velocity, tries tiles to the right, and so on. Each break leaves
                    // the whole search, so the nearest distance wins and ties go in the order +X,
                    // -X, +Y, -Y.
                    if (ShipSprite.Velocity.X < 0 || RestrictVel == false)
                    {
                        shipLoc = ShipLocation();
                        shipLoc.X = shipLoc.X + checkCount;

                        if (LevelAt((int)shipLoc.X, (int)shipLoc.Y) == 0 && MoveSpriteTexAtLevelLoc((int)shipLoc.X, (int)shipLoc.Y, true) <= 0)
                        {
                            Vector2 tScreenLoc = -1 * (shipLoc * 16 - ShipSprite.Position);
                            ScreenCoord.X = tScreenLoc.X - 8;
                            ScreenCoord.Y = tScreenLoc.Y - 8;
                            break;
                        }
                    }
                    if (ShipSprite.Velocity.X > 0 || RestrictVel == false)
                    {
                        shipLoc = ShipLocation();
                        shipLoc.X = shipLoc.X - checkCount;

                        if (LevelAt((int)shipLoc.X, (int)shipLoc.Y) == 0 && MoveSpriteTexAtLevelLoc((int)shipLoc.X, (int)shipLoc.Y, true) <= 0)
                        {
                            Vector2 tScreenLoc = -1 * (shipLoc * 16 - ShipSprite.Position);
                            ScreenCoord.X = tScreenLoc.X - 8;
                            ScreenCoord.Y = tScreenLoc.Y - 8;
                            break;
                        }
                    }

                    if (ShipSprite.Velocity.Y < 0 || RestrictVel == false)
                    {
                        shipLoc = ShipLocation();
                        shipLoc.Y = shipLoc.Y + checkCount;

                        if (LevelAt((int)shipLoc.X, (int)shipLoc.Y) == 0 && MoveSpriteTexAtLevelLoc((int)shipLoc.X, (int)shipLoc.Y, true) <= 0)
                        {
                            Vector2 tScreenLoc = -1 * (shipLoc * 16 - ShipSprite.Position);
                            ScreenCoord.X = tScreenLoc.X - 8;
                            ScreenCoord.Y = tScreenLoc.Y - 8;
                            break;
                        }
                    }
                    if (ShipSprite.Velocity.Y > 0 || RestrictVel == false)
                    {
                        shipLoc = ShipLocation();
                        shipLoc.Y = shipLoc.Y - checkCount;

                        if (LevelAt((int)shipLoc.X, (int)shipLoc.Y) == 0 && MoveSpriteTexAtLevelLoc((int)shipLoc.X, (int)shipLoc.Y, true) <= 0)
                        {
                            Vector2 tScreenLoc = -1 * (shipLoc * 16 - ShipSprite.Position);
                            ScreenCoord.X = tScreenLoc.X - 8;
                            ScreenCoord.Y = tScreenLoc.Y - 8;
                            break;
                        }
                    }
                }
            }
        }
        private void GameOver()
        {
            // Stops Update from the next frame through its GG_NONE check and makes Draw show the
            // game over screen.
            GameOverType = GG_BAD;
            sndBGSI.Stop();
        }
        private void DecHealth(int DecBy)
        {
            // Damage comes in two steps: a call with nothing pending records DecBy and the time,
            // and a call more than 0.1 seconds later applies that recorded amount and records a
            // new one. A single call only arms a hit, and a pending hit never expires, so the next
            // call, however late, applies it at once. At 60 frames a second on acid the first 2
            // points land about seven frames in.
            if (Tickers[TICK_DECHEALTH] + 0.1f < TotalElapsed && DecHealthN == true)
            {
                DecHealthN = false;
                // Clamped to 0 to 100, not to MaxHealth.
                Health = (int)MathHelper.Clamp(Health - LastDecHealthV, 0, 100);
                if (Health <= 0)
                {
                    GameOver();
                }
            }
            if (DecHealthN == false)
            {
                LastDecHealthV = DecBy;
                DecHealthN = true;
                Tickers[TICK_DECHEALTH] = TotalElapsed;
            }
        }
        private void IncHealth()
        {
            // Same two-step pattern with a 0.5-second gap and a fixed gain of 1 capped at
            // MaxHealth; called every frame it heals about 2 points a second.
            if (Tickers[TICK_INCHEALTH] + 0.5f < TotalElapsed && IncHealthN == true)
            {
                IncHealthN = false;
                Health = (int)MathHelper.Clamp(Health + 1, 0, MaxHealth);
            }
            if (IncHealthN == false)
            {
                IncHealthN = true;
                Tickers[TICK_INCHEALTH] = TotalElapsed;
            }
        }

        #region Update Game
        /// <summary>
        /// Starts at 50 and is raised to 75, 85 and 100 by hull upgrades; the health bar takes raw
        /// health as a percentage, so a full 50 fills half of it.
        /// </summary>
        private int MaxHealth = 50;
        private int Health = 50;
        /// <summary>
        /// While set, a held W is ignored; it clears once W is released.
        /// </summary>
        private bool FwdLock = false;

        // Upgrade vars
        private int EvolveStep = 0;
        /// <summary>
        /// EvolveStep is 0 when idle, 1 while the selector flashes and 2 once EvolvePicked, 0 to 5
        /// in sidebar order, has been applied.
        /// </summary>
        private int EvolvePicked = 0;

        /// <summary>
        /// Seconds the selector stays on the picked row in step 2: 1 normally, 3 when the roll
        /// completed a level.
        /// </summary>
        private float tmpEvoCtr = 1f;

        // Lazyness
        private int lvlHack = 0;
        private int lvlDrill = 0;
        private int lvlShield = 0;
        private int lvlTracks = 0;
        private int lvlHull = 0;
        private int lvlRepair = 0;
        /// <summary>
        /// The sbv values are the 0 to 100 progress bars shown in the sidebar; the lvl values above
        /// are the levels those bars unlock.
        /// </summary>
        private int sbvHack = 0;
        private int sbvDrill = 0;
        private int sbvShield = 0;
        private int sbvTracks = 0;
        /// <summary>
        /// Text drawn beside the upgrade notifier while ShowUpgrade is set.
        /// </summary>
        public string LastUpgradeText = "";
        private int sbvHull = 0;
        private int sbvRepair = 0;

        private void AddNewJunk()
        {
            // Tries up to 100 random cells and drops junk on the first five that are floor with no
            // sprite on them, so a crowded level may get fewer than five.
            int Junked = 0;
            int tmpCount = 0;
            while(true)
            {
                tmpCount++;
                int tmpX = rnd.Next(0, levelWidth);
                int tmpY = rnd.Next(0, levelWidth);
                if (level[tmpX, tmpY] == 0 && MoveSpriteAtLevelLoc(tmpX, tmpY) == null)
                {
                    cMovSprite junkSprite = new cMovSprite(this, ShipSprite, GetSprite("usefuljunk"), "usefuljunk");
                    junkSprite.Position = new Vector2(tmpX * 16, tmpY * 16);
                    junkSprite.OriginalLoc = junkSprite.Position;
                    junkSprite.Stationery = true;
                    junkSprite.Solid = false;
                    MoveSprites.Add(junkSprite);
                    Junked++;
                }
                if (Junked >= 5 || tmpCount >= 100) break;
            }
        }

        protected override void Update(GameTime gameTime)
        {
            // TotalElapsed advances before the game-over check, so the clock keeps running after
            // the game ends while all input and simulation stop.
            TotalElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;

            #region Key handling code
            if (GameOverType != GG_NONE) return;

            KeyboardState state = Keyboard.GetState();
            // I don't normally use the NumPad keys for stuff which is why I use the normal row keys
            bool aKeyD = state.IsKeyDown(Keys.A);
            bool dKeyD = state.IsKeyDown(Keys.D);
            bool wKeyD = state.IsKeyDown(Keys.W);

            // Perform key actions
            // Compares with oldState so holding E counts once.
            if (state.IsKeyDown(Keys.E) && !oldState.IsKeyDown(Keys.E))
            {
                // A roll needs 50 scrap, no roll in progress and at least one upgrade below its
                // maximum; the rest of the roll runs in Draw.
                if (Evolving == false && Scrap >= SCRAP_COST && !MaxEvo())
                {
                    Evolving = true;
                    sndTumbler.Play();
                    EvolveStep = 1;
                    Tickers[TICK_EVOSTEP1] = TotalElapsed;
                    Scrap -= SCRAP_COST;
                    tmpEvoCtr = 1f;
                }
            }
            // Stored after the E test so the next frame can tell a new press from a held key.
            oldState = state;
            if (FwdLock) if (!wKeyD) FwdLock = false;
            if (FwdLock && wKeyD) wKeyD = false;

            // game exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed) Exit();

            // gamepad stick control
            if (GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.X < 0) ShipSprite.Direction -= MathHelper.Clamp(Math.Abs(GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.X / 10), 0.001f, 0.1f);
            // Stick deflection turns the ship by a tenth of its value per frame, clamped to 0.001
            // to 0.1 radians, so full deflection turns 0.1 radians a frame.
            if (GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.X > 0) ShipSprite.Direction += MathHelper.Clamp(Math.Abs(GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.X / 10), 0.001f, 0.1f);
            // key rotation
            if (aKeyD != false) ShipSprite.Direction -= 0.05f;
            // A and D turn a fixed 0.05 radians per frame, half the stick's maximum.
            if (dKeyD != false) ShipSprite.Direction += 0.05f;

            // Movement
            CheckCollision();
            // The check uses the tile reached last frame. A blocked ship is pushed back one tile
            // against its motion, and a thrust held this frame is cancelled with speed and
            // velocity cleared.
            if (Colliding)
            {
                MoveToSafeLoc(1, true);
            }
            if ((Colliding && wKeyD))
            {
                wKeyD = false;
                ShipSprite.Speed = 0;
                ShipSprite.Velocity = Vector2.Zero;
            }
            if (wKeyD)
            {
                // Keyboard thrust counts as a 0.75 trigger press.
                AccelerateShip(0.75f);
            }
            if (GamePad.GetState(PlayerIndex.One).Triggers.Right > 0)
            {
                AccelerateShip(GamePad.GetState(PlayerIndex.One).Triggers.Right);
                wKeyD = true;
            }

            // AccelerateShip adds 0.5 to Speed and caps it at 0.025, so any thrust sets Thrusting;
            // it stays set until coasting lowers Speed below 0.023.
            ShipSprite.Thrusting = ShipSprite.Speed >= 0.023;

            if (GamePad.GetState(PlayerIndex.One).Buttons.A == ButtonState.Pressed)
                EmitBullet(gameTime);

            ShipSprite.Update(gameTime);
            LastScreenCoord = ScreenCoord;
            // The world moves opposite to the ship: ScreenCoord shifts by -(Velocity * Speed) each
            // frame. With Velocity capped at length 50 and Speed at 0.025, the ship covers at most
            // 1.25 pixels a frame.
            ScreenCoord += (-1f * (ShipSprite.Velocity * ShipSprite.Speed));

            if (!wKeyD)
            {
                // Coasting is applied in steps 0.3 seconds apart: each lowers Speed by 0.001 and
                // keeps 40 percent of the velocity, zeroing it once both components are within
                // 0.01. From 50 it takes ten steps, about three seconds, to stop.
                if (Tickers[TICK_INERTIA] + 0.3f < TotalElapsed)
                {
                    if (ShipSprite.Speed > 0)
                    {
                        ShipSprite.Speed -= 0.001f;
                    }
                    if (ShipSprite.Speed < 0)
                    {
                        ShipSprite.Speed = 0;
                    }
                    if (ShipSprite.Velocity != Vector2.Zero)
                    {
                        ShipSprite.Velocity -= ShipSprite.Velocity * 0.6f;
                        if ((ShipSprite.Velocity.X <= 0.01f && ShipSprite.Velocity.X >= -0.01f) && (ShipSprite.Velocity.Y <= 0.01f && ShipSprite.Velocity.Y >= -0.01f))
                        ShipSprite.Velocity = Vector2.Zero;
                    }

                    Tickers[TICK_INERTIA] = TotalElapsed;
                }
            }

            // Proximity work runs only when the ship enters a new tile, so while it sits still
            // nearby changes are not noticed and the previous results stay in force.
            if (LastShipLocation != ShipLocation())
            {
                UpdateNearbyThings();
                LastShipLocation = ShipLocation();
            }

            // Add new junk to the mix over time
            if (Tickers[TICK_NEWJUNK] + 30 < TotalElapsed)
            {
                // Every 30 seconds up to five more junk pieces are scattered.
                Tickers[TICK_NEWJUNK] = TotalElapsed;
                AddNewJunk();
            }

            // FireAtLoc is only non-zero while the turret upgrade exists and an orb was in range
            // at the last tile change.
            if (FireAtLoc != Vector2.Zero)
            {
                EmitPlayerBullet(FireAtLoc);
            }

            // move sprite objects
            Vector2 tPos = ShipLocation();
            // Only the first sprite on the ship's tile is examined; acid hurts unless hazard
            // tracks are fitted, and the hiss plays on every frame spent on it.
            cMovSprite tMov = MoveSpriteAtLevelLoc((int)tPos.X, (int)tPos.Y);
            if (tMov != null)
            {
                if (tMov.TextureDesc.Substring(0, tMov.TextureDesc.Length - 1) == "enemies\\acid")
                {
                    if (lvlTracks == 0)
                    {
                        sndHiss.Play();
                        DecHealth(HLTH_ACID);
                    }
                }
            }

            // update objects

            UpdateEnemies(gameTime);
            UpdateBullets(gameTime);
            UpdateMovSprites(gameTime);

            // With self repair the arm switches to its active image while health is below
            // MaxHealth, and IncHealth runs every frame.
            if (lvlRepair > 0)
            {
                if (ShipSprite.Textures[LAYER_SRS] != null)
                {
                    if (Health < MaxHealth)
                    {
                        if (ShipSprite.TextureName[LAYER_SRS] != @"bots\arm_regenon") ShipSprite.SetTextureLayer(LAYER_SRS, @"bots\arm_regenon");
                    }
                    else
                    {
                        if (ShipSprite.TextureName[LAYER_SRS] != @"bots\arm_regen") ShipSprite.SetTextureLayer(LAYER_SRS, @"bots\arm_regen");
                    }
                }
                IncHealth();
            }

            #endregion

            base.Update(gameTime);
        }
        #endregion

        /// <summary>
        /// Runs the tile-based proximity checks, each over its own square around the ship:
        /// unlocking in 5x5, drilling in 3x3, orb alerts in 7x7, turret targeting in 11x11 and
        /// pickups on the ship's own tile. MoveSpriteAtLevelLoc returns only the first sprite on a
        /// tile, so each tile contributes one sprite per check.
        /// </summary>
        private void UpdateNearbyThings()
        {
            // Unlock level doors, enemies
            Vector2 tLocation = ShipLocation();
            cMovSprite tSprite = null;
            // Cleared first so the warning only names a lock still in range; when several locked
            // sprites are near, the last one scanned wins.
            DisplayLockWarning = 0;
            for (int x = (int)tLocation.X - 2; x <= (int)tLocation.X + 2; x++)
            {
                for (int y = (int)tLocation.Y - 2; y <= (int)tLocation.Y + 2; y++)
                {
                    tSprite = MoveSpriteAtLevelLoc(x, y);
                    if (tSprite != null)
                    {
                        // Any sprite whose LockLevel is at or below the hack level gets Move set;
                        // a higher one raises the warning and restarts its 0.3-second display.
                        if (lvlHack >= tSprite.LockLevel)
                        {
                            if (!tSprite.Move) tSprite.Move = true;
                        }
                        else
                        {
                            DisplayLockWarning = tSprite.LockLevel;
                            Tickers[TICK_LOCKWARNING] = TotalElapsed;
                        }
                    }
                }
            }

            // Decompose Level
            for (int x = (int)tLocation.X - 1; x <= (int)tLocation.X + 1; x++)
            {
                for (int y = (int)tLocation.Y - 1; y <= (int)tLocation.Y + 1; y++)
                {
                    tSprite = MoveSpriteAtLevelLoc(x, y);
                    if (tSprite != null)
                    {
                        // Drillable rubble whose DrillLevel the drill meets is removed; removing
                        // here is allowed because MoveSpriteAtLevelLoc's loop has already
                        // returned.
                        if (lvlDrill >= tSprite.DrillLevel && tSprite.Drillable)
                        {
                            MoveSprites.Remove(tSprite);
                            sndSplode.Play();
                        }
                    }
                }
            }
            // Turret at enemies
            for (int x = (int)tLocation.X - 3; x <= (int)tLocation.X + 3; x++)
            {
                for (int y = (int)tLocation.Y - 3; y <= (int)tLocation.Y + 3; y++)
                {
                    tSprite = MoveSpriteAtLevelLoc(x, y);
                    if (tSprite != null)
                    {
                        if (tSprite.TextureDesc == "enemies\\evilorb")
                        {
                            // FireAtPlayer is set here and never cleared in this method, so an orb
                            // once alerted stays alerted.
                            tSprite.FireAtPlayer = true;
                        }
                    }
                }
            }
            // Reset and refilled on each tile change; the last orb found in the 11x11 scan becomes
            // the target, and nothing is targeted without the turret upgrade.
            FireAtLoc = Vector2.Zero;
            for (int x = (int)tLocation.X - 5; x <= (int)tLocation.X + 5; x++)
            {
                for (int y = (int)tLocation.Y - 5; y <= (int)tLocation.Y + 5; y++)
                {
                    tSprite = MoveSpriteAtLevelLoc(x, y);
                    if (tSprite != null)
                    {
                        if (tSprite.TextureDesc == "enemies\\evilorb")
                        {
                            if (lvlShield > 0) FireAtLoc = tSprite.ActualPos;
                        }
                    }
                }
            }
            // Retrieve junk
            ShowAudio = 0;
            // Junk on the ship's tile is worth 100 scrap, enough for two rolls. ShowAudio was
            // cleared above, so a log shows only while the ship sits on its tile.
            tSprite = MoveSpriteAtLevelLoc((int)tLocation.X, (int)tLocation.Y);
            if (tSprite != null)
            {
                if (tSprite.TextureDesc == "usefuljunk")
                {
                    MoveSprites.Remove(tSprite);
                    Scrap += 100;
                    sndPickup.Play();
                }
                if (tSprite.AudioShow > 0) ShowAudio = tSprite.AudioShow;
            }
        }

        // Ship acceleration
        private void AccelerateShip(float mpy)
        {
            // Direction minus PiOver2 turns the ship's angle into a unit vector with 0 pointing up
            // the screen, since cos(-PiOver2) is 0 and sin(-PiOver2) is -1.
            Vector2 tVector = new Vector2((float)Math.Cos(ShipSprite.Direction - MathHelper.PiOver2), (float)Math.Sin(ShipSprite.Direction - MathHelper.PiOver2));
            tVector = Vector2.Normalize(tVector);
            ShipMainVector.X = tVector.X;
            ShipMainVector.Y = tVector.Y;
            ShipMainVector.Z = 0.5f;
            // mpy is scaled by 8 and clamped to 0.01 to 8, so the keyboard's 0.75 adds 6 to
            // Velocity per frame and a full trigger adds 8.
            float tAcceleration = MathHelper.Clamp((mpy * 8f), 0.01f, 8f);
            ShipSprite.Velocity += (tVector * tAcceleration);
            ShipSprite.Speed += ShipMainVector.Z;
            if (ShipSprite.Speed >= 0.025f) ShipSprite.Speed = 0.025f;
            float aMaxSpeed = 50f;
            // If either component passes 50 in either sign, the velocity is rescaled to length 50
            // with its direction kept.
            if (ShipSprite.Velocity.X > aMaxSpeed || ShipSprite.Velocity.Y > aMaxSpeed)
                ShipSprite.Velocity = Vector2.Normalize(ShipSprite.Velocity) * aMaxSpeed;
            if (ShipSprite.Velocity.X < -aMaxSpeed || ShipSprite.Velocity.Y < -aMaxSpeed)
                ShipSprite.Velocity = Vector2.Normalize(ShipSprite.Velocity) * aMaxSpeed;
        }

        #region Updating and Drawing Elements
        private void UpdateMovSprites(GameTime gameTime)
        {
            // This is a foreach over MoveSprites, so an add or remove on that list during a
            // sprite's Update would make the enumerator throw.
            foreach (cMovSprite tSprite in MoveSprites)
            {
                    tSprite.Update(gameTime);
            }
        }
        // Bullets
        private void UpdateBullets(GameTime gameTime)
        {
            // After a bullet moves, its tile decides what it hits: a wall kills it, a hostile
            // bullet within one tile of the ship dies and deals 6 damage, and a player bullet on
            // an orb's tile dies and takes one health from the orb. These tests only run while the
            // bullet's tile is inside the grid.
            foreach (cBulletSprite tSprite in BulletSprites)
            {
                tSprite.Update(gameTime);
                Vector2 tPos = tSprite.Position;
                tPos.X = (float)Math.Floor(tPos.X / 16);
                tPos.Y = (float)Math.Floor(tPos.Y / 16);
                if (tPos.X >= 0 && tPos.Y >= 0 && tPos.X < levelWidth && tPos.Y < levelHeight)
                {
                    // Ouch, if you hit a wall
                    if (level[(int)tPos.X, (int)tPos.Y] >= 1) { tSprite.Dead = true; }
                    // Ouch, if it hits the player
                    if (NearPlayer(tPos * 16, 1) && tSprite.HurtPlayer == true) { tSprite.Dead = true; DecHealth(HLTH_TURRET); }
                    cMovSprite tTemp = MoveSpriteAtLevelLoc((int)tPos.X, (int)tPos.Y);
                    if (tTemp != null && tSprite.HurtPlayer == false)
                    {
                        if (tTemp.TextureDesc == "enemies\\evilorb")
                        {
                            tSprite.Dead = true;
                            tTemp.Health--;
                            // A destroyed orb is replaced by junk on its tile, and the turret
                            // target is cleared until the next tile change.
                            if (tTemp.Health <= 0)
                            {
                                FireAtLoc = Vector2.Zero;
                                sndSplode.Play();
                                MoveSprites.Remove(tTemp);
                                cMovSprite junkSprite = new cMovSprite(this, ShipSprite, GetSprite("usefuljunk"), "usefuljunk");
                                junkSprite.Position = new Vector2((int)tPos.X * 16, (int)tPos.Y * 16);
                                junkSprite.OriginalLoc = junkSprite.Position;
                                junkSprite.Stationery = true;
                                junkSprite.Solid = false;
                                MoveSprites.Add(junkSprite);
                            }
                        }
                    }
                }
            }
            // Dead bullets are removed after the update loop, counting down so RemoveAt does not
            // shift entries still to be checked and the foreach above never sees the list change.
            for (int i = BulletSprites.Count - 1; i >= 0; i--)
            {
                if (BulletSprites[i].Dead) BulletSprites.RemoveAt(i);
            }
        }
        private void DrawBullets(GameTime gameTime, SpriteBatch spriteBatch)
        {
            foreach (cBulletSprite tSprite in BulletSprites)
            {
                tSprite.Draw(spriteBatch);
            }
        }
        private void DrawMovSprites(GameTime gameTime, SpriteBatch spriteBatch)
        {
            foreach (cMovSprite tSprite in MoveSprites)
            {
                    tSprite.Draw(spriteBatch);
            }
        }
        private void UpdateEnemies(GameTime gameTime)
        {
        }
        private void DrawEnemies(GameTime gameTime, SpriteBatch spriteBatch)
        {
        }
        #endregion
        #region Level stuff

        // Check what is at the map
        private int LevelAt(int X, int Y)
        {
            // Returns -1 outside the grid; callers testing for 1 or more treat that as open, while
            // callers testing for 0 treat it as blocked.
            if (X >= 0 && Y >= 0 && X < levelWidth && Y < levelHeight)
            {
                return level[X,Y];
            }
            else return -1;
        }

        // Check how near a movsprite is to an X,Y location
        private cMovSprite MoveSpriteAtLevelLoc(int x, int y)
        {
            // Linear search for the first sprite whose top-left pixel falls in the given tile; a
            // sprite part way into the next tile is found at the tile holding its corner.
            cMovSprite ret = null;
            foreach (cMovSprite Kitem in MoveSprites)
            {
                Vector2 tPos = Kitem.Position;
                tPos.X = (float)Math.Floor(tPos.X / 16);
                tPos.Y = (float)Math.Floor(tPos.Y / 16);
                if (tPos.X == x && tPos.Y == y)
                {
                    ret = Kitem;
                    break;
                }
            }
            return ret;
        }
        // Check how near a movsprite is to an X,Y location, return texid
        private int MoveSpriteTexAtLevelLoc(int x, int y, bool Solid)
        {
            // Returns the SpriteList index of the first sprite on the tile, or -1 for none; with
            // Solid true, non-solid sprites are skipped and the search goes on past them.
            int ret = -1;
            foreach (cMovSprite tKItem in MoveSprites)
            {
                Vector2 tPos = tKItem.Position;
                tPos.X = (float)Math.Floor(tPos.X / 16);
                tPos.Y = (float)Math.Floor(tPos.Y / 16);
                if (tPos.X == x && tPos.Y == y)
                {
                    if (Solid)
                    {
                        if (tKItem.Solid)
                        {
                            ret = SpriteListID.IndexOf(tKItem.TextureDesc);
                            break;
                        }
                    }
                    else
                    {
                        ret = SpriteListID.IndexOf(tKItem.TextureDesc);
                        break;
                    }
                }
            }
            return ret;
        }
        #endregion

        #region Level Drawing
        // Locate on current level
        private Vector2 ShipLocation()
        {
            // The ship's world pixel is its screen Position minus ScreenCoord, and floor division
            // by 16 gives the tile; Math.Floor keeps a negative position in tile -1 instead of
            // rounding towards 0.
            Vector2 ret = -1f * ScreenCoord + ShipSprite.Position;
            ret.X = (float)Math.Floor(ret.X / 16);
            ret.Y = (float)Math.Floor(ret.Y / 16);
            return ret;
        }
        #endregion

        #region HUD drawing

        private void DrawScrollBar(Vector3 BarDetails, Color aColor, int BarSize)
        {
            // Draws inside the sidebar, which starts three quarters across the frame; BarDetails X
            // and Y are offsets from there. The border texture name ends in BarSize, so only 64
            // and 48 have images, and the fill is one slice per pixel.
            int ScreenP = ScreenWidth / 4 * 3;
            // Z is a 0 to 100 percentage. At 50% on a 64-pixel bar, 31 slices are drawn.
            int BarLvl = (int)(BarDetails.Z / 100 * (BarSize - 2));
            spriteBatch.Draw(GetSprite("ui\\scrollborder" + BarSize), new Vector2(ScreenP + (int)BarDetails.X, (int)BarDetails.Y),
                            null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.42f);
            for (int i = 0; i < BarLvl; i++)
                spriteBatch.Draw(GetSprite("ui\\scrollslice"), new Vector2(ScreenP + (int)BarDetails.X + 1 + i, (int)BarDetails.Y + 1),
                            null, aColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.41f);
        }

        // Returns if the player is fully upgraded
        private bool MaxEvo()
        {
            // Refuses a roll when all six upgrades are maxed; the pick loop in Draw relies on
            // this, since it rerolls until it finds an upgrade below its maximum.
            return lvlHack == LVLHACK_MAX && lvlDrill == LVLDRILL_MAX && lvlShield == LVLSHIELD_MAX && lvlTracks == LVLTRACKS_MAX && lvlHull == LVLHULL_MAX && lvlRepair == LVLREPAIR_MAX;
        }
        #endregion

        /// <summary>
        /// Two passes: the world and sidebar are drawn into the small render target, then that
        /// image is scaled up by IM_SCALE onto the back buffer and the log text, level labels and
        /// upgrade message are drawn over it at full size. Draw also advances the upgrade roll and
        /// ends the game on the last log, so both happen only as often as Draw runs.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            #region Micro Scale
            // Let's go micro-scale
            GraphicsDevice.SetRenderTarget(renderTarget);

            GraphicsDevice.Clear(Color.Black);

            // Prepare sprite batch with our shiny pixel filtering on the scaled textures
            spriteBatch.Begin(SpriteSortMode.FrontToBack, null, SamplerState.PointWrap, null, null);

            // Draw ship
            ShipSprite.Draw(spriteBatch);
            DrawEnemies(gameTime, spriteBatch);
            DrawBullets(gameTime, spriteBatch);
            DrawMovSprites(gameTime, spriteBatch);

            #region Draw map / block
            Texture2D tMaskTex = null;
            Rectangle tShipRect = new Rectangle((int)ShipSprite.Position.X - ShipSprite.Texture.Width / 2 + 2, (int)ShipSprite.Position.Y - ShipSprite.Texture.Height / 2 + 2, 12, 12);

            for (int x = 0; x < level.GetLength(0); x++)
                for (int y = 0; y < level.GetLength(1); y++)
                {

                    Rectangle tRect = new Rectangle(x * 16 + (int)ScreenCoord.X, y * 16 + (int)ScreenCoord.Y, 16, 16);
                    // Every cell is visited each frame but only those overlapping ScreenRect are
                    // drawn: floor first, then the wall tile and the overlay at higher depths,
                    // which FrontToBack sorting places on top.
                    if (ScreenRect.X < tRect.Right && ScreenRect.Right > tRect.X && ScreenRect.Y < tRect.Bottom && ScreenRect.Bottom > tRect.Y)
                    {
                        spriteBatch.Draw(GetSprite("floor"), new Vector2(x, y) * 16 + ScreenCoord
                                       , null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.05f);
                        // Only values of 1 or more index SpriteList, so floor and negative cells
                        // show bare floor.
                        if (level[x, y] >= 1)
                        {
                            tMaskTex = SpriteList[level[x, y]];
                        spriteBatch.Draw(tMaskTex, new Vector2(x, y) * 16 + ScreenCoord
                                           , null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.1f);
                        }
                        if (levelO[x, y] >= 1)
                        {
                            tMaskTex = SpriteList[levelO[x, y]];
                        spriteBatch.Draw(tMaskTex, new Vector2(x, y) * 16 + ScreenCoord
                                           , null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.2f);
                        }
                    }
                }
            #endregion
            // Draw other stuff
            // Write the sidebar
            spriteBatch.Draw(GetSprite("ui\\backpanel"), new Vector2((ScreenWidth / 4 * 3), 0), null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.3f);

            // Lock warnings
            if (DisplayLockWarning > 0)
            {
                // The lock image shows for 0.3 seconds after the last tile change that found a
                // locked sprite; the upgrade notifier only shows while no lock warning is set.
                if (TotalElapsed < Tickers[TICK_LOCKWARNING] + 0.3f)
                    spriteBatch.Draw(GetSprite("ui\\locked" + DisplayLockWarning), new Vector2(64, (ScreenHeight / 2)), null ,new Color(255,255,255,128), 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.4f);
            }
            else
            {
                if (ShowUpgrade)
                {
                    spriteBatch.Draw(GetSprite("ui\\upgradenotifier"), new Vector2(64, (ScreenHeight / 2)), null ,new Color(255,255,255,128), 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.4f);

                }
            }

            // Health
            sbHealth.X = 9;
            sbHealth.Y = 10;
            // Health is passed as the percentage directly, not relative to MaxHealth.
            sbHealth.Z = Health;
            DrawScrollBar(sbHealth, Color.Red, 64);

            // Upgrades
            int stX = ScreenWidth / 4 * 3;
            // Rows run hack, drill, turret, tracks, hull, repair, matching EvolvePicked 0 to 5.
            // The bars are 48 pixels with 46 slices, so a progress of 36 draws (int)(0.36 * 46) =
            // 16 slices.
            for (int i = 0; i < 6; i++)
            {
                // The upgrade bars are 18 pixels apart.
                Vector3 tUpg = new Vector3(24, 54 + i * 18, 100);

                string tUpgImg = "";
                switch (i)
                {
                    case 0: tUpgImg = "ui\\icon_hack"; tUpg.Z = sbvHack; break;
                    case 1: tUpgImg = "ui\\icon_drill"; tUpg.Z = sbvDrill; break;
                    case 2: tUpgImg = "ui\\icon_lasershield"; tUpg.Z = sbvShield; break;
                    case 3: tUpgImg = "ui\\icon_hazardtrax"; tUpg.Z = sbvTracks; break;
                    case 4: tUpgImg = "ui\\icon_hull"; tUpg.Z = sbvHull; break;
                    case 5: tUpgImg = "ui\\icon_repair"; tUpg.Z = sbvRepair; break;
                }
                spriteBatch.Draw(GetSprite(tUpgImg), new Vector2(stX + 6, tUpg.Y - 8), null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.45f);
                DrawScrollBar(tUpg, Color.Yellow, 48);
            }
            if (Evolving)
            {
                int aPos = 0;
                Color aColor = Color.White;
                // In step 1 the selector jumps to a random row in a random color on every frame.
                if (EvolveStep == 1)
                {
                    aPos = rnd.Next(0, 6);
                    aColor = new Color(rnd.Next(0,255), rnd.Next(0,255), rnd.Next(0,255));
                }
                if (EvolveStep == 2) aPos = EvolvePicked;
                Vector2 pPos = new Vector2(24, 54 + aPos * 18);
                spriteBatch.Draw(GetSprite("ui\\select"), new Vector2(stX + pPos.X - 19, pPos.Y - 10), null, aColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.45f);
                // After 0.75 seconds step 1 ends and the upgrade is chosen; the loop rerolls until
                // it hits one below its maximum, which exists because MaxEvo was false when the
                // roll began.
                if (Tickers[TICK_EVOSTEP1] + 0.75f < TotalElapsed && EvolveStep == 1)
                {
                    Tickers[TICK_EVOSTEP2] = TotalElapsed;
                    EvolveStep = 2;
                    bool Pick = false;
                    int tLevel = 0;

                    while (Pick == false)
                    {
                        EvolvePicked = rnd.Next(0, 6);
                        Pick = true;

                        switch (EvolvePicked)
                        {
                            case 0: tLevel = lvlHack; if (tLevel == LVLHACK_MAX) Pick = false; break;
                            case 1: tLevel = lvlDrill; if (tLevel == LVLDRILL_MAX) Pick = false; break;
                            case 2: tLevel = lvlShield; if (tLevel == LVLSHIELD_MAX) Pick = false; break;
                            case 3: tLevel = lvlTracks; if (tLevel == LVLTRACKS_MAX) Pick = false; break;
                            case 4: tLevel = lvlHull; if (tLevel == LVLHULL_MAX) Pick = false; break;
                            case 5: tLevel = lvlRepair; if (tLevel == LVLREPAIR_MAX) Pick = false; break;
                        }
                    }
                    // Upgrade as approriate
                    switch (EvolvePicked)
                    {
                        // Each case adds the upgrade's EVOBY to its bar, clamped at 100. A full
                        // bar raises the level, resets the bar to 0 unless the level is now the
                        // maximum, and sets a 3-second display; at maximum the bar stays full.
                        case 0: sbvHack = (int)MathHelper.Clamp(sbvHack + LVLHACK_EVOBY, 0, 100);
                            if (sbvHack >= 100)
                            {
                                lvlHack = (int)MathHelper.Clamp(lvlHack + 1, 0, LVLHACK_MAX);
                                if (lvlHack != LVLHACK_MAX) sbvHack = 0;
                                // Each hack level puts the arm texture into its own layer slot, so
                                // the arms add up with each level.
                                if (lvlHack == 1) ShipSprite.SetTextureLayer(LAYER_HACK1, "bots\\arm_hack");
                                if (lvlHack == 2) ShipSprite.SetTextureLayer(LAYER_HACK2, "bots\\arm_hack");
                                if (lvlHack == 3) ShipSprite.SetTextureLayer(LAYER_HACK3, "bots\\arm_hack");
                                LastUpgradeText = "LEVEL " + lvlHack + " HACK TOOL";
                                tmpEvoCtr = 3;
                                ShowUpgrade = true;
                            } break;
                        case 1: sbvDrill = (int)MathHelper.Clamp(sbvDrill + LVLDRILL_EVOBY, 0, 100);
                            if (sbvDrill >= 100)
                            {
                                lvlDrill = (int)MathHelper.Clamp(lvlDrill + 1, 0, LVLDRILL_MAX);
                                if (lvlDrill != LVLDRILL_MAX) sbvDrill = 0;
                                if (lvlDrill == 1) ShipSprite.SetTextureLayer(LAYER_DRILL1, "bots\\arm_drill");
                                if (lvlDrill == 2) ShipSprite.SetTextureLayer(LAYER_DRILL2, "bots\\arm_drill");
                                if (lvlDrill == 3) ShipSprite.SetTextureLayer(LAYER_DRILL3, "bots\\arm_drill");
                                LastUpgradeText = "LEVEL " + lvlDrill + " DRILL";
                                ShowUpgrade = true;
                                tmpEvoCtr = 3;
                            } break;
                        case 2: sbvShield = (int)MathHelper.Clamp(sbvShield + LVLSHIELD_EVOBY, 0, 100);
                            if (sbvShield >= 100)
                            {
                                lvlShield = (int)MathHelper.Clamp(lvlShield + 1, 0, LVLSHIELD_MAX);
                                if (lvlShield != LVLSHIELD_MAX) sbvShield = 0;
                                if (lvlShield == 1) ShipSprite.SetTextureLayer(LAYER_LASER, "bots\\arm_gun");
                                LastUpgradeText = "LEVEL " + lvlShield + " AUTOTURRET";
                                ShowUpgrade = true;
                                tmpEvoCtr = 3;
                            } break;
                        case 3: sbvTracks = (int)MathHelper.Clamp(sbvTracks + LVLTRACKS_EVOBY, 0, 100);
                            if (sbvTracks >= 100)
                            {
                                lvlTracks = (int)MathHelper.Clamp(lvlTracks + 1, 0, LVLTRACKS_MAX);
                                if (lvlTracks != LVLTRACKS_MAX) sbvTracks = 0;
                                LastUpgradeText = "LEVEL " + lvlTracks + " HAZARD TRACKS";
                                ShowUpgrade = true;
                                tmpEvoCtr = 3;
                            } break;
                        case 4: sbvHull = (int)MathHelper.Clamp(sbvHull + LVLHULL_EVOBY, 0, 100);
                            if (sbvHull >= 100)
                            {
                                lvlHull = (int)MathHelper.Clamp(lvlHull + 1, 0, LVLHULL_MAX);
                                if (lvlHull != LVLHULL_MAX) sbvHull = 0;
                                // Hull levels raise MaxHealth and refill health to it.
                                if (lvlHull == 1) MaxHealth = 75;
                                if (lvlHull == 2) MaxHealth = 85;
                                if (lvlHull == 3) MaxHealth = 100;
                                LastUpgradeText = "LEVEL " + lvlHull + " REINFORCED HULL";
                                ShowUpgrade = true;
                                tmpEvoCtr = 3;
                                Health = MaxHealth;
                            } break;
                        case 5: sbvRepair = (int)MathHelper.Clamp(sbvRepair + LVLREPAIR_EVOBY, 0, 100);
                            if (sbvRepair >= 100)
                            {
                                lvlRepair = (int)MathHelper.Clamp(lvlRepair + 1, 0, LVLREPAIR_MAX);
                                if (lvlRepair != LVLREPAIR_MAX) sbvRepair = 0;
                                if (lvlRepair == 1) ShipSprite.SetTextureLayer(LAYER_SRS, "bots\\arm_regen");
                                LastUpgradeText = "LEVEL " + lvlRepair + " SELF REPAIR";
                                ShowUpgrade = true;
                                tmpEvoCtr = 3;
                            }
                            break;
                    }
                }
                // Step 2 ends tmpEvoCtr seconds after the pick, 1 second normally or 3 after a
                // level up; then another roll may start.
                if (Tickers[TICK_EVOSTEP2] + tmpEvoCtr < TotalElapsed && EvolveStep == 2)
                {
                    EvolveStep = 0;
                    Evolving = false;
                    ShowUpgrade = false;
                }
            }
            // Draw scrap
            spriteBatch.Draw(GetSprite("usefuljunk"), new Vector2(stX + 6, 18), null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.45f);
            // Depth 1 puts the scrap count at the top of the FrontToBack order.
            spriteBatch.DrawString(fntAcknowledge, Scrap.ToString(), new Vector2(stX + 22, 14), Color.SlateGray, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            // Junk tumbler icon
            spriteBatch.Draw(GetSprite("ui\\junktumbler"), new Vector2(stX + 8, 35), null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.45f);

            // Default behavior of our cousin
            base.Draw(gameTime);
            spriteBatch.End();
            #endregion

            #region scaling
            // Let's scale these up
            GraphicsDevice.SetRenderTarget(null);
            // The render target is unbound first so its contents can be read as a texture.
            imageFrame = renderTarget;
            GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.DarkSlateBlue, 1f, 0);
            // Prepare sprite batch with our shiny pixel filtering on the scaled textures
            spriteBatch.Begin(SpriteSortMode.FrontToBack, null, SamplerState.PointClamp, null, null);
            // PointClamp scaling by 3 keeps pixels sharp and maps the 320x160 frame onto the
            // 960x480 back buffer; everything drawn after this uses full-size coordinates.
            spriteBatch.Draw(imageFrame, new Vector2(0, 0), null, Color.White, 0f, new Vector2(0f, 0f), IM_SCALE, SpriteEffects.None, 0.5f);

            // Show audio logs
            if (ShowAudio > 0)
            {
                // Draw panel
                spriteBatch.Draw(GetSprite("ui\\logscreen"), new Vector2(5, 30), null ,new Color(255,255,255,200), 0f, new Vector2(0f, 0f), 1f, SpriteEffects.None, 0.9f);

                // Draw log
                Vector2 tPos = new Vector2(40,52);
                if (ShowAudio == 1)
                {
                    spriteBatch.DrawString(fntAcknowledge, "LT. LISTER:", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 40;
                    spriteBatch.DrawString(fntAcknowledge, "I HAVEN'T GOT LONG SO I'LL MAKE THIS QUICK. PLEASE. IF YOU", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "HAVE COME TO RECOVER THIS SHIP, UNLESS YOU'VE BROUGHT A ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "SMALL ARMY, TURNAROUND AND LEAVE. IT'S NOT SAFE HERE! ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;                        
                    spriteBatch.DrawString(fntAcknowledge, "IT'S NOT--", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                }
                if (ShowAudio == 2)
                {
                    spriteBatch.DrawString(fntAcknowledge, "SENIOR ENGINEER ADAMS:", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 40;
                    spriteBatch.DrawString(fntAcknowledge, "IN THE LAST 12 HOURS, I'VE RECORDED THAT THE NEW SECURITY", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "DRONES ARE TAKING 0.2 SECONDS LONGER TO RESPOND TO", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "COMMANDS. IT'S PROBABLY JUST A RESULT OF EXPANDING ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "THEIR AREA OF OPERATION OUT TO THE WHOLE SHIP, BUT I'M ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "GOING TO KEEP AN EYE ON IT. ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                }
                if (ShowAudio == 3)
                {
                    spriteBatch.DrawString(fntAcknowledge, "PVT. YORKE:", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 40;
                    spriteBatch.DrawString(fntAcknowledge, "WHERE AM I? WHAT IDIOT DESIGNED THIS PLACE ANYWAY? IT'S", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "HARD ENOUGH TO GET AROUND WHEN THE LIGHTS ARE WORKING", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "PROPERLY, AND... WHAT WAS THAT? OH, IT'S JUST ONE OF", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "THE NEW SECURITY DRO--", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);                       
                }
                if (ShowAudio == 4)
                {
                    spriteBatch.DrawString(fntAcknowledge, "SENIOR ENGINEER ADAMS: ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 40;
                    spriteBatch.DrawString(fntAcknowledge, "WE'RE EXPECTING A SHIPMENT OF EXPERIMENTAL SECURITY ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "DRONES TODAY. THE CAPTAIN SAYS WE'RE THE FIRST SHIP", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "TO GET TO TRY THEM OUT IN THE FIELD. TO BE HONEST, ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "I'D RATHER GET MY HANDS ON THEM BEFORE LETTING THEM ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "LOOSE ON THE SHIP, BUT HE ASSURES ME THAT THEY'VE ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "BEEN TESTED THOROUGHLY.", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                }
                if (ShowAudio == 5)
                {
                    spriteBatch.DrawString(fntAcknowledge, "PVT. YORKE:", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 40;
                    spriteBatch.DrawString(fntAcknowledge, "I HATE THIS PLACE. SOMETIMES I FEEL LIKE I'M JUST ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "WALKING AROUND IN CIRCLES. WOULD IT HAVE HURT TO ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "PUT IN SOME BETTER SIGNS, PERHAPS COLOUR CODE THE", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "FLOORING? I'M LATE FOR MY SHIFT FOR THE THIRD TIME", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "THIS WEEK. ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                }
                if (ShowAudio == 6)
                {
                    spriteBatch.DrawString(fntAcknowledge, "LT. LISTER:", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 40;
                    spriteBatch.DrawString(fntAcknowledge, "THE SHIP IS LOST, THERE'S NO DOUBT ABOUT THAT NOW.", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "I HAVEN'T HEARD FROM THE CAPTAIN IN HOURS AND I ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "HAVEN'T SEEN A LIVING SOUL FOR AS LONG. BUT IF I", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "CAN GET TO THE ENTRY HATCH AND LEAVE A WARNING ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "FOR ANYONE COMING TO INVESTIGATE, MAYBE SOMETHING", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "GOOD CAN COME OF THIS. ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                }
                if (ShowAudio == 7)
                {
                    spriteBatch.DrawString(fntAcknowledge, "SENIOR ENGINEER ADAMS:", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 40;
                    spriteBatch.DrawString(fntAcknowledge, "ONE OF THE DRONES JUST FLAT OUT IGNORED MY ORDER", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "TO FOLLOW ME AND CARRIED ON ITS WAY. I'M GOING ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "TO ASK THE CAPTAIN IF I CAN TAKE A FEW OFFLINE ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "TO EXAMINE THEM. AFTER I'VE DEALT WITH YORKE. ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "HE SAID SOMETHING ABOUT THE SUPPLY MATERIALISERS", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "NOT WORKING, BUT GIVEN THAT HE'S ABOUT AS ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "TECHNICALLY COMPETENT AS A FOETUS, IT'S ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "PROBABLY JUST HIM.  ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    
                   
                }
                if (ShowAudio == 8)
                {
                    spriteBatch.DrawString(fntAcknowledge, "LT. LISTER:", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 40;
                    spriteBatch.DrawString(fntAcknowledge, "IT'S EERIE NOW. THEY DON'T EVEN MOVE ANY MORE. ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "THEY JUST HOVER THERE, WAITING FOR ANYTHING ALIVE ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "TO COME WITHIN RANGE. IT'S ALMOST AS IF THEY KNOW ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "THERE'S NOTHING WE CAN DO NOW, AND THEY'RE SITTING", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "DORMANT WAITING FOR THE NEXT STAGE... WHATEVER ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "THAT IS. ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                }
                if (ShowAudio == 9)
                {
                    spriteBatch.DrawString(fntAcknowledge, "PVT. YORKE:", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 40;
                    spriteBatch.DrawString(fntAcknowledge, "THE SHIP MAY BE A COMPLETE HOLE, BUT THIS IS ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "ONE OF THOSE SITUATIONS WHERE YOU'RE USUALLY ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "SUPPOSED TO TAKE SOLACE IN THE FACT THAT AT ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "LEAST THE PEOPLE YOU WORK WITH ARE FRIENDLY.", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "SADLY I'M YET TO FIND ANY EVIDENCE OF THAT. ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "MAYBE I'LL ASK THE ENGINEER, ADAMS ABOUT IT.", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "AT LEAST HE SEEMS TO LIKE ME.", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                }
                if (ShowAudio == 10)
                {
                    spriteBatch.DrawString(fntAcknowledge, "CAPTAIN MAXWELL:", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 40;
                    spriteBatch.DrawString(fntAcknowledge, "I KNEW THAT THIS WOULD BE MY FINAL VOYAGE, THAT THEIR", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "PROMISES TO SAFELY EXTRACT ME FROM THE ENSUING CHAOS", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "I HAVE CREATED WERE SIMPLY LIES TO ENSURE I ACTED", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "PROPERLY. BUT I DID IT ANYWAY. THE DRONES WILL ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "EVENTUALLY KILL ME AND EVERYONE ELSE ON BOARD, THEN", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "THEIR AGENTS WILL BOARD IN ORDER TO TAKE THE SHIP ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "FOR THEIR OWN. MY USEFULNESS HAS PASSED, AND THEY", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "DON'T TRUST ME ENOUGH TO ACT AS THEIR DOUBLE AGENT ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "FOR ANY LONGER. NOBODY WILL KNOW HOW THE CAPTURE OF ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "THE SHIP WAS ACCOMPLISHED, AND THEY WILL BE FREE TO", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "USE THE SAME METHOD AGAIN IN THE FUTURE. BUT SHOULD", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "ANY AGENT FIND THIS AND FEEL OBLIGED TO ACKNOWLEDGE", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "MY CONTRIBUTION TO THE CAUSE, KNOW THAT I DID THIS ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "NOT FOR YOU, BUT TO AVENGE FOR THE UNFORGIVABLE A", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "CTIONS OF MY EMPLOYER ON GANYMEDE. ", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    tPos.Y += 20;
                    spriteBatch.DrawString(fntAcknowledge, "FOR THAT, I ACCEPT DEATH GLADLY.", tPos,Color.White,0,Vector2.Zero,1f,SpriteEffects.None,1f);
                    // Showing the last log wins the game: Update stops, so ShowAudio is never
                    // cleared and this log stays on screen, and the music switches to the end
                    // track.
                    GameOverType = GG_GOOD;
                    sndBGSI.Stop();
                    // The State check keeps the end track from restarting each frame; any
                    // exception from starting it is caught and ignored.
                    if (sndBGSEI.State != SoundState.Playing)
                    {
                        try
                        {
                            sndBGSEI.IsLooped = false;
                            sndBGSEI.Volume = 1f;
                            sndBGSEI.Play();
                        } catch { }
                    }
                }
            }

            // Draw sidebar status
            for (int i = 0; i < 6; i++)
            {
                int aLvl = 0;
                string aLvlText = "";
                switch (i)
                {
                    case 0: aLvl = lvlHack; if (aLvl == LVLHACK_MAX) aLvlText = "LEVEL MAX"; else aLvlText = "LEVEL " + aLvl; break;
                    case 1: aLvl = lvlDrill; if (aLvl == LVLDRILL_MAX) aLvlText = "LEVEL MAX"; else aLvlText = "LEVEL " + aLvl; break;
                    case 2: aLvl = lvlShield; if (aLvl == LVLSHIELD_MAX) aLvlText = "LEVEL MAX"; else aLvlText = "LEVEL " + aLvl; break;
                    case 3: aLvl = lvlTracks; if (aLvl == LVLTRACKS_MAX) aLvlText = "LEVEL MAX"; else aLvlText = "LEVEL " + aLvl; break;
                    case 4: aLvl = lvlHull; if (aLvl == LVLHULL_MAX) aLvlText = "LEVEL MAX"; else aLvlText = "LEVEL " + aLvl; break;
                    case 5: aLvl = lvlRepair; if (aLvl == LVLREPAIR_MAX) aLvlText = "LEVEL MAX"; else aLvlText = "LEVEL " + aLvl; break;
                }
                // Labels are placed in back-buffer pixels: 54 is the 18-pixel bar spacing times
                // IM_SCALE, and x 792 is 72 pixels right of the sidebar's scaled edge at 720.
                spriteBatch.DrawString(fntAcknowledge, aLvlText, new Vector2(792, 140 + i*54), Color.SlateGray, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            }

            // Draw showupgrade message
            if (ShowUpgrade)
            {
                // Scales by IM_SCALE to match the upgrade notifier's position after scaling.
                Vector2 tPos = new Vector2(64, (ScreenHeight / 2)) * IM_SCALE;
                // (64, 80) scaled by 3 is (192, 240), so the offsets put the text at (232, 305).
                tPos.X += 40;
                tPos.Y += 65;
                spriteBatch.DrawString(fntAcknowledge, LastUpgradeText,tPos,Color.Red,0,Vector2.Zero,1f,SpriteEffects.None,1f);
            }
            spriteBatch.End();

            // Oh GTFO.
            if (GameOverType == GG_BAD)
            {
                // A lost game clears the whole back buffer after everything else was drawn,
                // leaving only the game over image.
                GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1f, 0);
                spriteBatch.Begin(SpriteSortMode.FrontToBack, null, SamplerState.PointClamp, null, null);
                spriteBatch.Draw(GetSprite("ui\\gameover"), new Vector2(300, 180), null, Color.White, 0f, new Vector2(0f, 0f), 1f, SpriteEffects.None, 0.5f);
                spriteBatch.End();
            }
            #endregion
        }
    }
}
