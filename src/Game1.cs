/*
 * A gamepad-driven step sequencer keeps a grid of loop numbers in songData, 128 blocks wide and
 * six rows tall, plays one block per interval by starting the chosen SoundEffect for each row, and
 * saves or loads the grid as text in a storage container. Each frame, Update resolves the
 * signed-in gamer of the active pad, scrolls the backgrounds and advances playback when the timer
 * passes interval. It then calls UpdateInput, which edits the grid or drives the overlay menus and
 * file list, depending on menuDisplay and currentMenu. Draw renders a 16-block window starting at
 * offset, the status text or help image, the menus, and the sliding alert whose state setAlert,
 * stopAlert and killAlert share with showAlert. Saving runs through Guide callbacks: doSaveLogic
 * opens the keyboard, OnShowKeyboardInputSubmit filters the name and calls DoSaveGame. The loading
 * and saving methods share the container field and refuse to start while it is open.
 */
namespace Xbox360Game4
{
    using System;
    using System.Text;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Storage;
    using System.IO;


    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// When true, Draw shows the help image in place of the status text. The X button toggles
        /// it, and claiming a pad turns it off.
        /// </summary>
        bool helpDisplay = false;
        /// <summary>
        /// When true, UpdateInput sends input to the menu chosen by currentMenu instead of the
        /// grid. Back toggles it.
        /// </summary>
        bool menuDisplay = false;
        string dbgtxt;
        /// <summary>
        /// Shared by DoLoadFiles, DoLoadGame and DoSaveGame. A non-null container that is not
        /// disposed makes each of them report a storage access conflict, and Draw shows the disk
        /// icon while it is open.
        /// </summary>
        private StorageContainer container;
        /// <summary>
        /// Default text for the keyboard, the base of the saved file name, and is filled from the
        /// file path after a load.
        /// </summary>
        private string songName = "Untitled";
        /// <summary>
        /// Length of one block in milliseconds, because timer accumulates
        /// ElapsedGameTime.TotalMilliseconds. A block fires once timer reaches interval minus
        /// timeAdjust.
        /// </summary>
        float interval = 7056f;
        /// <summary>
        /// Highlighted entry. In the main menu it indexes menuText. In the file list it is the row
        /// inside the visible window, kept to 0..17 and added to fileoffset to pick a file.
        /// </summary>
        private int currentMenuPos;
        /// <summary>
        /// Index in fileList of the first visible file row.
        /// </summary>
        private int fileoffset;
        /// <summary>
        /// Milliseconds by which the last tick overshot interval. Half of it becomes timeAdjust.
        /// </summary>
        private float timeMissed = 0;
        private float actualTimeHit;
        float timeAdjust = 0;
        /// <summary>
        /// Gamer of the active pad in this frame and the previous one. A changed gamertag between
        /// them makes Update ask for storage again.
        /// </summary>
        private SignedInGamer currentGamer;
        private SignedInGamer previousGamer;
        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;
        /// <summary>
        /// Active pad: 0 means none is chosen yet, and 1 to 4 map to PlayerIndex One to Four in
        /// every pad and gamer lookup.
        /// </summary>
        private int padselected = 0;
        /// <summary>
        /// Frame counters for a held D-pad direction, used by analogMove and analogMoveMenu to
        /// repeat moves.
        /// </summary>
        private int analogCursX;
        private int analogCursY;
        /// <summary>
        /// Set once storage_device has been cleared for the current pad and gamer. Clearing this
        /// flag makes Update drop the storage device again.
        /// </summary>
        private bool haveAskedForStorage;
        private Texture2D trialadvert;
        private Texture2D trialadvert2;

        private Texture2D AlertBG;
        private Texture2D AlertPlayer1;
        private Texture2D AlertPlayer2;
        private Texture2D AlertPlayer3;
        private Texture2D AlertPlayer4;
        private int AlertX;
        private int AlertY;
        private int AlertCurrentY;
        private string AlertTitle;
        private string AlertSubTitle;
        /// <summary>
        /// Which player badge the alert shows, from 1 to 4. Any other value, such as 0, shows only
        /// the background.
        /// </summary>
        private int AlertPlayer = 0;
        /// <summary>
        /// Frames the alert has left to stay in place. showAlert lowers it by one per drawn frame,
        /// and once it is negative the alert slides away.
        /// </summary>
        private int AlertTLL = 0;
        /// <summary>
        /// Life given to each new alert: 350 frames.
        /// </summary>
        private int AlertTTL = 350;
        /// <summary>
        /// Pixels per frame that the alert moves toward its target while alive: +5 from the top, -5
        /// from the bottom.
        /// </summary>
        private int AlertDirection = 0;
        /// <summary>
        /// Set by DoLoadFiles when it switches to the file list, and cleared at the end of the same
        /// UpdateInput call. This keeps the A press that opened the list from also being read as a
        /// file choice in that frame.
        /// </summary>
        private bool justEnteredFile = false;
        /// <summary>
        /// Set by a Y press in trial mode before a pad is active. While true, UpdateInput ignores
        /// input and calls purchaseFullVersion, which clears it.
        /// </summary>
        private bool purchaseRequested = false;

        private Texture2D companylogo;
        private Texture2D blank;
        private Texture2D icon;
        private Texture2D companylogoMini;
        private Texture2D disk;
        private Texture2D bg;
        private Texture2D help;
        private Texture2D menuSelected;
        private Texture2D menuUnselected;
        /// <summary>
        /// Frames a shoulder button has been held. Past 20, the held shoulder steps the cell value
        /// again.
        /// </summary>
        private int bumper;
        /// <summary>
        /// Loaded loops for the break, lead, bass and atmos categories. Only indices 0 to mxSounds
        /// of the matching category are filled by LoadContent.
        /// </summary>
        private SoundEffect[] loopLead = new SoundEffect[50];
        private SoundEffect[] loopBreak = new SoundEffect[50];
        private SoundEffect[] loopBass = new SoundEffect[50];
        private SoundEffect[] loopAtmos = new SoundEffect[50];

        private Texture2D filemenuSelected;
        private Texture2D filemenuUnselected;

        private Sprite mSprite;
        private Sprite endMarker;
        private Sprite cursor;
        private SpriteFont textule;
        private SpriteFont largeText;
        private SpriteFont smallerText;
        private Sprite logo;
        private Sprite bg1;
        private Sprite bg2;
        private Sprite bg3;
        private Sprite bg4;
        /// <summary>
        /// Category of the cursor row: 0 break, 1 lead (rows 1 and 2), 2 bass (rows 3 and 4), 3
        /// atmos (row 5). It indexes mxSounds and currentPattern.
        /// </summary>
        private int ctype;
        /// <summary>
        /// Milliseconds since the last block fired during playback. While stopped it keeps growing.
        /// </summary>
        private float timer;
        /// <summary>
        /// Cursor column inside the visible window, 0 to 15. The block under the cursor is cursX +
        /// offset.
        /// </summary>
        private int cursX;
        /// <summary>
        /// Cursor row, 0 to 5. It picks both the songData row and ctype.
        /// </summary>
        private int cursY;
        /// <summary>
        /// First visible block, kept to 0..112 so the last visible column, offset + 15, stays
        /// within block 127.
        /// </summary>
        private int offset;
        /// <summary>
        /// Last block holding any non-blank cell, found by GetSongEnd. Playback wraps to block 0
        /// after it, and the end marker is drawn beside it.
        /// </summary>
        private int songEnd = 0;
        /// <summary>
        /// Block currently playing, or -1 when stopped.
        /// </summary>
        private int currentPos = -1;
        /// <summary>
        /// Indexed as [block, row]. -1 marks a blank cell, and any other value is a loop index into
        /// the array for that row's category. Rows 0 to 5 are drawn and played, and rows 0 to 6 are
        /// cleared, saved and loaded.
        /// </summary>
        private int[,] songData = new int[128 + 1, 6 + 1];
        /// <summary>
        /// Highest valid loop index per category: 0 break, 1 lead, 2 bass, 3 atmos. Stepping past
        /// it wraps the cell value to 0.
        /// </summary>
        private int[] mxSounds = new int[6];
        /// <summary>
        /// Last value chosen with a shoulder button, per category. The A button stamps it into the
        /// cursor cell, and -1 stamps a blank.
        /// </summary>
        private int[] currentPattern = new int[6];
        /// <summary>
        /// Menu shown while menuDisplay is set: 1 is the trial advert, 3 the main menu and 4 the
        /// file list. Draw turns 0 into 3.
        /// </summary>
        private int currentMenu = 3;
        private string[] menuText = new string[9];
        /// <summary>
        /// Full paths found by DoLoadFiles. mxfiles is the last filled index, or -1 when there are
        /// none.
        /// </summary>
        string[] fileList = new string[1024];
        private int mxfiles = -1;
        /// <summary>
        /// Last selectable main-menu entry. Update sets it to 6 in trial mode, so the purchase
        /// entry is reachable, and to 5 otherwise.
        /// </summary>
        private int mxmenu;
        /// <summary>
        /// Pixels per frame the two background layers move left. Start raises both during playback
        /// and lowers them again on stop.
        /// </summary>
        private float bg1speed = 0.3f;
        private float bg2speed = 0.89f;
        private float bg1pos = 0;
        private float bg2pos = 0;
        private Texture2D menuBG;
        private StorageDevice storage_device;
        /// <summary>
        /// Last instance started for each channel. Update stops all of them each frame while
        /// playMode is false.
        /// </summary>
        private SoundEffectInstance currentlyPlayingBreak;
        private SoundEffectInstance currentlyPlayingLeadchan1;
        private SoundEffectInstance currentlyPlayingLeadchan2;
        private SoundEffectInstance currentlyPlayingBasschan1;
        private SoundEffectInstance currentlyPlayingBasschan2;
        private SoundEffectInstance currentlyPlayingAtmos;
        /// <summary>
        /// Instance started by Y to preview the cursor cell. Releasing Y stops it.
        /// </summary>
        private SoundEffectInstance currentlyPlayingAudition;
        private bool quitGame = false;
        private bool playMode = false;
        /// <summary>
        /// State of the active pad at the end of the previous UpdateInput call. A button counts as
        /// newly pressed only when it was released here.
        /// </summary>
        private GamePadState previousGamePadState;


        public Game1()
        {
            // Only creates the graphics manager and sets the content root. Sizes and services are
            // set in Initialize.
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load content.
        /// </summary>
        protected override void Initialize()
        {
            // Fullscreen 1280x720, the width the background tiling and logo placement assume. With
            // a variable time step, Update runs once per frame, so the hold counters repeat by
            // frames while playback uses real elapsed milliseconds.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.IsFullScreen = true;
            this.IsFixedTimeStep = false;
            this.graphics.ApplyChanges();

            // Gamer.SignedInGamers and the Guide calls used throughout need this component.
            this.Components.Add(new GamerServicesComponent(this));
            // The index of each entry is the currentMenuPos value that UpdateInput acts on: 0
            // save, 1 load, 2 storage, 3 clear, 4 change pad, 5 quit, 6 purchase.
            menuText[0] = "Save Song";
            menuText[1] = "Load Song";
            menuText[2] = "Change Storage";
            menuText[3] = "Clear Song";
            menuText[4] = "Change Gamepad";
            menuText[5] = "Back to Dash";
            menuText[6] = "Purchase EZMuze";
            mxmenu = 5;

            // Bounds are inclusive and drive the loading loops. Break loads 23 loops (0 to 22),
            // lead 36, bass 28 and atmos 23.
            mxSounds[0] = 22;
            mxSounds[1] = 35;
            mxSounds[2] = 27;
            mxSounds[3] = 22;
            // A -1 here makes A place a blank until a shoulder press picks a value for that
            // category.
            currentPattern[0] = -1;
            currentPattern[1] = -1;
            currentPattern[2] = -1;
            currentPattern[3] = -1;

            this.bg1 = new Sprite();
            this.bg2 = new Sprite();
            this.bg3 = new Sprite();
            this.bg4 = new Sprite();
            this.mSprite = new Sprite();
            this.cursor = new Sprite();
            this.logo = new Sprite();
            this.endMarker = new Sprite();

            // Blanks rows 0 to 6 of blocks 0 to 127 before the preset cells below are written.
            for (int p = 0; p <= 6; p++)
            {
                for (int o = 0; o <= 127; o++)
                {
                    songData[o, p] = -1;
                }
            }
            // Preset song over blocks 0 to 13. Bass 2 (row 4) is left blank, and atmos (row 5)
            // alternates 14 and 17 from block 6 onward.
            songData[0, 0] = -1;
            songData[1, 0] = -1;
            songData[2, 0] = 16;
            songData[3, 0] = 16;
            songData[4, 0] = 16;
            songData[5, 0] = 16;
            songData[6, 0] = -1;
            songData[7, 0] = -1;
            songData[8, 0] = -1;
            songData[9, 0] = 8;
            songData[10, 0] = 16;
            songData[11, 0] = 16;
            songData[12, 0] = 16;
            songData[13, 0] = 16;

            songData[0, 1] = 34;
            songData[1, 1] = 34;
            songData[2, 1] = 34;
            songData[3, 1] = 34;
            songData[4, 1] = -1;
            songData[5, 1] = -1;
            songData[6, 1] = -1;
            songData[7, 1] = -1;
            songData[8, 1] = -1;
            songData[9, 1] = -1;
            songData[10, 1] = 34;
            songData[11, 1] = 34;
            songData[12, 1] = 34;
            songData[13, 1] = 34;

            songData[0, 2] = -1;
            songData[1, 2] = -1;
            songData[2, 2] = 35;
            songData[3, 2] = 35;
            songData[4, 2] = 35;
            songData[5, 2] = 35;
            songData[6, 2] = 35;
            songData[7, 2] = 35;
            songData[8, 2] = 35;
            songData[9, 2] = 35;
            songData[10, 2] = 35;
            songData[11, 2] = 35;
            songData[12, 2] = 35;
            songData[13, 2] = 35;

            songData[0, 3] = 26;
            songData[1, 3] = 26;
            songData[2, 3] = 26;
            songData[3, 3] = 26;
            songData[4, 3] = 26;
            songData[5, 3] = 26;
            songData[6, 3] = 26;
            songData[7, 3] = 26;
            songData[8, 3] = 26;
            songData[9, 3] = 26;
            songData[10, 3] = 26;
            songData[11, 3] = 26;
            songData[12, 3] = 26;
            songData[13, 3] = 26;

            songData[0, 5] = -1;
            songData[1, 5] = -1;
            songData[2, 5] = -1;
            songData[3, 5] = -1;
            songData[4, 5] = -1;
            songData[5, 5] = -1;
            songData[6, 5] = 14;
            songData[7, 5] = 17;
            songData[8, 5] = 14;
            songData[9, 5] = 17;
            songData[10, 5] = 14;
            songData[11, 5] = 17;
            songData[12, 5] = 14;
            songData[13, 5] = 17;
            // The base call runs LoadContent, so the sprites created above exist before they load
            // their textures.
            base.Initialize();

            // Seeds edge detection so a button already held at start is not taken as a new press.
            previousGamePadState = GamePad.GetState(PlayerIndex.One);
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // Sprite.LoadContent gives each sprite its texture. Positions are set in Update every
            // frame.
            this.mSprite.LoadContent(this.Content, "Interface\\GuiImages\\Position_Indicator");
            this.cursor.LoadContent(this.Content, "Interface\\GuiImages\\Selector");
            this.logo.LoadContent(this.Content, "Interface\\GuiImages\\logo");
            this.bg1.LoadContent(this.Content, "Interface\\GuiImages\\GM3");
            this.bg2.LoadContent(this.Content, "Interface\\GuiImages\\GM3");
            this.bg3.LoadContent(this.Content, "Interface\\GuiImages\\GM3");
            this.bg4.LoadContent(this.Content, "Interface\\GuiImages\\GM3");
            this.endMarker.LoadContent(this.Content, "Interface\\GuiImages\\End_Indicator");
            // Asset names are the folder prefix followed by the decimal index, so index 7 loads
            // "LIMITED_07" and index 12 loads "LIMITED_012". Lead uses mxSounds[1], bass
            // mxSounds[2] and atmos mxSounds[3].
            for (int i = 0; i <= mxSounds[1]; i++)
            {
                loopLead[i] = Content.Load<SoundEffect>("Audio\\Lead\\LIMITED_0" + Convert.ToString(i));
            }

            for (int i = 0; i <= mxSounds[0]; i++)
            {
                loopBreak[i] = Content.Load<SoundEffect>("Audio\\Breaks\\LIMITED_0" + Convert.ToString(i));
            }
            for (int i = 0; i <= mxSounds[2]; i++)
            {
                loopBass[i] = Content.Load<SoundEffect>("Audio\\Bass\\LIMITED_0" + Convert.ToString(i));
            }
            for (int i = 0; i <= mxSounds[3]; i++)
            {
                loopAtmos[i] = Content.Load<SoundEffect>("Audio\\Atmos\\LIMITED_0" + Convert.ToString(i));
            }

            this.menuSelected = Content.Load<Texture2D>("Interface\\GuiImages\\menu_selected");
            this.menuUnselected = Content.Load<Texture2D>("Interface\\GuiImages\\menu_unselected");
            this.filemenuSelected = Content.Load<Texture2D>("Interface\\GuiImages\\file_menu_selected");
            this.filemenuUnselected = Content.Load<Texture2D>("Interface\\GuiImages\\file_menu_unselected");
            this.help = Content.Load<Texture2D>("Interface\\GuiImages\\joypad");
            this.icon = Content.Load<Texture2D>("Interface\\GuiImages\\icon");
            this.companylogoMini = Content.Load<Texture2D>("Interface\\GuiImages\\company_logo_mini");
            this.disk = Content.Load<Texture2D>("Interface\\GuiImages\\disk");
            this.blank = Content.Load<Texture2D>("Interface\\GuiImages\\blank");
            this.companylogo = Content.Load<Texture2D>("Interface\\GuiImages\\company_logo");
            this.trialadvert = Content.Load<Texture2D>("Interface\\GuiImages\\trial");
            this.trialadvert2 = Content.Load<Texture2D>("Interface\\GuiImages\\trial2");
            this.AlertBG = Content.Load<Texture2D>("Interface\\Alert\\alert_bg");
            this.AlertPlayer1 = Content.Load<Texture2D>("Interface\\Alert\\alert_player1");
            this.AlertPlayer2 = Content.Load<Texture2D>("Interface\\Alert\\alert_player2");
            this.AlertPlayer3 = Content.Load<Texture2D>("Interface\\Alert\\alert_player3");
            this.AlertPlayer4 = Content.Load<Texture2D>("Interface\\Alert\\alert_player4");

            // menuBG and bg both receive the menu background first. bg is then replaced, so menuBG
            // keeps the menu image and bg holds the main background.
            this.bg = this.menuBG = Content.Load<Texture2D>("Interface\\GuiImages\\menubg");
            this.bg = Content.Load<Texture2D>("Interface\\GuiImages\\bg");
            // Places the logo 200 px left of the right edge of the 1280-wide screen.
            this.logo.Position.X = 1280 - 200;
            this.logo.Position.Y = 10;
            this.textule = Content.Load<SpriteFont>("SpriteFont1");
            this.largeText = Content.Load<SpriteFont>("SpriteFont2");
            this.smallerText = Content.Load<SpriteFont>("SpriteFont3");
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Uses ASCII encoding, so characters outside the 7-bit range become '?'.
        /// </summary>
        public static byte[] StrToByteArray(string str)
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetBytes(str);
        }
        /// <summary>
        /// Resets the alert life to AlertTTL and starts it off-screen on the side nearer its
        /// target, so showAlert slides it in. For ypos 590 it starts at 810 and moves -5 per frame
        /// until within 6 px, resting at 595 after 43 frames. For ypos 40 it starts at -90 and
        /// rests at 35.
        /// </summary>
        private void setAlert(string title, string subtitle, int forplayer, int xpos, int ypos)
        {
            this.AlertTitle = title;
            this.AlertSubTitle = subtitle;
            this.AlertTLL = AlertTTL;
            this.AlertPlayer = forplayer;
            this.AlertX = xpos;
            this.AlertY = ypos;
            if (ypos < 360)
            {
                this.AlertCurrentY = -90;
                this.AlertDirection = 5;
            }
            if (ypos > 359)
            {
                this.AlertCurrentY = 810;
                this.AlertDirection = -5;
            }
        }
        /// <summary>
        /// Moves the alert to -200 with zero life and empty text. showAlert then draws it
        /// off-screen and, once life goes negative, keeps moving it upward.
        /// </summary>
        private void killAlert()
        {
            this.AlertCurrentY = -200;
            this.AlertY = -200;
            this.AlertTLL = 0;
            this.AlertTitle = "";
            this.AlertSubTitle = "";
        }
        /// <summary>
        /// Ends a live alert early: the next showAlert frame makes the life negative and it slides
        /// back out. Grid edits and menu moves call this so that input dismisses messages.
        /// </summary>
        private void stopAlert()
        {
            if (this.AlertTLL > 0)
            {
                this.AlertTLL = 0;
            }
        }
        protected override void Update(GameTime gameTime)
        {
            // Until a pad is chosen, the prompt alert is started once and then has its life
            // refilled every frame so it stays in place. Draw kills it after a pad is claimed.
            if (padselected == 0 && AlertTLL < 1)
            {
                setAlert("Press X button", "to activate a pad", 0, 385, 40);
            }
            if (padselected == 0)
            {
                this.AlertTLL = this.AlertTTL;
            }
            // Looks up the gamer signed in on the active pad. If there is none, the pad is
            // released and the sign-in guide opens, and the return skips playback and input for
            // this frame.
            if (padselected > 0)
            {
                currentGamer = null;
                if (padselected == 1)
                {
                    currentGamer = Gamer.SignedInGamers[PlayerIndex.One];
                }
                if (padselected == 2)
                {
                    currentGamer = Gamer.SignedInGamers[PlayerIndex.Two];
                }
                if (padselected == 3)
                {
                    currentGamer = Gamer.SignedInGamers[PlayerIndex.Three];
                }
                if (padselected == 4)
                {
                    currentGamer = Gamer.SignedInGamers[PlayerIndex.Four];

                }
                if (currentGamer == null)
                {
                    padselected = 0;
                    if (!Guide.IsVisible) { Guide.ShowSignIn(1, false); return; }
                }
                // A different gamertag on the same pad clears haveAskedForStorage, so
                // storage_device is dropped below.
                if (previousGamer != null && currentGamer != null && previousGamer.Gamertag != currentGamer.Gamertag)
                {
                    haveAskedForStorage = false;
                }
            }
            // Recomputed every frame so the end marker and the wrap point follow edits and loads.
            GetSongEnd();
            if (Guide.IsTrialMode) {
                this.mxmenu = 6;
            }else{
                menuText[5] = "Back to Dash";
                mxmenu = 5;
            }
            // On the first frame with a pad, or after the flag was cleared, the storage device is
            // forgotten and the user must set storage again.
            if ((padselected != 0) && (haveAskedForStorage == false))
            {
                haveAskedForStorage = true;
                storage_device = null;
            }
            if (quitGame) { this.Exit();}
            // Each layer is drawn twice, the copy 1280 px to the right, and the layer position
            // resets after one screen width so the scroll tiles. At 0.3 px per frame, bg1 wraps
            // after about 4267 frames.
            bg1pos -= bg1speed;
            bg2pos -= bg2speed;
            if (bg1pos < -1279) { bg1pos = 0; }
            if (bg2pos < -1279) { bg2pos = 0; }
            this.bg1.Position.X = bg1pos;
            this.bg3.Position.X = bg1pos + 1280;
            this.bg2.Position.X = bg2pos;
            this.bg4.Position.X = bg2pos + 1280;
            this.bg1.Position.Y = 0;
            this.bg2.Position.Y = 0;
            this.bg3.Position.Y = 0;
            this.bg4.Position.Y = 0;
            // Grid cells are 64x32 px. For cursX 3 and cursY 2, the cursor sits at (360, 192).
            this.cursor.Position.X = (128 + (cursX * 64)) + 40;
            this.cursor.Position.Y = 128 + (cursY * 32);
            timer = timer + (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // The playhead moves smoothly through the current block by the fraction
            // timer/interval. For currentPos 5, offset 0 and timer at half interval: 320 + 32 + 64
            // + 40 = 456 px.
            this.mSprite.Position.X = ((64 * currentPos) + ((timer / interval) * 64)+64-(offset*64)+40);
            this.mSprite.Position.Y = 128;
            // For songEnd 13 and offset 0, the marker is at 832 + 192 + 40 = 1064 px.
            this.endMarker.Position.X = ((64 * songEnd) + 192 - (offset * 64)+40);
            this.endMarker.Position.Y = 128;
            if (playMode == false)
            {
                if (currentlyPlayingBreak != null) currentlyPlayingBreak.Stop();
                if (currentlyPlayingBasschan1 != null) currentlyPlayingBasschan1.Stop();
                if (currentlyPlayingBasschan2 != null) currentlyPlayingBasschan2.Stop();
                if (currentlyPlayingLeadchan1 != null) currentlyPlayingLeadchan1.Stop();
                if (currentlyPlayingLeadchan2 != null) currentlyPlayingLeadchan2.Stop();
                if (currentlyPlayingAtmos != null) currentlyPlayingAtmos.Stop();
            }
            // When timer reaches interval minus timeAdjust, the overshoot is measured and half of
            // it brings the next tick forward. If timer hits 7070 with interval 7056, timeMissed
            // is 14 and timeAdjust 7, so the next block fires at 7049. While stopped, only the
            // measurement runs, and the growing timer makes timeAdjust large.
            if ((padselected > 0) && (timer >= interval - timeAdjust))
            {
                actualTimeHit = timer;
                timeMissed = actualTimeHit - interval;
                timeAdjust = timeMissed/2;
                if (playMode == true)
                {
                    // Advance one block and wrap to 0 after songEnd. If the new block is outside
                    // the 16 visible columns, the view recentres so the block sits about 8 columns
                    // in, clamped to 0..112.
                    currentPos += 1;
                    if (currentPos > songEnd) { currentPos = 0; }
                    // With offset 0, reaching block 15 gives 15 > 14, so offset becomes 7 and the
                    // block shows in column 8. Wrapping to 0 with offset 40 gives -8, which is
                    // clamped to 0.
                    if (currentPos > offset + 14) { offset = currentPos - 8; }
                    if (currentPos < offset) { offset = currentPos - 8; }
                    if (offset < 0) offset = 0;
                    if (offset > 112) offset = 112;
                    // Row 0 plays a break loop, rows 1 and 2 lead, rows 3 and 4 bass, and row 5
                    // atmos, each at full volume, no pitch shift, centred, not looped. Earlier
                    // instances of the channel keep playing; only the stored reference is
                    // replaced.
                    if (songData[currentPos, 0] > -1) { currentlyPlayingBreak = loopBreak[songData[currentPos, 0]].Play(1, 0, 0,false); }
                    if (songData[currentPos, 1] > -1) { currentlyPlayingLeadchan1 = loopLead[songData[currentPos, 1]].Play(1, 0, 0,false); }
                    if (songData[currentPos, 2] > -1) { currentlyPlayingLeadchan2 = loopLead[songData[currentPos, 2]].Play(1, 0, 0,false); }
                    if (songData[currentPos, 3] > -1) { currentlyPlayingBasschan1 = loopBass[songData[currentPos, 3]].Play(1, 0, 0,false); }
                    if (songData[currentPos, 4] > -1) { currentlyPlayingBasschan2 = loopBass[songData[currentPos, 4]].Play(1, 0, 0,false); }
                    if (songData[currentPos, 5] > -1) { currentlyPlayingAtmos = loopAtmos[songData[currentPos, 5]].Play(1, 0, 0,false); }
                    // Any overshoot left over is dropped here, which is why timeAdjust compensates
                    // on the next tick.
                    timer = 0;
                }
            }
            // Input runs after the tick, so a Start press in this frame begins playback on the
            // next Update.
            UpdateInput();
            // Stored so that the next frame can detect a different gamer on the same pad.
            if (padselected > 0) { previousGamer = currentGamer; }
            base.Update(gameTime);
        }
        /// <summary>
        /// Scans blocks 0 to 127 over rows 0 to 5 and keeps the highest block with any value above
        /// -1. On an all-blank grid no block matches and songEnd keeps its previous value.
        /// </summary>
        private void GetSongEnd()
        {
            for (int y = 0; y <= 127; y++)
            {
                for (int x = 0; x <= 5; x++)
                {
                    if (songData[y, x] > -1)
                    {
                        songEnd = y;
                    }
                }
            }
        }
        /// <summary>
        /// Key repeat for the D-pad. The first move of a press is made by the press-edge checks in
        /// UpdateInput. Holding counts frames, and every time the count passes 20 the cursor moves
        /// again and the count restarts at ±1, so a held direction repeats about every 20 frames.
        /// </summary>
        private void analogMove()
        {
            if ((padselected > 0))
            {

                // Reads the active pad; pad 1 is the default when padselected is 1.
                GamePadState padState = GamePad.GetState(PlayerIndex.One);
                if ((padselected == 2)) { padState = GamePad.GetState(PlayerIndex.Two); }
                if ((padselected == 3)) { padState = GamePad.GetState(PlayerIndex.Three); }
                if ((padselected == 4)) { padState = GamePad.GetState(PlayerIndex.Four); }
                if (padState.IsButtonDown(Buttons.DPadLeft)) { analogCursX--; }
                if (padState.IsButtonDown(Buttons.DPadRight)) { analogCursX++; }
                if (padState.IsButtonDown(Buttons.DPadUp)) { analogCursY--; }
                if (padState.IsButtonDown(Buttons.DPadDown)) { analogCursY++; }
                // Releasing both buttons on an axis resets its counter, so the next hold counts
                // from the start.
                if ((padState.IsButtonDown(Buttons.DPadLeft) == false) && (padState.IsButtonDown(Buttons.DPadRight) == false)) { analogCursX = 0; }
                if ((padState.IsButtonDown(Buttons.DPadUp) == false) && (padState.IsButtonDown(Buttons.DPadDown) == false)) { analogCursY = 0; }
                // Holding right for 21 frames gives a count of 21 > 20, so cursX moves and the
                // count restarts at 1; the next move comes 20 frames later. cursX may leave 0..15
                // here, and UpdateInput clamps it after the edge checks and scrolls the view.
                if (analogCursX < -20) { cursX--; analogCursX = -1; }
                if (analogCursX > 20) { cursX++; analogCursX = 1; }
                if (analogCursY < -20) { cursY--; analogCursY = -1; }
                if (analogCursY > 20) { cursY++; analogCursY = 1; }
            }
        }
        /// <summary>
        /// This is the menu version of the key repeat. It moves the highlighted entry of a held
        /// direction, after the menu's press-edge checks made the first move, and uses a
        /// threshold of 30 frames, so a held direction repeats more slowly than on the grid.
        /// </summary>
        private void analogMoveMenu()
        {
            if ((padselected > 0))
            {
                GamePadState padState = GamePad.GetState(PlayerIndex.One);
                if ((padselected == 2)) { padState = GamePad.GetState(PlayerIndex.Two); }
                if ((padselected == 3)) { padState = GamePad.GetState(PlayerIndex.Three); }
                if ((padselected == 4)) { padState = GamePad.GetState(PlayerIndex.Four); }
                // Each held frame also cuts short any live alert. Clamping and wrapping of
                // currentMenuPos are left to the calling menu code.
                if (padState.IsButtonDown(Buttons.DPadUp)) { analogCursY--; stopAlert(); }
                if (padState.IsButtonDown(Buttons.DPadDown)) { analogCursY++; stopAlert(); }
                if ((padState.IsButtonDown(Buttons.DPadUp) == false) && (padState.IsButtonDown(Buttons.DPadDown) == false)) { analogCursY = 0; }
                if (analogCursY < -30) { currentMenuPos--; analogCursY = -1; }
                if (analogCursY > 30) { currentMenuPos++; analogCursY = 1; }
            }
        }
        private void UpdateInput()
        {
            // While a purchase is pending, no pad input is read. The else branch calls
            // purchaseFullVersion every frame until it clears the flag.
            if (this.purchaseRequested == false)
            {
                if ((this.padselected > 0))
                {
                    GamePadState padState = GamePad.GetState(PlayerIndex.One);

                    if ((this.padselected == 2))
                    {
                        padState = GamePad.GetState(PlayerIndex.Two);
                    }
                    if ((this.padselected == 3))
                    {
                        padState = GamePad.GetState(PlayerIndex.Three);

                    }
                    if ((this.padselected == 4))
                    {
                        padState = GamePad.GetState(PlayerIndex.Four);

                    }
                    // All handling sits inside this check, and previousGamePadState is only
                    // updated here, so edges are measured against the last frame in which the
                    // active pad was connected.
                    if (padState.IsConnected)
                    {
                        if (padState.Buttons.X == ButtonState.Pressed)
                        {
                            if (previousGamePadState.Buttons.X == ButtonState.Released)
                            {
                                if (helpDisplay == true)
                                {
                                    helpDisplay = false;
                                }
                                else
                                {
                                    helpDisplay = true;
                                }
                            }
                        }
                        if (padState.Buttons.Back == ButtonState.Pressed)
                        {
                            if (previousGamePadState.Buttons.Back == ButtonState.Released)
                            {
                                if (menuDisplay == true) { menuDisplay = false; }
                                else { menuDisplay = true; }
                            }
                        }
                        // Scrolls by up to 10 blocks per frame, in proportion to trigger pressure,
                        // and moves the cursor to column 0. From offset 30 with a pressure of
                        // 0.35, 26.5 rounds to even, giving 26.
                        if (padState.Triggers.Left > 0)
                        {
                            if (offset > 0)
                            {
                                stopAlert();
                                cursX = 0;
                                offset = Convert.ToInt32(offset - (padState.Triggers.Left * 10));
                                if (offset < 0) { offset = 0; }
                            }
                        }


                        // Mirror of the left trigger: the cursor moves to column 15 and offset
                        // stops at 112.
                        if (padState.Triggers.Right > 0)
                        {
                            if (offset < 112)
                            {
                                stopAlert();
                                cursX = 15;
                                offset = Convert.ToInt32(offset + (padState.Triggers.Right * 10));
                                if (offset > 112) { offset = 112; }
                            }
                        }
                        dbgtxt = Convert.ToString(padState.Triggers.Right);



                        if (menuDisplay == false)
                        {
                            // Runs before the edge checks, so a fresh press moves once by its edge
                            // and then repeats through the hold counters.
                            analogMove();
                            if (padState.DPad.Left == ButtonState.Pressed)
                            {
                                if (previousGamePadState.DPad.Left == ButtonState.Released)
                                {
                                    cursX -= 1; stopAlert();
                                }
                            }
                            if (padState.DPad.Right == ButtonState.Pressed)
                            {
                                if (previousGamePadState.DPad.Right == ButtonState.Released)
                                {
                                    cursX += 1; stopAlert();
                                }
                            }
                            if (padState.DPad.Up == ButtonState.Pressed)
                            {
                                if (previousGamePadState.DPad.Up == ButtonState.Released)
                                {
                                    cursY -= 1; stopAlert();
                                }
                            }
                            if (padState.DPad.Down == ButtonState.Pressed)
                            {
                                if (previousGamePadState.DPad.Down == ButtonState.Released)
                                {
                                    cursY += 1; stopAlert();
                                }
                            }
                            // Stepping past a side of the window scrolls one block, and stepping
                            // past either end of the song wraps round. With cursX 15 and offset
                            // 112, a right step gives offset 113, which wraps to block 0 with the
                            // cursor in column 0. With offset 0, a left step from column 0 jumps
                            // to offset 112 and column 15.
                            if (cursY < 0) { cursY = 0; }
                            if (cursY > 5) { cursY = 5; }
                            if (cursX < 0) { cursX = 0; offset--; }
                            if (cursX > 15) { cursX = 15; offset++; }
                            if (offset > 112) { offset = 0; cursX = 0; }
                            if (offset < 0) { offset = 112; cursX = 15; }
                            if (cursY == 0) { ctype = 0; }
                            if (cursY == 1) { ctype = 1; }
                            if (cursY == 2) { ctype = 1; }
                            if (cursY == 3) { ctype = 2; }
                            if (cursY == 4) { ctype = 2; }
                            if (cursY == 5) { ctype = 3; }
                            // Counting starts on the second held frame, because the previous state
                            // must also be pressed. Both shoulders share the counter, and it
                            // resets only when both are released.
                            if (padState.Buttons.RightShoulder == ButtonState.Pressed)
                            {
                                if (previousGamePadState.Buttons.RightShoulder == ButtonState.Pressed)
                                {
                                    bumper++;
                                    stopAlert();
                                }
                            }
                            if (padState.Buttons.LeftShoulder == ButtonState.Pressed)
                            {
                                if (previousGamePadState.Buttons.LeftShoulder == ButtonState.Pressed)
                                {
                                    bumper++;
                                    stopAlert();
                                }
                            }
                            if (padState.Buttons.LeftShoulder == ButtonState.Released)
                            {
                                if (padState.Buttons.RightShoulder == ButtonState.Released)
                                {
                                    bumper = 0;
                                }
                            }
                            // Held repeat: every time the counter passes 20, the cell steps up
                            // once more. A bass cell (max 27) goes 27, then 0, and a blank -1
                            // becomes 0. The new value is also kept in currentPattern for the A
                            // button.
                            if (padState.Buttons.RightShoulder == ButtonState.Pressed)
                            {
                                if ((bumper > 20))
                                {
                                    bumper = 0;
                                    songData[cursX + offset, cursY] = songData[cursX + offset, cursY] + 1;
                                    if (songData[cursX + offset, cursY] > mxSounds[ctype]) { songData[cursX + offset, cursY] = 0; }
                                    currentPattern[ctype] = songData[cursX + offset, cursY];
                                }
                            }
                            // Single step on a fresh press, with the same wrap as the held repeat.
                            if (padState.Buttons.RightShoulder == ButtonState.Pressed)
                            {
                                if (previousGamePadState.Buttons.RightShoulder == ButtonState.Released)
                                {
                                    songData[cursX + offset, cursY] = songData[cursX + offset, cursY] + 1;
                                    if (songData[cursX + offset, cursY] > mxSounds[ctype]) { songData[cursX + offset, cursY] = 0; }
                                    currentPattern[ctype] = songData[cursX + offset, cursY];
                                }
                            }
                            // Stepping down below 0 wraps to the category maximum, so a lead cell
                            // goes from 0 to 35. A blank -1 drops to -2, which also wraps to the
                            // maximum.
                            if (padState.Buttons.LeftShoulder == ButtonState.Pressed)
                            {
                                if ((bumper > 20))
                                {
                                    bumper = 0;
                                    songData[cursX + offset, cursY] = songData[cursX + offset, cursY] - 1;
                                    GetSongEnd();
                                    if (songData[cursX + offset, cursY] < 0) { songData[cursX + offset, cursY] = mxSounds[ctype]; }
                                    currentPattern[ctype] = songData[cursX + offset, cursY];
                                }
                            }
                            if (padState.Buttons.LeftShoulder == ButtonState.Pressed)
                            {
                                if (previousGamePadState.Buttons.LeftShoulder == ButtonState.Released)
                                {
                                    songData[cursX + offset, cursY] = songData[cursX + offset, cursY] - 1;
                                    GetSongEnd();
                                    if (songData[cursX + offset, cursY] < 0) { songData[cursX + offset, cursY] = mxSounds[ctype]; }
                                    currentPattern[ctype] = songData[cursX + offset, cursY];
                                }
                            }
                            // Releasing Y stops the preview started by the press below.
                            if (padState.Buttons.Y == ButtonState.Released)
                            {
                                if (previousGamePadState.Buttons.Y == ButtonState.Pressed)
                                {
                                    if ((this.currentlyPlayingAudition != null)) { this.currentlyPlayingAudition.Stop(); }
                                }
                            }
                            // Plays the cursor cell from the array of its category. Blank cells
                            // start nothing.
                            if (padState.Buttons.Y == ButtonState.Pressed)
                            {
                                if (previousGamePadState.Buttons.Y == ButtonState.Released)
                                {
                                    stopAlert();
                                    int currentpos = offset + cursX;
                                    if (ctype == 0)
                                    {
                                        if (songData[currentpos, cursY] > -1)
                                        {
                                            this.currentlyPlayingAudition = loopBreak[songData[currentpos, cursY]].Play(1, 0, 0,false);
                                        }
                                    }
                                    if (ctype == 1)
                                    {
                                        if (songData[currentpos, cursY] > -1)
                                        {
                                            this.currentlyPlayingAudition = loopLead[songData[currentpos, cursY]].Play(1, 0, 0,false);
                                        }
                                    }
                                    if (ctype == 2)
                                    {
                                        if (songData[currentpos, cursY] > -1)
                                        {
                                            this.currentlyPlayingAudition = loopBass[songData[currentpos, cursY]].Play(1, 0, 0,false);
                                        }
                                    }
                                    if (ctype == 3)
                                    {
                                        if (songData[cursX + offset, cursY] > -1)
                                        {
                                            this.currentlyPlayingAudition = loopAtmos[songData[currentpos, cursY]].Play(1, 0, 0,false);
                                        }
                                    }
                                }
                            }
                            // B blanks the cursor cell. songEnd shrinks on the next Update if this
                            // was the last filled block.
                            if (padState.Buttons.B == ButtonState.Pressed)
                            {
                                if (previousGamePadState.Buttons.B == ButtonState.Released)
                                {
                                    songData[cursX + offset, cursY] = -1;
                                    stopAlert();
                                }
                            }
                            // A stamps the last value chosen in this row's category, so a pattern
                            // can be repeated along a row.
                            if (padState.Buttons.A == ButtonState.Pressed)
                            {
                                if (previousGamePadState.Buttons.A == ButtonState.Released)
                                {
                                    songData[cursX + offset, cursY] = currentPattern[ctype];
                                    stopAlert();
                                }
                            }
                            // Start toggles playback. Starting sets currentPos one block before
                            // the cursor and timer above interval, so the next Update fires the
                            // cursor block. With offset 10 and cursX 3, play begins at block 13.
                            // Stopping sets currentPos to -1, and Update then stops all channels.
                            if (padState.Buttons.Start == ButtonState.Pressed)
                            {
                                if (previousGamePadState.Buttons.Start == ButtonState.Released)
                                {
                                    if (playMode == false)
                                    {
                                        timeMissed = 0;
                                        this.currentPos = offset + cursX - 1;
                                        this.playMode = true;
                                        this.timer = interval + 1;
                                        this.bg1speed = 4.3f;
                                        this.bg2speed = 2.89f;
                                    }
                                    else
                                    {
                                        timeMissed = 0;
                                        this.playMode = false;
                                        this.currentPos = -1;
                                        this.bg1speed = 0.3f;
                                        this.bg2speed = 0.89f;
                                    }
                                }
                            }
                        }
                        else
                        {

                            #region menus
                            // Trial advert: B closes the overlay, and Y closes it and opens the
                            // purchase flow.
                            if ((currentMenu == 1))
                            {
                                if (padState.Buttons.B == ButtonState.Pressed)
                                {
                                    if (previousGamePadState.Buttons.B == ButtonState.Released)
                                    {
                                        menuDisplay = false;
                                        currentMenu = 3;
                                    }
                                }
                                if (padState.Buttons.Y == ButtonState.Pressed)
                                {
                                    if (previousGamePadState.Buttons.Y == ButtonState.Released)
                                    {
                                        menuDisplay = false;
                                        currentMenu = 3;
                                        purchaseFullVersion();
                                    }
                                }
                            }
                            // Main menu: B closes the overlay and leaves the highlight on entry 1.
                            if ((currentMenu == 3))
                            {
                                if (padState.Buttons.B == ButtonState.Pressed)
                                {
                                    if (previousGamePadState.Buttons.B == ButtonState.Released)
                                    {
                                        stopAlert();
                                        currentMenu = 3;
                                        currentMenuPos = 1;
                                        menuDisplay = false;
                                    }
                                }
                                analogMoveMenu();
                                if (padState.DPad.Up == ButtonState.Pressed)
                                {
                                    if (previousGamePadState.DPad.Up == ButtonState.Released)
                                    {
                                        currentMenuPos -= 1;
                                        stopAlert();
                                    }
                                }
                                if (padState.DPad.Down == ButtonState.Pressed)
                                {
                                    if (previousGamePadState.DPad.Down == ButtonState.Released)
                                    {
                                        currentMenuPos += 1;
                                        stopAlert();
                                    }
                                }
                                // Without a storage device, Draw hides entries 0 and 1, so moving
                                // above entry 2 jumps to the last entry and moving past the end
                                // wraps to 2. From entry 2 with no storage, Up gives 1 and then
                                // mxmenu.
                                if ((storage_device == null) && (currentMenuPos < 2))
                                {
                                    currentMenuPos = mxmenu;
                                }

                                if (currentMenuPos < 0) { currentMenuPos = mxmenu; }
                                if (currentMenuPos > mxmenu)
                                {
                                    if (storage_device == null)
                                    {
                                        currentMenuPos = 2;
                                    }
                                    else
                                    {
                                        currentMenuPos = 0;
                                    }
                                }

                                if (padState.Buttons.A == ButtonState.Pressed)
                                {
                                    if (previousGamePadState.Buttons.A == ButtonState.Released)
                                    {
                                            stopAlert();
                                        if (currentMenuPos == 0)
                                        {
                                            doSaveLogic();
                                        }
                                        if (currentMenuPos == 1)
                                        {
                                            // Loading needs a closed container and a signed-in
                                            // gamer. In trial mode the trial advert is shown
                                            // instead. DoLoadFiles switches to the file list when
                                            // it finds files.
                                            bool isStorageDisposed = true;
                                            if (container != null)
                                            {
                                                if (container.IsDisposed == false)
                                                {
                                                    isStorageDisposed = false;
                                                }
                                            }
                                            if (Guide.IsTrialMode == false)
                                            {
                                                SignedInGamer currentgamer;
                                                currentgamer = null;
                                                if (padselected == 1) { currentgamer = Gamer.SignedInGamers[PlayerIndex.One]; }
                                                if (padselected == 2) { currentgamer = Gamer.SignedInGamers[PlayerIndex.Two]; }
                                                if (padselected == 3) { currentgamer = Gamer.SignedInGamers[PlayerIndex.Three]; }
                                                if (padselected == 4) { currentgamer = Gamer.SignedInGamers[PlayerIndex.Four]; }
                                                if ((currentgamer != null))
                                                {
                                                    if (isStorageDisposed == true)
                                                    {
                                                        currentMenuPos = 0;
                                                        DoLoadFiles(storage_device);
                                                    }
                                                }
                                                else
                                                {
                                                    setAlert("Not signed in", "Please use the guide button to sign in", padselected, 385, 590);
                                                }
                                            }
                                            else
                                            {
                                                this.currentMenu = 1;
                                            }
                                        }
                                        if (currentMenuPos == 2)
                                        {
                                            // Opens the device selector asynchronously; setStorage
                                            // receives the result.
                                            if (!Guide.IsVisible) { Guide.BeginShowStorageDeviceSelector(this.setStorage, null); }
                                        }
                                        if (currentMenuPos == 3)
                                        {
                                            // Blanks every block of rows 0 to 6.
                                            for (int p = 0; p <= 6; p++)
                                            {
                                                for (int o = 0; o <= 127; o++)
                                                {
                                                    songData[o, p] = -1;
                                                }
                                            }
                                            setAlert("Song cleared", "", padselected, 385, 590);
                                        }
                                        // Reachable once Update has set mxmenu to 6 in trial mode.
                                        if (currentMenuPos == 6)
                                        {
                                            this.purchaseFullVersion();
                                        }
                                        // Releases the pad and its storage. Update then shows the
                                        // X prompt until a pad is claimed.
                                        if (currentMenuPos == 4)
                                        {
                                            padselected = 0;
                                            storage_device = null;
                                            haveAskedForStorage = false;
                                        }
                                        // Update calls Exit on its next frame.
                                        if (currentMenuPos == 5)
                                        {
                                            quitGame = true;
                                        }
                                    }
                                 }
                             }
                            // File list, skipped in the frame DoLoadFiles opened it. The highlight
                            // moves within rows 0 to 17, and pushing past either edge scrolls
                            // fileoffset instead.
                            if ((currentMenu == 4) && (justEnteredFile == false))
                            {

                                if (padState.Buttons.B == ButtonState.Pressed)
                                {
                                    if (previousGamePadState.Buttons.B == ButtonState.Released)
                                    {
                                        stopAlert();
                                        currentMenu = 3;
                                        currentMenuPos = 1;
                                        menuDisplay = false;
                                    }
                                }
                                analogMoveMenu();
                                if (padState.DPad.Up == ButtonState.Pressed)
                                {
                                    if (previousGamePadState.DPad.Up == ButtonState.Released)
                                    {
                                        stopAlert();
                                        currentMenuPos -= 1;
                                        if (currentMenuPos < 0)
                                        {
                                            currentMenuPos = 0;
                                            fileoffset -= 1;
                                        }
                                    }
                                }
                                if (padState.DPad.Down == ButtonState.Pressed)
                                {
                                    if (previousGamePadState.DPad.Down == ButtonState.Released)
                                    {
                                        stopAlert();
                                        currentMenuPos += 1;
                                        if (currentMenuPos > 17)
                                        {
                                            currentMenuPos = 17;
                                            fileoffset += 1;
                                        }
                                    }
                                }

                                // A held direction, moved by analogMoveMenu, scrolls the same way.
                                if (currentMenuPos < 0) { currentMenuPos = 0; fileoffset -= 1; }
                                // With mxfiles 30, the highlight at row 17 and fileoffset 5, Down
                                // gives row 18, which becomes row 17 with fileoffset 6.
                                if (currentMenuPos > 17) { currentMenuPos = 17; fileoffset += 1; }
                                if (fileoffset > mxfiles) { fileoffset = mxfiles; }
                                if (fileoffset < 0) { fileoffset = 0; }

                                // Keeps the highlight on a real file. With three files (mxfiles
                                // 2), moving to row 3 at fileoffset 0 steps back to row 2.
                                if (fileoffset + currentMenuPos > mxfiles) { currentMenuPos--; }
                                if ((padState.Buttons.A == ButtonState.Pressed))
                                {
                                    if (padState.Buttons.A == ButtonState.Pressed)
                                    {
                                        if (previousGamePadState.Buttons.A == ButtonState.Released)
                                        {
                                            stopAlert();
                                            // The highlight plus fileoffset picks the full path
                                            // stored by DoLoadFiles.
                                            DoLoadGame(storage_device, fileList[fileoffset + currentMenuPos]);
                                            currentMenuPos = 0;
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                        previousGamePadState = padState;
                        justEnteredFile = false;
                    }
                    // Losing the active pad releases it and forgets storage, in the same way as
                    // the Change Gamepad entry.
                    if (padselected == 1)
                    {
                        // Check that player one is connected
                        if (!(GamePad.GetState(PlayerIndex.One).IsConnected))
                        {
                            padselected = 0;
                            storage_device = null;
                            haveAskedForStorage = false;
                        }
                    }
                    if (padselected == 2)
                    {
                        // Here we check whether player two is connected
                        if (!(GamePad.GetState(PlayerIndex.Two).IsConnected))
                        {
                            padselected = 0;
                            storage_device = null;
                            haveAskedForStorage = false;
                        }
                    }
                    if (padselected == 3)
                    {
                        // Here we check whether player three is connected
                        if (!(GamePad.GetState(PlayerIndex.Three).IsConnected))
                        {
                            padselected = 0;
                            storage_device = null;
                            haveAskedForStorage = false;
                        }
                    }
                    if (padselected == 4)
                    {
                        // Here we check whether player four is connected
                        if (!(GamePad.GetState(PlayerIndex.Four).IsConnected))
                        {
                            padselected = 0;
                            storage_device = null;
                            haveAskedForStorage = false;
                        }
                    }
                }
                else
                {
                    // With no pad active, the first pad to press X is claimed. If several press in
                    // the same frame, the highest-numbered one wins, because later checks
                    // overwrite earlier ones.
                    if (GamePad.GetState(PlayerIndex.One).Buttons.X == ButtonState.Pressed)
                    {
                        padselected = 1;
                        helpDisplay = false;
                        menuDisplay = false;
                    }
                    if (GamePad.GetState(PlayerIndex.Two).Buttons.X == ButtonState.Pressed)
                    {
                        padselected = 2;
                        helpDisplay = false;
                        menuDisplay = false;
                    }
                    if (GamePad.GetState(PlayerIndex.Three).Buttons.X == ButtonState.Pressed)
                    {
                        padselected = 3;
                        helpDisplay = false;
                        menuDisplay = false;
                    }
                    if (GamePad.GetState(PlayerIndex.Four).Buttons.X == ButtonState.Pressed)
                    {
                        padselected = 4;
                        helpDisplay = false;
                        menuDisplay = false;
                    }
                    // Playback stops whenever no pad is active, and Update then stops all
                    // channels.
                    playMode = false;
                   

                    // In trial mode, Y on any pad claims it and requests a purchase. On the next
                    // frame Update first checks that a gamer is signed in on that pad.
                    if (Guide.IsTrialMode)
                    {
                        if (GamePad.GetState(PlayerIndex.One).Buttons.Y == ButtonState.Pressed)
                        {
                            padselected = 1;
                            purchaseRequested = true;
                        }
                        if (GamePad.GetState(PlayerIndex.Two).Buttons.Y == ButtonState.Pressed)
                        {
                            padselected = 2;
                            purchaseRequested = true;
                        }
                        if (GamePad.GetState(PlayerIndex.Three).Buttons.Y == ButtonState.Pressed)
                        {
                            padselected = 3;
                            purchaseRequested = true;
                        }
                        if (GamePad.GetState(PlayerIndex.Four).Buttons.Y == ButtonState.Pressed)
                        {
                            padselected = 4;
                            purchaseRequested = true;
                        }
                    }
                }
            }
            else
            {
                this.purchaseFullVersion();
            }


        }
        /// <summary>
        /// Opens the on-screen keyboard for the active pad, with songName as the default text. It
        /// needs a signed-in gamer, a hidden guide and a closed container; if the guide is visible
        /// or the container open, nothing happens. The result arrives in OnShowKeyboardInputSubmit.
        /// </summary>
        private void doSaveLogic()
        {
            bool isStorageDisposed = true;
            if (container != null)
            {
                if (container.IsDisposed == false)
                {
                    isStorageDisposed = false;
                }
            }
            SignedInGamer currentgamer;
            currentgamer = null;
            if (padselected == 1) { currentgamer = Gamer.SignedInGamers[PlayerIndex.One]; }
            if (padselected == 2) { currentgamer = Gamer.SignedInGamers[PlayerIndex.Two]; }
            if (padselected == 3) { currentgamer = Gamer.SignedInGamers[PlayerIndex.Three]; }
            if (padselected == 4) { currentgamer = Gamer.SignedInGamers[PlayerIndex.Four]; }
            if ((currentgamer != null))
            {
                if (!Guide.IsVisible)
                {
                    if (isStorageDisposed == true)
                    {
                        if (this.padselected == 1)
                        {
                            Guide.BeginShowKeyboardInput(
                                PlayerIndex.One,
                                "EZMuze",
                                "Enter a name for your song",
                                this.songName,
                                 new AsyncCallback(OnShowKeyboardInputSubmit),
                                null);

                        }
                        if (this.padselected == 2)
                        {
                            Guide.BeginShowKeyboardInput(
                                PlayerIndex.Two,
                                "EZMuze",
                                "Enter a name for your song",
                                this.songName,
                                 new AsyncCallback(OnShowKeyboardInputSubmit),
                                null);

                        }
                        if (this.padselected == 3)
                        {
                            Guide.BeginShowKeyboardInput(
                                PlayerIndex.Three,
                                "EZMuze",
                                "Enter a name for your song",
                                this.songName,
                                 new AsyncCallback(OnShowKeyboardInputSubmit),
                                null);

                        }
                        if (this.padselected == 4)
                        {
                            Guide.BeginShowKeyboardInput(
                                PlayerIndex.Four,
                                "EZMuze",
                                "Enter a name for your song",
                                this.songName,
                                 new AsyncCallback(OnShowKeyboardInputSubmit),
                                null);

                        }
                    }
                }
            }
            else
            {
                setAlert("Not Signed in", "Please use the guide button to sign in", padselected, 385, 590);
            }

        }
        /// <summary>
        /// Callback of the storage selector started from the main menu. A null device disables the
        /// Save and Load entries, because Draw and the menu code start at entry 2.
        /// </summary>
        private void setStorage(IAsyncResult iasr)
        {
            this.storage_device = Guide.EndShowStorageDeviceSelector(iasr);
            if ((storage_device == null))
            {
                setAlert("No storage set", "load/save disabled", padselected, 385, 590);
            }
            else
            {
                setAlert("Storage set", "", padselected, 385, 590);
            }
        }
        /// <summary>
        /// Callback of the keyboard opened by doSaveLogic. A null result counts as empty.
        /// </summary>
        private void OnShowKeyboardInputSubmit(IAsyncResult iasr)
        {
            string result = Guide.EndShowKeyboardInput(iasr);
            if (result == null) { result = ""; }
            // Only listed characters among the first 30 are kept, so a name is at most 30
            // characters, and characters such as '/', '\', ':' and '.' are dropped before the name
            // becomes a file name. "My Song!" becomes "My Song".
            string whitelist = "abcdefghijklmnopqrstuvwyxz0192837465QWERTYUIOPASDFGHJKLZXCVBNM_- ";
            if (result != "")
            {
                string newstring = "";
                for (int i = 0; i < result.Length; i++)
                {
                    if (i < 30)
                    {
                        if (whitelist.IndexOf(result.Substring(i, 1)) > -1)
                        {
                            newstring = newstring + result.Substring(i, 1);
                        }
                    }
                }

                result = newstring;
                if (result != "")
                {
                    this.songName = result;
                    // Spins until Guide.IsVisible is false, then saves under the filtered name.
                    do { } while (Guide.IsVisible);
                    DoSaveGame(storage_device);
                }
                else {
                    setAlert("Could not save", "You need to have a filename", padselected, 385, 590);
                }
            }
            else {
                setAlert("Could not save", "You need to have a filename", padselected, 385, 590);
            }

        }
        /// <summary>
        /// Clears purchaseRequested first, so UpdateInput resumes on the next frame whatever
        /// happens. It opens the marketplace for the active pad only when a gamer is signed in, may
        /// purchase content and the guide is hidden. Otherwise it raises an alert.
        /// </summary>
        public void purchaseFullVersion()
        {
            if (Guide.IsTrialMode)
            {
                purchaseRequested = false;
                SignedInGamer currentgamer;
                currentgamer = null;
                if (padselected == 1) { currentgamer = Gamer.SignedInGamers[PlayerIndex.One]; }
                if (padselected == 2) { currentgamer = Gamer.SignedInGamers[PlayerIndex.Two]; }
                if (padselected == 3) { currentgamer = Gamer.SignedInGamers[PlayerIndex.Three]; }
                if (padselected == 4) { currentgamer = Gamer.SignedInGamers[PlayerIndex.Four]; }
                if (Guide.IsTrialMode)
                {
                    if ((currentgamer != null))
                    {
                        if (currentgamer.Privileges.AllowPurchaseContent)
                        {
                            if (!Guide.IsVisible)
                            {
                                if (padselected == 1)
                                {
                                    Guide.ShowMarketplace(PlayerIndex.One);
                                }
                                if (padselected == 2)
                                {
                                    Guide.ShowMarketplace(PlayerIndex.Two);
                                }
                                if (padselected == 3)
                                {
                                    Guide.ShowMarketplace(PlayerIndex.Three);
                                }
                                if (padselected == 4)
                                {
                                    Guide.ShowMarketplace(PlayerIndex.Four);
                                }
                            }
                            else
                            {
                                setAlert("Cannot Purchase", "Guide blocking error", padselected, 385, 590);
                            }
                        }
                        else
                        {
                            setAlert("Cannot Purchase", "Please change profile", padselected, 385, 590);
                        }
                    }
                    else
                    {
                        setAlert("Not signed in", "Please sign in and purchase EZMuse", padselected, 385, 590);
                    }
                }
            }
        }
        /// <summary>
        /// Lists the *.EZF files in the container into fileList and switches to the file list
        /// (currentMenu 4). The container is disposed before returning, so DoLoadGame can open it
        /// again. With no gamer signed in, nothing happens. Any exception disposes the container
        /// and raises an alert.
        /// </summary>
        public void DoLoadFiles(StorageDevice storagedevice)
        {
            bool isStorageDisposed = true;
            if (container != null)
            {
                if (container.IsDisposed == false)
                {
                    isStorageDisposed = false;
                }
            }
            if (isStorageDisposed == false) { setAlert("Could not load", "Storage access conflict", padselected, 385, 590); }
            if (isStorageDisposed == true)
            {
                if (storagedevice.IsConnected)
                {
                    SignedInGamer currentgamer;
                    currentgamer = null;
                    if (padselected == 1) { currentgamer = Gamer.SignedInGamers[PlayerIndex.One]; }
                    if (padselected == 2) { currentgamer = Gamer.SignedInGamers[PlayerIndex.Two]; }
                    if (padselected == 3) { currentgamer = Gamer.SignedInGamers[PlayerIndex.Three]; }
                    if (padselected == 4) { currentgamer = Gamer.SignedInGamers[PlayerIndex.Four]; }
                    if ((currentgamer != null))
                    {
                        try
                        {
                            container = storagedevice.OpenContainer("EZMuze");
                            if (container != null)
                            {
                                // Directory.GetFiles returns full paths, which Draw and DoLoadGame
                                // later trim for display.
                                string[] filelist = Directory.GetFiles(container.Path, "*.EZF");
                                mxfiles = -1;
                                foreach (string filename in filelist)
                                {
                                    mxfiles++;
                                    fileList[mxfiles] = filename;
                                }
                                currentMenu = 4;
                                justEnteredFile = true;
                                container.Dispose();
                                // Spins until the container reports it is disposed, since an open
                                // container blocks the other storage methods.
                                do { } while (container.IsDisposed != true);
                                // With no files, the menu returns to the main menu and the alert
                                // explains why.
                                if (mxfiles == -1)
                                {
                                    setAlert("No files found", "Save a track first!", padselected, 385, 590);
                                    currentMenu = 3;
                                }
                            }
                        }
                        catch { if (container != null) { container.Dispose(); } setAlert("Could not load", "Access Error", padselected, 385, 590); }
                    }
                }
                else
                {
                    setAlert("Could not load", "Storage not connected", padselected, 385, 590);
                }
            }
        }
        /// <summary>
        /// Reads 7 rows of 128 lines into songData, in the order DoSaveGame writes them (row by
        /// row, block by block). Past the end of a short file, ReadLine gives null and
        /// Convert.ToInt32 gives 0. A non-numeric line throws, leaves the cells read so far
        /// changed, and ends in the catch alert.
        /// </summary>
        public void DoLoadGame(StorageDevice storagedevice, string filename)
        {
            bool isStorageDisposed = true;
            if (container != null)
            {
                if (container.IsDisposed == false)
                {
                    isStorageDisposed = false;
                }
            }
            if (isStorageDisposed == false) { setAlert("Could not load", "Storage access conflict", padselected, 385, 590); }
            if (isStorageDisposed == true)
            {
                if (storagedevice.IsConnected)
                {
                    SignedInGamer currentgamer;
                    currentgamer = null;
                    if (padselected == 1) { currentgamer = Gamer.SignedInGamers[PlayerIndex.One]; }
                    if (padselected == 2) { currentgamer = Gamer.SignedInGamers[PlayerIndex.Two]; }
                    if (padselected == 3) { currentgamer = Gamer.SignedInGamers[PlayerIndex.Three]; }
                    if (padselected == 4) { currentgamer = Gamer.SignedInGamers[PlayerIndex.Four]; }
                    if ((currentgamer != null))
                    {
                        try
                        {
                            container = storagedevice.OpenContainer("EZMuze");

                            if (container != null)
                            {
                                if (!File.Exists(filename))
                                {
                                    setAlert("Failed to load", "File doesn't exist", padselected, 385, 590);
                                    container.Dispose();
                                    return;
                                }
                                using FileStream fs = new FileStream(filename, FileMode.Open);
                                using StreamReader str = new StreamReader(fs);
                                for (int x = 0; x <= 6; x++)
                                {
                                    for (int y = 0; y <= 127; y++)
                                    {
                                        songData[y, x] = Convert.ToInt32(str.ReadLine());
                                    }
                                }
                                str.Close();
                                fs.Close();
                                container.Dispose();
                                do { } while ((container.IsDisposed != true));
                                // Drops the first 6 characters and the last 4 (the ".EZF"
                                // extension, as 10 = 6 + 4) to get the name shown and reused as
                                // the default save name.
                                songName = filename.Substring(6, filename.Length - 10);
                                setAlert("Song loaded", songName, padselected, 385, 590);
                                // A successful load stops playback, returns the cursor to column 0
                                // and closes the menus so editing resumes.
                                cursX = 0;
                                playMode = false;
                                currentMenu = 3;
                                currentMenuPos = 1;
                                menuDisplay = false;
                            }
                            else
                            {
                                setAlert("Song load failed", "Container issue", padselected, 385, 590);
                            }
                        }
                        catch { if (container != null) { container.Dispose(); } setAlert("Song load failed", "Container issue", padselected, 385, 590); }
                    }
                }
            }
        }
        /// <summary>
        /// Writes songData to songName + ".EZF" in the container as 896 decimal lines, rows 0 to 6
        /// each over blocks 0 to 127, which is the order DoLoadGame reads back. FileMode.Create
        /// replaces an existing song with the same name. A null device clears haveAskedForStorage
        /// instead.
        /// </summary>
        public void DoSaveGame(StorageDevice storagedevice)
        {
            bool isStorageDisposed = true;
            if (container != null)
            {
                if (container.IsDisposed == false)
                {
                    isStorageDisposed = false;
                }
            }
            if (isStorageDisposed == false) { setAlert("Could not save", "Storage access conflict", padselected, 385, 590); }
            if (isStorageDisposed == true)
            {
                SignedInGamer currentgamer;
                currentgamer = null;
                if (padselected == 1) { currentgamer = Gamer.SignedInGamers[PlayerIndex.One]; }
                if (padselected == 2) { currentgamer = Gamer.SignedInGamers[PlayerIndex.Two]; }
                if (padselected == 3) { currentgamer = Gamer.SignedInGamers[PlayerIndex.Three]; }
                if (padselected == 4) { currentgamer = Gamer.SignedInGamers[PlayerIndex.Four]; }
                if ((currentgamer != null))
                {
                    if (storagedevice == null)
                    {
                        haveAskedForStorage = false;
                    }
                    else
                    {
                        if (storagedevice.IsConnected)
                        {
                            try
                            {
                                container = storagedevice.OpenContainer("EZMuze");
                                string filename = Path.Combine(container.Path, this.songName + ".EZF");
                                using FileStream fs = new FileStream(filename, FileMode.Create);
                                using StreamWriter str = new StreamWriter(fs);
                                for (int x = 0; x <= 6; x++)
                                {
                                    for (int y = 0; y <= 127; y++)
                                    {
                                        str.WriteLine(Convert.ToString(songData[y, x]));
                                    }
                                }
                                str.Close();
                                fs.Close();
                                // Reopens the written file so the alert can report whether it
                                // exists, showing its full path.
                                FileStream f2 = File.Open(filename, FileMode.OpenOrCreate, System.IO.FileAccess.Write);
                                if (File.Exists(filename))
                                {
                                    setAlert("Song saved", filename, padselected, 385, 590);
                                    currentMenu = 3;
                                }
                                else
                                {
                                    setAlert("Song failed to save", filename, padselected, 385, 590);
                                    currentMenu = 3;
                                }
                                f2.Close();
                                container.Dispose();
                                do { } while (!(container.IsDisposed));
                            }
                            catch { if (container != null) { container.Dispose(); } setAlert("Song load failed", "Container issue", padselected, 385, 590); }
                        }
                        else
                        {
                            setAlert("Storage device disconnected", "Reconnect or change storage", padselected, 385, 590);
                            haveAskedForStorage = false;
                        }
                    }
                }
                else
                {
                    setAlert("Not signed in", "Cannot save while not signed in", padselected, 385, 590);
                }
            }
        }
        /// <summary>
        /// Called from Draw inside the sprite batch, so it moves and draws the alert one step per
        /// frame. While life is 0 or more, the alert moves toward AlertY until within 6 px. Once
        /// life is negative, it slides 5 px per frame toward the edge it came from and keeps going
        /// off-screen. Life drops by one on each call, so a new alert stays about 350 frames.
        /// </summary>
        private void showAlert()
        {
            if (this.AlertTLL < 0)
            {
                if (this.AlertY < 360)
                {
                    this.AlertCurrentY -= 5;
                }
                if (this.AlertY > 359)
                {
                    this.AlertCurrentY += 5;
                }
            }
            else
            {
                if (this.AlertY != this.AlertCurrentY)
                {
                    if (this.AlertCurrentY - this.AlertY < -6 || this.AlertCurrentY - this.AlertY > 6)
                    {
                        this.AlertCurrentY += AlertDirection;
                    }
                }
            }
            Vector2 loc = new Vector2(0, 0);

        loc.X = this.AlertX;
        loc.Y = this.AlertCurrentY;
        // The background comes first, then the player badge for players 1 to 4; the title and
        // subtitle are offset 110 px to the right.
        spriteBatch.Draw(this.AlertBG, loc, Color.White);
        if (this.AlertPlayer == 1) { spriteBatch.Draw(this.AlertPlayer1, loc, Color.White); }
        if (this.AlertPlayer == 2) { spriteBatch.Draw(this.AlertPlayer2, loc, Color.White); }
        if (this.AlertPlayer == 3) { spriteBatch.Draw(this.AlertPlayer3, loc, Color.White); }
        if (this.AlertPlayer == 4) { spriteBatch.Draw(this.AlertPlayer4, loc, Color.White); }
        loc.X = this.AlertX + 110;
        loc.Y = this.AlertCurrentY + 16;
        spriteBatch.DrawString(this.largeText, this.AlertTitle, loc, Color.White);
        loc.Y = this.AlertCurrentY + 50;
        spriteBatch.DrawString(this.smallerText, this.AlertSubTitle, loc, Color.White);
        this.AlertTLL--;

        }
        /// <summary>
        /// Shows a one-button message box to the active pad when the guide is hidden. No callback
        /// is given, so the result is not read.
        /// </summary>
        private void showMessage(string msg, string btntxt)
        {
            if (!Guide.IsVisible)
            {
                if (this.padselected == 1)
                {
                    Guide.BeginShowMessageBox(
                        PlayerIndex.One,
                        "EZMuze",
                        msg,
                        new string[] { btntxt },
                        0,
                        MessageBoxIcon.Alert,
                        null,
                        null);
                }
                if (this.padselected == 2)
                {
                    Guide.BeginShowMessageBox(
                        PlayerIndex.Two,
                        "EZMuze",
                        msg,
                        new string[] { btntxt },
                        0,
                        MessageBoxIcon.Alert,
                        null,
                        null);
                }
                if (this.padselected == 3)
                {
                    Guide.BeginShowMessageBox(
                        PlayerIndex.Three,
                        "EZMuze",
                        msg,
                        new string[] { btntxt },
                        0,
                        MessageBoxIcon.Alert,
                        null,
                        null);

                }
                if (this.padselected == 4)
                {
                    Guide.BeginShowMessageBox(
                        PlayerIndex.Four,
                        "EZMuze",
                        msg,
                        new string[] { btntxt },
                        0,
                        MessageBoxIcon.Alert,
                        null,
                        null);
                }
            }

        }
        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.Clear(Color.CornflowerBlue);
            // A single default batch draws in call order, so later draws cover earlier ones, and
            // the alert drawn last sits on top.
            spriteBatch.Begin();

            spriteBatch.DrawString(textule, Convert.ToString(this.currentPos), Vector2.Zero, Color.Aquamarine);
            Vector2 loc = new Vector2(0, 0);
            // The full-screen background is drawn over the currentPos text, then the two scrolling
            // layers with their tiling copies.
            spriteBatch.Draw(this.bg, loc, Color.White);
            this.bg1.Draw(this.spriteBatch);
            this.bg3.Draw(this.spriteBatch);
            this.bg2.Draw(this.spriteBatch);
            this.bg4.Draw(this.spriteBatch);
            int c = 0;
            // Column labels for the 16 visible blocks. With offset 10, the labels 10 to 25 start
            // at x = 189 and step by 64.
            for (int x = this.offset; x <= this.offset + 15; x++)
            {
                Vector2 loc2 = new Vector2(c * 64 + 128, 112);
                loc2.X = 168 + (c * 64) + 21;
                loc2.Y = 100;
                spriteBatch.DrawString(textule, Convert.ToString(x), loc2, Color.White);
                c++;
            }
            Vector2 loc3 = new Vector2(c * 64 + 128, 112);
            loc3.X = 90;
            loc3.Y = 133;
            spriteBatch.DrawString(textule, "Break", loc3, Color.White);
            loc3.Y = 165;
            spriteBatch.DrawString(textule, "Lead 1", loc3, Color.White);
            loc3.Y = 197;
            spriteBatch.DrawString(textule, "Lead 2", loc3, Color.White);
            loc3.Y = 229;
            spriteBatch.DrawString(textule, "Bass 1", loc3, Color.White);
            loc3.Y = 261;
            spriteBatch.DrawString(textule, "Bass 2", loc3, Color.White);
            loc3.Y = 293;
            spriteBatch.DrawString(textule, "Atmos", loc3, Color.White);

            // Each visible cell gets an icon with its loop number or a blank tile. Cell (xpos, y)
            // is at (168 + 64·xpos, 128 + 32·y), and the number is drawn 24 px right of the icon.
            for (int y = 0; y <= 5; y++)
            {
                int xpos = 0;
                for (int x = this.offset; x <= this.offset + 15; x++)
                {
                    if (songData[x, y] > -1)
                    {
                        Vector2 loc4 = new Vector2((xpos * 64) + 168, 128 + y * 32);
                        spriteBatch.Draw(this.icon, loc4, Color.White);
                        loc4.X = 128 + xpos * 64 + 64;
                        loc4.Y = 128 + y * 32;
                        spriteBatch.DrawString(textule, Convert.ToString(songData[x, y]), loc4, Color.Black);
                    }
                    else
                    {
                        Vector2 loc4 = new Vector2((xpos * 64) + 168, 128 + y * 32);
                        spriteBatch.Draw(this.blank, loc4, Color.White);
                    }
                    xpos++;
                }
            }
            if (this.helpDisplay == false)
            {
                Vector2 loch = new Vector2(0, 0);
                loch.X = 260;
                loch.Y = 440;
                spriteBatch.DrawString(largeText, "Song name: " + this.songName, loch, Color.Black);
                loch.Y = 470;
                spriteBatch.DrawString(largeText, "Song Loop Point: " + Convert.ToString(this.songEnd), loch, Color.Black);
                // Shows the correction only while it is under 15 ms. While stopped, the timer
                // keeps growing, so timeAdjust grows and "<n/a>" appears.
                if (timeAdjust < 15)
                {
                    loch.Y = 500;
                    spriteBatch.DrawString(largeText, "Latency Correction: " + Convert.ToString(timeAdjust), loch, Color.Black);
                }
                else
                {
                    loch.Y = 500;
                    spriteBatch.DrawString(largeText, "Latency Correction: <n/a>", loch, Color.Black);
                }
                loch.Y = 530;
                spriteBatch.DrawString(largeText, "Current Block: " + Convert.ToString(this.cursX + this.offset), loch, Color.Black);
                if (songData[cursX + offset, cursY] == -1)
                {
                    loch.Y = 560;
                    spriteBatch.DrawString(largeText, "Selected Pattern: blank", loch, Color.Black);
                }
                else
                {
                    loch.Y = 560;
                    spriteBatch.DrawString(largeText, "Selected Pattern: " + Convert.ToString(songData[cursX + offset, cursY]), loch, Color.Black);
                }
                loch.Y = 590;
                if (cursY == 0)
                {
                    spriteBatch.DrawString(largeText, "Editing Break", loch, Color.Black);
                }
                if (cursY == 1)
                {
                    spriteBatch.DrawString(largeText, "Editing Lead 1", loch, Color.Black);
                }
                if (cursY == 2)
                {
                    spriteBatch.DrawString(largeText, "Editing Lead 2", loch, Color.Black);
                }
                if (cursY == 3)
                {
                    spriteBatch.DrawString(largeText, "Editing Bass 1", loch, Color.Black);
                }
                if (cursY == 4)
                {
                    spriteBatch.DrawString(largeText, "Editing Bass 2", loch, Color.Black);
                }
                if (cursY == 5)
                {
                    spriteBatch.DrawString(largeText, "Editing Atmosphere", loch, Color.Black);
                }
                // Counts down from 240 seconds of real time: at 3 min 15 s it shows 45.
                if (Guide.IsTrialMode == true)
                {
                    loch.Y = 620;
                    spriteBatch.DrawString(largeText, ("" + ("Trial time left:" + Convert.ToString(240 - ((gameTime.TotalRealTime.Minutes * 60) + gameTime.TotalRealTime.Seconds)))), loch, Color.Black);
                }
            }
            else
            {
                Vector2 loch = new Vector2(260, 440);
                spriteBatch.Draw(this.help, loch, Color.White);
            }
            if (this.playMode == true)
            {
                this.mSprite.Draw(this.spriteBatch);
            }
            this.cursor.Draw(this.spriteBatch);
            this.logo.Draw(this.spriteBatch);
            this.endMarker.Draw(this.spriteBatch);

            // After 210 seconds of real time in trial mode, the trial advert covers the grid.
            if (Guide.IsTrialMode)
            {
                if (gameTime.TotalRealTime.Minutes * 60 + gameTime.TotalRealTime.Seconds > 210)
                {
                    loc.Y = 0 + 118;
                    loc.X = 240;
                    spriteBatch.Draw(trialadvert, loc, Color.White);
                    loc.Y = 0;
                    loc.X = 0;
                }
            }
            if (menuDisplay == true)
            {
                loc.Y = 0;
                loc.X = 0;
                spriteBatch.Draw(this.menuBG, loc, Color.White);
                if ((currentMenu == 0)) { currentMenu = 3; }
                if ((currentMenu == 1))
                {
                    Vector2 loc2 = new Vector2(0, 0);
                    loc2.X = 220;
                    loc2.Y = 80;
                    spriteBatch.Draw(this.trialadvert2, loc2, Color.White);

                }
                // Without storage, drawing starts at entry 2 and every entry moves up two rows, so
                // entry i sits at y = 240 + 32·(i − min). With min 2, entry 2 is at 240. Entry 2
                // reads "Set storage" until a device is chosen.
                if ((currentMenu == 3))
                {
                    Vector2 loce = new Vector2(0, 0);
                    int min = 0;
                    this.menuText[2] = "Change storage";
                    if (storage_device == null)
                    {
                        min = 2;
                        this.menuText[2] = "Set storage";
                    }
                    for (int i = min; i <= this.mxmenu; i++)
                    {
                        loce.X = 520;
                        loce.Y = 240 + (i * 32) - (min * 32);
                        if ((this.currentMenuPos == i)) { spriteBatch.Draw(this.menuSelected, loce, Color.White); }
                        else { spriteBatch.Draw(this.menuUnselected, loce, Color.White); }
                        loce.X = 550;
                        loce.Y = 237 + (i * 32) - (min * 32);
                        spriteBatch.DrawString(this.largeText, this.menuText[i], loce, Color.Black);
                    }
                }
                if ((currentMenu == 4))
                {
                    Vector2 loce = new Vector2(0, 0);
                    int yy = 0;

                    // Draws up to 19 rows from fileoffset, skipping indices past mxfiles. The
                    // highlighted row is the one whose index equals fileoffset + currentMenuPos.
                    for (int i = fileoffset; i <= fileoffset + 18; i++)
                    {
                        if (i <= mxfiles)
                        {
                            loce.X = 310;
                            loce.Y = 80 + (yy * 32);
                            if ((currentMenuPos + fileoffset == i)) { spriteBatch.Draw(this.filemenuSelected, loce, Color.White); }
                            else { spriteBatch.Draw(this.filemenuUnselected, loce, Color.White); }
                            loce.X = 330;
                            loce.Y = 77 + (yy * 32);
                            if (fileList[i].Length > 12)
                            {
                                // Uses the same trim as DoLoadGame: it drops 6 leading characters
                                // and the 4-character ".EZF" extension.
                                spriteBatch.DrawString(largeText, (fileList[i].Substring(6, fileList[i].Length - 10)), loce, Color.Black);
                            }
                            yy++;
                        }
                    }
                    loce.X = 800;
                    loce.Y = 25;
                    spriteBatch.DrawString(largeText, (Convert.ToString(mxfiles + 1) + " files"), loce, Color.Black);
                    loce.X = 330;
                    loce.Y = 25;
                    spriteBatch.DrawString(largeText, "Load Song...", loce, Color.Black);
                }
            }
            // While a storage operation holds the container open, the disk icon replaces the small
            // logo in the corner.
            if (this.container != null)
            {
                if (this.container.IsDisposed == false)
                {
                    spriteBatch.Draw(this.disk, loc, Color.White);
                }
                else
                {
                    spriteBatch.Draw(this.companylogoMini, loc, Color.White);
                }
            }
            else
            {
                spriteBatch.Draw(this.companylogoMini, loc, Color.White);
            }
            if (this.padselected != 0)
            {
                // The pad prompt is recognised by its title and removed once a pad is active.
                if (AlertTitle == "Press X button") { killAlert(); }
            }
            // The full logo covers the screen until a pad is claimed; only the alert is drawn
            // above it.
            if (this.padselected == 0)
            {
                loc.Y = 0;
                loc.X = 0;
                spriteBatch.Draw(this.companylogo, loc, Color.White);
            }

            showAlert();
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
