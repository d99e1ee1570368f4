/*
 * Holds the state of the Game1 partial class: where its settings are saved and an XML serializer
 * for Foo, screen and tile sizes, integer codes for colours, directions and game screens, audio
 * handles, per-frame input flags for keyboard, mouse and two gamepads, and the textures, animation
 * helpers and particle slots the game uses. Nearly all of this is plain mutable fields with no
 * locking, so any member of the class can read or change them between frames. The constructor does
 * no content loading; it only creates the graphics device manager, sets the content root and
 * registers the gamer services component.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.IO;
using System.Xml.Serialization;
using EasyStorage;

namespace Blockhead
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        // Save Config file
        public const string config_filename = "blockhead.cfg";
        /// <summary>
        /// Name of the storage container, kept apart from config_filename so the file name and its
        /// container can change independently.
        /// </summary>
        public const string container_name = "Blockhead Settings";
        /// <summary>
        /// Starts as a fresh Foo, so the settings have usable values even before anything is read
        /// from storage.
        /// </summary>
        public Foo foo_config = new Foo();
        /// <summary>
        /// Built for typeof(Foo), so it only reads and writes Foo objects as XML. As a field
        /// initializer it runs before the constructor body, so a Foo that XmlSerializer cannot
        /// handle makes new Game1() throw.
        /// </summary>
        private readonly XmlSerializer serializer = new XmlSerializer(typeof(Foo));
        
        /// <summary>
        /// Private with no other writer here, so it stays 1 unless another member of the class
        /// changes it.
        /// </summary>
        private int hdmode = 1; // this is 0 for 4:3 output, 1 for 16:9 output

        /// <summary>
        /// The default play area is square, 560 by 560.
        /// </summary>
        public int screen_width = 560; // px | 1024
        public int screen_height = 560; // px | 640
        /// <summary>
        /// The stretch size is wider than the play area but the same height, 950 against 560, so
        /// only the horizontal scale differs.
        /// </summary>
        public int screen_stretch_width = 950; // px | 1280
        public int screen_stretch_height = 560; // px | 800

        public int screen_x_offset = 200; // px | 64
        /// <summary>
        /// Has no initializer, so it starts at the int default of 0.
        /// </summary>
        public int screen_y_offset;    // px | 0
        
        /// <summary>
        /// Sets the length of the block array, so at most 60 Block entries can be held at once.
        /// </summary>
        public const int max_blocks = 60;
        /// <summary>
        /// The grid and num arrays are declared as [tiles_y, tiles_x], so the first index is the
        /// row (0 to 9) and the second the column (0 to 7), 80 cells in all.
        /// </summary>
        public const int tiles_x = 8;
        public const int tiles_y = 10;
        public int gravity = 4;
        /// <summary>
        /// At 40 px per tile the 8 by 10 board measures 320 by 400 px, which fits inside the 560 by
        /// 560 screen size.
        /// </summary>
        public int tilesize_x = 40;
        public int tilesize_y = 40;

        /// <summary>
        /// Ten consecutive codes from 0 through 9, all distinct, so each can index an array of
        /// length ten.
        /// </summary>
        public const int R = 0;
        public const int O = 1;
        public const int Y = 2;
        public const int G = 3;
        public const int B = 4;
        public const int P = 5;
        public const int M = 6;
        public const int K = 7;
        public const int Q = 8;
        public const int Z = 9;
        /// <summary>
        /// NONE is 0, the default of any int field, so a direction variable that was never assigned
        /// reads as NONE.
        /// </summary>
        private const int NONE = 0;
        private const int UP = 1;
        private const int DOWN = 2;
        private const int LEFT = 3;
        private const int RIGHT = 4;

        /// <summary>
        /// The screen codes run from 1 to 7; GameState starts at the int default 0, which matches
        /// none of them until a value is assigned.
        /// </summary>
        private const int STORAGE = 1;
        private const int INTRO = 2;
        private const int MENU = 3;
        private const int GAME = 4;
        private const int INSTRUCT1 = 5;
        private const int INSTRUCT2 = 6;
        private const int CREDITS = 7;

        /// <summary>
        /// Sets the length of particle_effect, so at most 20 effects can occupy slots at once.
        /// </summary>
        public const int Max_Effects = 20;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        /// <summary>
        /// Stays null until it is assigned; nothing in the constructor creates it.
        /// </summary>
        private ISaveDevice saveDevice;
        /// <summary>
        /// Holds one of the screen codes STORAGE through CREDITS.
        /// </summary>
        private int GameState;

        DisplayMode displayMode;
        
        /// <summary>
        /// Four plain ints with no initializer, so they all start at 0.
        /// </summary>
        public int puzzle_x;
        public int puzzle_y;
        public int puzzle_width;
        public int puzzle_height;

        public bool Game_Active;
        public bool game_won = false;
        public bool game_lost = false;
        public bool game_check_lost = false;
        public bool passed_intro = false;

        /// <summary>
        /// Starts at 0 and has no initializer beyond that.
        /// </summary>
        public int goal_blocks = 0;
        public bool played_game = false;
        public bool clicked_new = false;

        public bool newgame = true;

        //menu variables

        public int menu_selection;
        /// <summary>
        /// The option fields below start at their defaults (0 or false) because none has an
        /// initializer.
        /// </summary>
        public bool display_options;
        public int options_selection;
        public int option_difficulty;
        /// <summary>
        /// Difficulty and timer each have a current field and a separate _next field, so a value
        /// picked in the options can be held apart from the one in use.
        /// </summary>
        public int option_difficulty_next;
        public int option_height;
        public bool option_timer;
        public bool option_timer_next;
        public bool option_sound;
        public bool option_music;
        /// <summary>
        /// Public reader and writer fields with no initializer, so both are null until opened.
        /// </summary>
        public StreamWriter sw;
        public StreamReader sr;

        // variables for game

        private char[,] grid = new char[tiles_y, tiles_x];
        /// <summary>
        /// Same shape as grid, so grid[r, c] and num[r, c] refer to the same board cell.
        /// </summary>
        private int[,] num = new int[tiles_y, tiles_x];

        public int frame_frame;
        public int frame_count;
        public double frame_delay;
        public double pulse_speed;
        public double pulse_fade;
        /// <summary>
        /// Pulse effect setup: 30 frames per cycle, and pulse_increasing starts as true.
        /// </summary>
        public int pulse_frames = 30;
        public bool pulse_increasing = true;
        /// <summary>
        /// One-shot sound request flags, all false at start.
        /// </summary>
        public bool sound_blockhead = false;
        public bool sound_new = false;
        public bool sound_hit = false;
        public bool sound_destroy = false;
        public bool sound_win = false;
        public bool sound_lose = false;
        public bool sound_exit = false;
        public bool sound_click = false;
        public bool sound_thunder = false;
        public bool sound_p = false;

        //music/sfx engine

        private AudioEngine audioEngine;
        private WaveBank waveBank;
        private SoundBank soundBank;

        /// <summary>
        /// Both cues are null until created.
        /// </summary>
        public Cue cue_bg;
        public Cue cue_title;
        public bool newsong;
        public bool music_paused;   // the player paused the track with Up
        /// <summary>
        /// Both track fields start at -1, which lies below any zero-based index.
        /// </summary>
        private int last_track = -1;
        private int track_number = -1;

        /// <summary>
        /// Sound and music use separate audio categories, so each has its own volume field below.
        /// </summary>
        private AudioCategory sound_category;
        private AudioCategory music_category;

        /// <summary>
        /// Both volumes start at the same value, 2.
        /// </summary>
        private float sound_volume = 2f;
        private float music_volume = 2f;

        // game controls

        public MouseState mouse_current;
        /// <summary>
        /// Holds the left-button state as a plain bool, kept next to the full MouseState it belongs
        /// to.
        /// </summary>
        public bool mouse_left;

        public int current_controller;

        public KeyboardState keyboard;
        public bool key_esc;
        public bool key_space;
        public bool key_up;
        public bool key_down;
        public bool key_left;
        public bool key_right;

        /// <summary>
        /// The first gamepad's state, with one bool per button and stick direction; controller2
        /// below has the same set of flags.
        /// </summary>
        public GamePadState controller1;
        public bool button1_back;
        public bool button1_start;
        public bool button1_up;
        public bool button1_down;
        public bool button1_left;
        public bool button1_right;
        public bool button1_a;
        public bool button1_b;
        public bool button1_y;
        public bool left_stick1_up;
        public bool left_stick1_down;

        /// <summary>
        /// Same set of flags as controller1, kept for the second gamepad.
        /// </summary>
        public GamePadState controller2;
        public bool button2_back;
        public bool button2_start;
        public bool button2_up;
        public bool button2_down;
        public bool button2_left;
        public bool button2_right;
        public bool button2_a;
        public bool button2_b;
        public bool button2_y;
        public bool left_stick2_up;
        public bool left_stick2_down;

        // background
        public int bg;         // keeps track of current bg
        public int background;

        /// <summary>
        /// TimeSpan fields with no initializer start at TimeSpan.Zero.
        /// </summary>
        TimeSpan game_speed;
        TimeSpan current_time;
        /// <summary>
        /// One shared Random created once; creating new Random instances in quick succession on
        /// .NET Framework can give them the same time-based seed and so the same sequence.
        /// </summary>
        public Random rnd = new Random();

        // debug
        SpriteFont debug_font;
        Vector2 debug_pos;
        int debug_int;
        
        PresentationParameters pp;

        /// <summary>
        /// Has no initializer, so it starts at 0.
        /// </summary>
        int transition;

        // Game objects
        Block[] block = new Block[max_blocks];
        Block big_purple;

        Rectangle title_box;  //intro to the game
        int title_border;

        /// <summary>
        /// Three separate BouncePop instances, one each for the logo, the win banner and the loss
        /// banner, so each keeps its own animation state.
        /// </summary>
        public BouncePop blockhead_bounce = new BouncePop();
        public BouncePop youwin_bounce = new BouncePop();
        public BouncePop youlose_bounce = new BouncePop();

        /// <summary>
        /// One Expander per main-menu entry, so each entry animates on its own.
        /// </summary>
        public Expander menu_resume_expander = new Expander();
        public Expander menu_new_expander = new Expander();
        public Expander menu_instruct_expander = new Expander();
        public Expander menu_exit_expander = new Expander();
        public Expander menu_credits_expander = new Expander();

        public Rectangle intro_rect;
        public Expander intro_expander = new Expander();
        /// <summary>
        /// The intro sizes are doubles rather than ints, so fractional growth per frame is not lost
        /// to rounding.
        /// </summary>
        public double intro_starting_ratio;
        public double intro_width;
        public double intro_height;
        public double intro_speed;

        public int last_zap;
        public bool did_zap;

        /// <summary>
        /// Options expanders come in pairs: a label (sound, music, difficulty, height, timer)
        /// followed by its on/off or amount expander.
        /// </summary>
        public Expander options_resume_expander = new Expander();
        public Expander options_newgame_expander = new Expander();
        public Expander options_sound_expander = new Expander();
        public Expander options_onoff1_expander = new Expander();
        public Expander options_music_expander = new Expander();
        public Expander options_onoff2_expander = new Expander();
	    public Expander options_difficulty_expander = new Expander();
        public Expander options_amount1_expander = new Expander();
	    public Expander options_height_expander = new Expander();
        public Expander options_amount2_expander = new Expander();
        public Expander options_timer_expander = new Expander();
        public Expander options_onoff3_expander = new Expander();
        public Expander options_menu_expander = new Expander();

        // Game textures
        Texture2D block_sprite;
        Texture2D rainbow_sprite;
        Texture2D frame_sprite;

        Object title_screen;
        Texture2D title_sprite;

        Texture2D big_purple_sprite;

        Object title_bg;
        Texture2D title_bg_sprite;

        Texture2D title_green;
        Texture2D title_yellow;
        Texture2D title_blue;
        Texture2D title_red;
        Texture2D title_orange;

        Object ng;      //New Game button for menu and end-game
        Texture2D ng_sprite;

        Grabber grabber;
        Texture2D grabber_sprite;

        Texture2D conveyor_sprite;
        Conveyor conveyor;

        Object lightning;
        Texture2D lightning_sprite;

        Chart chart;
        Texture2D chart_sprite;

        Texture2D chart_stuff_sprite;

        // Title/Splash screen
        Object blockhead_logo;
        Texture2D blockhead_logo_sprite;

        Object menu_new;      //New Game
        Texture2D menu_new_sprite;
        Object menu_instruct;      //Instructions
        Texture2D menu_instruct_sprite;
        Object menu_exit;          //Exit
        Texture2D menu_exit_sprite;
        Object menu_credits;          //Credits
        Texture2D menu_credits_sprite;
        Object menu_resume;          //Resume
        Texture2D menu_resume_sprite;

        // Misc sprites
        Object box;
        Texture2D box_sprite;

        Object box_newgame;
        Texture2D box_newgame_sprite;

        Object box_sound;       // displays "sound"
        Texture2D box_sound_sprite;
        Object box_sound_onoff;
        Texture2D box_on_sprite;

        Object box_timer_onoff;
        Texture2D box_off_sprite;
        Object box_music_onoff;
        Texture2D box_on2_sprite;
        Texture2D box_off2_sprite;

        Object box_difficulty;
        Texture2D box_difficulty_sprite;

        Object box_height;
        Texture2D box_height_sprite;
        Object box_numbers;
        /// <summary>
        /// The number sprites are split across two objects, box_numbers for 1 to 5 and box_numbers2
        /// for 6 to 10.
        /// </summary>
        Texture2D box_1_sprite;
        Texture2D box_2_sprite;
        Texture2D box_3_sprite;
        Texture2D box_4_sprite;
        Texture2D box_5_sprite;
        Object box_numbers2;
        Texture2D box_6_sprite;
        Texture2D box_7_sprite;
        Texture2D box_8_sprite;
        Texture2D box_9_sprite;
        Texture2D box_10_sprite;

        Object box_timer;
        Texture2D box_timer_sprite;

        Object box_menu;        // displays "press esc key to return to menu" or "back"
        Texture2D box_menu_sprite;

        Object block_counter;   // displays "Blocks:"
        Texture2D box_exit_sprite;

        Object box_music;       // displays "Music:"
        Texture2D box_music_sprite;

        Texture2D youwin_sprite;
        Texture2D youlose_sprite;

        Timer timer;

        /// <summary>
        /// Byte alpha values; 255 is the top of the 0 to 255 range, so the timer and counter start
        /// fully opaque.
        /// </summary>
        byte timer_opacity = 255;
        byte counter_opacity = 255;
        /// <summary>
        /// One texture per decimal digit, 0 to 9; the counter digits below use a separate set of
        /// ten.
        /// </summary>
        Texture2D timer_0_sprite;
        Texture2D timer_1_sprite;
        Texture2D timer_2_sprite;
        Texture2D timer_3_sprite;
        Texture2D timer_4_sprite;
        Texture2D timer_5_sprite;
        Texture2D timer_6_sprite;
        Texture2D timer_7_sprite;
        Texture2D timer_8_sprite;
        Texture2D timer_9_sprite;

        Texture2D counter_0_sprite;
        Texture2D counter_1_sprite;
        Texture2D counter_2_sprite;
        Texture2D counter_3_sprite;
        Texture2D counter_4_sprite;
        Texture2D counter_5_sprite;
        Texture2D counter_6_sprite;
        Texture2D counter_7_sprite;
        Texture2D counter_8_sprite;
        Texture2D counter_9_sprite;
        Texture2D counter_label;

        // wall
        Texture2D wall_sprite;

        // Next Blocks
        Next_Block next1;
        Next_Block next2;
        Next_Block next3;

        // backgrounds
        Texture2D bg1;
        Texture2D bg2;
        Texture2D bg3;
        Texture2D bg4;
        Texture2D bg5;
        Texture2D bg6;
        Texture2D instructions_blur;
        Texture2D instructions1;
        Texture2D instructions2;
        Texture2D instructions_blur1;
        Texture2D instructions_blur2;
        Texture2D credits_screen;
        public float credits_rotation;

        // particles
        Texture2D particle_red;		// keep all particle colors in sequential order
        Texture2D particle_orange;	// any use of GenerateParticles() must be in this order
        Texture2D particle_yellow;
        Texture2D particle_green;
        Texture2D particle_blue;
        Texture2D particle_purple;
        Texture2D particle_white;
        Texture2D particle_grey;
        Texture2D particle_black;
        Texture2D particle_smoke_sprite;

        /// <summary>
        /// Array of length Max_Effects (20).
        /// </summary>
        public ParticleEffect[] particle_effect = new ParticleEffect[Max_Effects];
        /// <summary>
        /// Five separate Fade instances, so the screen fade, the intro flash, the intro lightning,
        /// the colour flash and the options fade each keep their own state.
        /// </summary>
        public Fade fader = new Fade();
        public Fade intro_flash_fader = new Fade();
        public Fade intro_lightning_fader = new Fade();
        public Fade color_flash = new Fade();
        public Fade options_fade = new Fade();
        Texture2D solid_black;
        Texture2D solid_white;
        Texture2D solid_red;
        Texture2D solid_orange;
        Texture2D solid_yellow;
        Texture2D solid_green;
        Texture2D solid_blue;
        Texture2D solid_purple;

        Texture2D color_flash_sprite;

        Object splash;
        Texture2D splash_sprite;

        Texture2D intro_lightning1_sprite;
        Texture2D intro_lightning2_sprite;
        Texture2D intro_lightning3_sprite;
        Texture2D intro_lightning_random;
        Object intro_lightning;
        public Pingponger title_pingponger = new Pingponger();
        public Wait wait = new Wait();
        Texture2D credits_hypno;
        
        Object options_newgame;
        Object options_difficulty;
        /// <summary>
        /// Ten difficulty textures against seven height textures below, so the two options have
        /// separate ranges of images.
        /// </summary>
        Texture2D options_difficulty_1_sprite;
        Texture2D options_difficulty_2_sprite;
        Texture2D options_difficulty_3_sprite;
        Texture2D options_difficulty_4_sprite;
        Texture2D options_difficulty_5_sprite;
        Texture2D options_difficulty_6_sprite;
        Texture2D options_difficulty_7_sprite;
        Texture2D options_difficulty_8_sprite;
        Texture2D options_difficulty_9_sprite;
        Texture2D options_difficulty_10_sprite;
        
        Object options_height;
        Texture2D options_height_1_sprite;
        Texture2D options_height_2_sprite;
        Texture2D options_height_3_sprite;
        Texture2D options_height_4_sprite;
        Texture2D options_height_5_sprite;
        Texture2D options_height_6_sprite;
        Texture2D options_height_7_sprite;

        Object options_sound;
        Texture2D options_sound_on_sprite;
        Texture2D options_sound_off_sprite;

        Object options_music;
        Texture2D options_music_on_sprite;
        Texture2D options_music_off_sprite;

        Texture2D border_sprite;

        Object options_menu;
        Texture2D options_menu_sprite;

        Object options_timer;
        Texture2D options_timer_on_sprite;
        Texture2D options_timer_off_sprite;

        Texture2D options_prompt_sprite;

        // trial version
        Texture2D trial_sprite;

        /// <summary>
        /// XNA expects the GraphicsDeviceManager to be created in the game's constructor, before
        /// Initialize runs, which is why it is made here first.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            // Content.Load paths are resolved relative to this folder, so it must be set before
            // any content is loaded.
            Content.RootDirectory = "Content";
            Window.ClientBounds.Offset(0, 0);
            // Registering GamerServicesComponent lets XNA update gamer services every frame; Guide
            // calls need it to be present.
            Components.Add(new GamerServicesComponent(this));
        }
    }
}
