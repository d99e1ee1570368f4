using System;
using System.Linq;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using EasyStorage;

namespace Blockhead
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        public Foo foo_config = new Foo();

        public const string config_filename = "blockhead.cfg";
        public const string container_name = "Blockhead Settings";

        readonly XmlSerializer serializer = new XmlSerializer(typeof(Foo));

        public bool newgame = true;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        // async save-stuff
        ISaveDevice saveDevice;

        public const int screen_width = 560;
        public const int screen_height = 560;

        public const int screen_stretch_width = 950;
        public const int screen_stretch_height = 560;

        public const int screen_x_offset = 200;
        public const int screen_y_offset = 0;

        public const int max_blocks = 60;
        public const int gravity = 4;

        public const int tilesize_x = 40;
        public const int tilesize_y = 40;
        public const int tiles_x = 8;
        public const int tiles_y = 10;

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

        const int NONE = 0;
        const int UP = 1;
        const int DOWN = 2;
        const int LEFT = 3;
        const int RIGHT = 4;

        const int STORAGE = 1;
        const int INTRO = 2;
        const int MENU = 3;
        const int GAME = 4;
        const int INSTRUCT1 = 5;
        const int INSTRUCT2 = 6;
        const int CREDITS = 7;

        public const int Max_Effects = 20;

        char[,] grid = new char[tiles_y, tiles_x];
        int[,] num = new int[tiles_y, tiles_x];

        int GameState;

        public int puzzle_x;
        public int puzzle_y;

        public int puzzle_width;
        public int puzzle_height;

        public bool Game_Active;
        public bool game_won;
        public bool game_lost;
        public bool game_check_lost;
        public bool passed_intro = false;
        public int goal_blocks;
        public bool played_game;

        public bool clicked_new;

        public int menu_selection;

        public bool display_options;

        public int options_selection;
        public int option_difficulty;
        public int option_difficulty_next;
        public int option_height;
        public bool option_timer;
        public bool option_timer_next;

        public bool option_sound;
        public bool option_music;

        public System.IO.StreamWriter sw;
        public System.IO.StreamReader sr;

        public int frame_frame;
        public int frame_count;
        public double frame_delay;

        public int pulse_frames = 30;
        public double pulse_speed;
        public double pulse_fade;
        public bool pulse_increasing = true;

        public Random rnd = new Random();

        AudioEngine audioEngine;
        WaveBank waveBank;
        SoundBank soundBank;

        public bool sound_blockhead;
        public bool sound_new;
        public bool sound_hit;
        public bool sound_destroy;
        public bool sound_win;
        public bool sound_lose;
        public bool sound_exit;
        public bool sound_click;
        public bool sound_thunder;
        public bool sound_p;

        public Cue cue_bg;
        public Cue cue_title;

        public bool newsong;
        public bool music_paused;   // the player paused the track with Up
        int track_number = -1;
        int last_track = -1;

        float sound_volume = 2f;
        float music_volume = 2f;

        AudioCategory sound_category;
        AudioCategory music_category;

        public MouseState mouse_current;
        public bool mouse_left;

        public int current_controller;

        public KeyboardState keyboard;
        public bool key_esc;
        public bool key_space;
        public bool key_up;
        public bool key_down;
        public bool key_left;
        public bool key_right;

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

        public int bg = 0;
        public int background;

        TimeSpan game_speed;
        TimeSpan current_time;

        SpriteFont debug_font;
        Vector2 debug_pos;
        int debug_int;

        PresentationParameters pp;

        int transition;

        void serialize_config(System.IO.Stream stream)
        {
            serializer.Serialize(stream, foo_config);
        }
        void deserialize_config(System.IO.Stream stream)
        {
            foo_config = serializer.Deserialize(stream) as Foo;
        }

        Block[] block = new Block[max_blocks];
        Block big_purple;

        public BouncePop blockhead_bounce = new BouncePop();
        public BouncePop youwin_bounce = new BouncePop();
        public BouncePop youlose_bounce = new BouncePop();

        public Expander menu_resume_expander = new Expander();
        public Expander menu_new_expander = new Expander();
        public Expander menu_instruct_expander = new Expander();
        public Expander menu_exit_expander = new Expander();
        public Expander menu_credits_expander = new Expander();
        public Expander intro_expander = new Expander();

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

        Rectangle title_box;
        int title_border = 100;

        public Pingponger title_pingponger = new Pingponger();

        public Fade fader = new Fade();
        public Fade intro_flash_fader = new Fade();
        public Fade intro_lightning_fader = new Fade();

        public Rectangle intro_rect;
        public double intro_starting_ratio;
        public double intro_width;
        public double intro_height;
        public double intro_speed;

        public int last_zap = 1;
        public bool did_zap = false;

        public float credits_rotation;

        /************************** SPRITES ***************************************************/

        Texture2D block_sprite;
        Texture2D rainbow_sprite;
        Texture2D frame_sprite;
        Texture2D big_purple_sprite;

        Object title_screen;
        Texture2D title_sprite;

        Object title_bg;
        Texture2D title_bg_sprite;
        Texture2D title_green;
        Texture2D title_yellow;
        Texture2D title_blue;
        Texture2D title_red;
        Texture2D title_orange;

        Object ng;
        Texture2D ng_sprite;

        Grabber grabber;
        Texture2D grabber_sprite;

        Object lightning;
        Texture2D lightning_sprite;

        Conveyor conveyor;
        Texture2D conveyor_sprite;

        Timer timer;

        byte timer_opacity = 255;
        byte counter_opacity = 255;

        Chart chart;
        Texture2D chart_sprite;
        Texture2D chart_stuff_sprite;

        Object blockhead_logo;
        Texture2D blockhead_logo_sprite;

        Object menu_new;
        Texture2D menu_new_sprite;

        Object menu_instruct;
        Texture2D menu_instruct_sprite;

        Object menu_exit;
        Texture2D menu_exit_sprite;

        Object menu_credits;
        Texture2D menu_credits_sprite;

        Object menu_resume;
        Texture2D menu_resume_sprite;

        Object box;
        Texture2D box_sprite;

        Object box_newgame;
        Texture2D box_newgame_sprite;

        Object box_sound;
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

        Object box_menu;
        Texture2D box_menu_sprite;
        Texture2D box_exit_sprite;

        Texture2D youwin_sprite;
        Texture2D youlose_sprite;

        Object box_music;
        Texture2D box_music_sprite;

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

        Object block_counter;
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

        Texture2D wall_sprite;

        Next_Block next1;
        Next_Block next2;
        Next_Block next3;

        Texture2D bg1;
        Texture2D bg2;
        Texture2D bg3;
        Texture2D bg4;
        Texture2D bg5;
        Texture2D bg6;

        Texture2D instructions1;
        Texture2D instructions2;
        Texture2D instructions_blur;

        Texture2D credits_screen;

        Texture2D particle_red;
        Texture2D particle_orange;
        Texture2D particle_yellow;
        Texture2D particle_green;
        Texture2D particle_blue;
        Texture2D particle_purple;
        Texture2D particle_white;
        Texture2D particle_grey;
        Texture2D particle_black;
        Texture2D particle_smoke_sprite;

        Texture2D solid_black;
        Texture2D solid_white;
        Texture2D solid_red;
        Texture2D solid_orange;
        Texture2D solid_yellow;
        Texture2D solid_green;
        Texture2D solid_blue;
        Texture2D solid_purple;

        public ParticleEffect[] particle_effect = new ParticleEffect[Max_Effects];

        public Fade color_flash = new Fade();
        Texture2D color_flash_sprite;

        Texture2D trial_sprite;

        public Fade options_fade = new Fade();

        Object options_newgame;

        Object options_menu;
        Texture2D options_menu_sprite;

        Object options_difficulty;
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

        Object options_timer;
        Texture2D options_timer_on_sprite;
        Texture2D options_timer_off_sprite;

        Texture2D border_sprite;
        Texture2D options_prompt_sprite;

        Object splash;
        Texture2D splash_sprite;

        Texture2D intro_lightning1_sprite;
        Texture2D intro_lightning2_sprite;
        Texture2D intro_lightning3_sprite;
        Texture2D intro_lightning_random;
        Object intro_lightning;

        Texture2D credits_hypno;

        public Wait wait = new Wait();

        /**************************** END OF SPIRTES **************************************/

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            Window.ClientBounds.Offset(0, 0);

            Components.Add(new GamerServicesComponent(this));
        }

        protected override void Initialize()
        {
            base.Initialize();

            IsMouseVisible = true;

            graphics.PreferredBackBufferWidth = screen_stretch_width;
            graphics.PreferredBackBufferHeight = screen_stretch_height;

            graphics.ApplyChanges();

            IsFixedTimeStep = true;

            // 33.3 ms per update is about 30 frames a second. Every per-frame speed in the game
            // assumes this rate.
            game_speed = TimeSpan.FromMilliseconds(33.3);
            TargetElapsedTime = game_speed;

            if (!Components.OfType<GamerServicesComponent>().Any()) // the constructor has added one
                Components.Add(new GamerServicesComponent(this));

            // Initialize Save Device Component (for XBOX 360)
            SharedSaveDevice ssd = new SharedSaveDevice();
            Components.Add(ssd);

            // Prompt for device on first run
            ssd.DeviceSelected += new EventHandler<EventArgs>(delegate(object sender, EventArgs f) { read_config(); });

            // Cancelling the device prompt or losing the device forces the selector to open again,
            // because the settings have to come from a storage device.
            ssd.DeviceSelectorCanceled += new EventHandler<SaveDeviceEventArgs>(delegate(object sender, SaveDeviceEventArgs f)
            { f.Response = SaveDeviceEventResponse.Force; }); 

            ssd.DeviceDisconnected += new EventHandler<SaveDeviceEventArgs>(delegate(object sender, SaveDeviceEventArgs f)
            { f.Response = SaveDeviceEventResponse.Force; }); 

            ssd.PromptForDevice();
            this.saveDevice = ssd;

            for (int i = 0; i <= Max_Effects - 1; i++)
            { particle_effect[i] = new ParticleEffect(); }

            sound_blockhead = false;

            title_screen.v.X = screen_x_offset + ((screen_width - title_sprite.Width) / 2);
            title_screen.v.Y = 0;
            title_bg.v = title_screen.v;

            title_box.X = screen_x_offset - title_border;
            title_box.Y = 0 - title_border;
            title_box.Width = screen_width + (title_border * 2);
            title_box.Height = screen_height + (title_border * 2);

            blockhead_bounce.bouncepop_init();

            blockhead_logo.v.X = 480;
            blockhead_logo.v.Y = 60;

            menu_resume.v.X = 480 - (menu_resume_sprite.Width / 2);
            menu_resume.v.Y = 270;

            menu_new.v.X = 480 - (menu_new_sprite.Width / 2);
            menu_new.v.Y = 300;

            menu_instruct.v.X = 480 - (menu_instruct_sprite.Width / 2);
            menu_instruct.v.Y = 375;

            menu_exit.v.X = 480 - (menu_exit_sprite.Width / 2);
            menu_exit.v.Y = 450;

            ng.v.X = 200;
            ng.v.Y = (560 - ng_sprite.Height) - 25;

            menu_credits.v.X = 760 - (menu_credits_sprite.Width);
            menu_credits.v.Y = (560 - menu_credits_sprite.Height) - 25;

            title_screen_bg();

            grabber.wantmove = NONE;
            grabber.dir = NONE;

            GameState = STORAGE;
            transition = NONE;

            Game_Active = false;

            lightning.frame = 0;
            lightning.last_frame = 0;
            lightning.count = 0;
            lightning.delay = 3;

            // Integer division: 256 / 30 gives 8, so one pulse direction takes about 32 frames.
            pulse_speed = 256 / pulse_frames;

            big_purple.v.X = 435;
            big_purple.v.Y = 168;
            big_purple.color = P;
            big_purple.status = 0;
            big_purple.change = 0;
            big_purple.frame = 0;
            big_purple.dir = NONE;
            big_purple.gx = 0;
            big_purple.gy = 0;
            big_purple.is_checked = false;
            big_purple.destroy_checked = false;
            big_purple.goal_block = 0;

            splash.v.X = 480;
            splash.v.Y = 280;

            intro_starting_ratio = 1.0;
            intro_speed = 0.001;
            intro_width = splash_sprite.Width * intro_starting_ratio;
            intro_height = splash_sprite.Height * intro_starting_ratio;

            intro_lightning.v.Y = 0;

            did_zap = false;

            fadein();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            title_sprite = Content.Load<Texture2D>("images/title_trans");
            title_yellow = Content.Load<Texture2D>("images/title_yellow");
            title_green = Content.Load<Texture2D>("images/title_green");
            title_blue = Content.Load<Texture2D>("images/title_blue");
            title_red = Content.Load<Texture2D>("images/title_red");
            title_orange = Content.Load<Texture2D>("images/title_orange");

            menu_new_sprite = Content.Load<Texture2D>("images/menu_newgame");
            menu_instruct_sprite = Content.Load<Texture2D>("images/menu_instruct");
            menu_exit_sprite = Content.Load<Texture2D>("images/menu_exit");
            menu_resume_sprite = Content.Load<Texture2D>("images/menu_resume");

            ng_sprite = Content.Load<Texture2D>("images/ng");
            menu_credits_sprite = Content.Load<Texture2D>("images/credits_sprite2");

            bg1 = Content.Load<Texture2D>("images/bg1c");
            bg2 = Content.Load<Texture2D>("images/bg2");
            bg3 = Content.Load<Texture2D>("images/bg3");
            bg4 = Content.Load<Texture2D>("images/bg4");
            bg5 = Content.Load<Texture2D>("images/bg5");
            bg6 = Content.Load<Texture2D>("images/bg6");

            instructions1 = Content.Load<Texture2D>("images/instructions1");
            instructions2 = Content.Load<Texture2D>("images/instructions2");
            instructions_blur = Content.Load<Texture2D>("images/instructions_blur");

            credits_screen = Content.Load<Texture2D>("images/credits7");

            chart_sprite = Content.Load<Texture2D>("images/Chart1");
            chart_stuff_sprite = Content.Load<Texture2D>("images/Chart2");
            wall_sprite = Content.Load<Texture2D>("images/Walls");
            conveyor_sprite = Content.Load<Texture2D>("images/Conveyor");
            grabber_sprite = Content.Load<Texture2D>("images/Grabber");
            lightning_sprite = Content.Load<Texture2D>("images/Lightning");
            frame_sprite = Content.Load<Texture2D>("images/Frame3");
            block_sprite = Content.Load<Texture2D>("images/Blocks");
            big_purple_sprite = Content.Load<Texture2D>("images/bigpurple");
            rainbow_sprite = Content.Load<Texture2D>("images/Rainbow");

            box_sprite = Content.Load<Texture2D>("images/Box3");
            box_newgame_sprite = Content.Load<Texture2D>("images/box_newgame");
            box_difficulty_sprite = Content.Load<Texture2D>("images/box_difficulty");
            box_menu_sprite = Content.Load<Texture2D>("images/box_menu");

            box_sound_sprite = Content.Load<Texture2D>("images/box_sound");
            box_on_sprite = Content.Load<Texture2D>("images/box_on");
            box_off_sprite = Content.Load<Texture2D>("images/box_off");

            box_music_sprite = Content.Load<Texture2D>("images/box_music");
            box_on2_sprite = Content.Load<Texture2D>("images/box_on2");
            box_off2_sprite = Content.Load<Texture2D>("images/box_off2");

            box_1_sprite = Content.Load<Texture2D>("images/box_1");
            box_2_sprite = Content.Load<Texture2D>("images/box_2");
            box_3_sprite = Content.Load<Texture2D>("images/box_3");
            box_4_sprite = Content.Load<Texture2D>("images/box_4");
            box_5_sprite = Content.Load<Texture2D>("images/box_5");
            box_6_sprite = Content.Load<Texture2D>("images/box_6");
            box_7_sprite = Content.Load<Texture2D>("images/box_7");
            box_8_sprite = Content.Load<Texture2D>("images/box_8");
            box_9_sprite = Content.Load<Texture2D>("images/box_9");
            box_10_sprite = Content.Load<Texture2D>("images/box_10");

            box_height_sprite = Content.Load<Texture2D>("images/box_height");

            box_exit_sprite = Content.Load<Texture2D>("images/box_exit");

            box_timer_sprite = Content.Load<Texture2D>("images/box_timer");

            timer_0_sprite = Content.Load<Texture2D>("images/timer_0");
            timer_1_sprite = Content.Load<Texture2D>("images/timer_1");
            timer_2_sprite = Content.Load<Texture2D>("images/timer_2");
            timer_3_sprite = Content.Load<Texture2D>("images/timer_3");
            timer_4_sprite = Content.Load<Texture2D>("images/timer_4");
            timer_5_sprite = Content.Load<Texture2D>("images/timer_5");
            timer_6_sprite = Content.Load<Texture2D>("images/timer_6");
            timer_7_sprite = Content.Load<Texture2D>("images/timer_7");
            timer_8_sprite = Content.Load<Texture2D>("images/timer_8");
            timer_9_sprite = Content.Load<Texture2D>("images/timer_9");

            counter_0_sprite = Content.Load<Texture2D>("images/counter_0");
            counter_1_sprite = Content.Load<Texture2D>("images/counter_1");
            counter_2_sprite = Content.Load<Texture2D>("images/counter_2");
            counter_3_sprite = Content.Load<Texture2D>("images/counter_3");
            counter_4_sprite = Content.Load<Texture2D>("images/counter_4");
            counter_5_sprite = Content.Load<Texture2D>("images/counter_5");
            counter_6_sprite = Content.Load<Texture2D>("images/counter_6");
            counter_7_sprite = Content.Load<Texture2D>("images/counter_7");
            counter_8_sprite = Content.Load<Texture2D>("images/counter_8");
            counter_9_sprite = Content.Load<Texture2D>("images/counter_9");
            counter_label = Content.Load<Texture2D>("images/blocksleft3");

            blockhead_logo_sprite = Content.Load<Texture2D>("images/blockhead3");
            youwin_sprite = Content.Load<Texture2D>("images/youwin");
            youlose_sprite = Content.Load<Texture2D>("images/youlose");

            particle_red = Content.Load<Texture2D>("images/particle_red");
            particle_orange = Content.Load<Texture2D>("images/particle_orange");
            particle_yellow = Content.Load<Texture2D>("images/particle_yellow");
            particle_green = Content.Load<Texture2D>("images/particle_green");
            particle_blue = Content.Load<Texture2D>("images/particle_blue");
            particle_purple = Content.Load<Texture2D>("images/particle_purple");
            particle_white = Content.Load<Texture2D>("images/particle_white");
            particle_grey = Content.Load<Texture2D>("images/particle_grey");
            particle_black = Content.Load<Texture2D>("images/particle_black");
            particle_smoke_sprite = Content.Load<Texture2D>("images/particle_smoke");

            solid_black = Content.Load<Texture2D>("images/solid_black");
            solid_white = Content.Load<Texture2D>("images/solid_white");
            solid_red = Content.Load<Texture2D>("images/solid_red");
            solid_orange = Content.Load<Texture2D>("images/solid_orange");
            solid_yellow = Content.Load<Texture2D>("images/solid_yellow");
            solid_green = Content.Load<Texture2D>("images/solid_green");
            solid_blue = Content.Load<Texture2D>("images/solid_blue");
            solid_purple = Content.Load<Texture2D>("images/solid_purple");

            color_flash_sprite = Content.Load<Texture2D>("images/solid_white");
            splash_sprite = Content.Load<Texture2D>("images/splash2");
            intro_lightning1_sprite = Content.Load<Texture2D>("images/lightning1a");
            intro_lightning2_sprite = Content.Load<Texture2D>("images/lightning2");
            intro_lightning3_sprite = Content.Load<Texture2D>("images/lightning3");

            credits_hypno = Content.Load<Texture2D>("images/hypno3");

            options_menu_sprite = Content.Load<Texture2D>("images/options_menu");
            options_difficulty_1_sprite = Content.Load<Texture2D>("images/options_difficulty_1");
            options_difficulty_2_sprite = Content.Load<Texture2D>("images/options_difficulty_2");
            options_difficulty_3_sprite = Content.Load<Texture2D>("images/options_difficulty_3");
            options_difficulty_4_sprite = Content.Load<Texture2D>("images/options_difficulty_4");
            options_difficulty_5_sprite = Content.Load<Texture2D>("images/options_difficulty_5");
            options_difficulty_6_sprite = Content.Load<Texture2D>("images/options_difficulty_6");
            options_difficulty_7_sprite = Content.Load<Texture2D>("images/options_difficulty_7");
            options_difficulty_8_sprite = Content.Load<Texture2D>("images/options_difficulty_8");
            options_difficulty_9_sprite = Content.Load<Texture2D>("images/options_difficulty_9");
            options_difficulty_10_sprite = Content.Load<Texture2D>("images/options_difficulty_10");

            options_height_1_sprite = Content.Load<Texture2D>("images/options_height_1");
            options_height_2_sprite = Content.Load<Texture2D>("images/options_height_2");
            options_height_3_sprite = Content.Load<Texture2D>("images/options_height_3");
            options_height_4_sprite = Content.Load<Texture2D>("images/options_height_4");
            options_height_5_sprite = Content.Load<Texture2D>("images/options_height_5");
            options_height_6_sprite = Content.Load<Texture2D>("images/options_height_6");
            options_height_7_sprite = Content.Load<Texture2D>("images/options_height_7");

            options_sound_on_sprite = Content.Load<Texture2D>("images/options_sound_on");
            options_sound_off_sprite = Content.Load<Texture2D>("images/options_sound_off");

            options_music_on_sprite = Content.Load<Texture2D>("images/options_music_on");
            options_music_off_sprite = Content.Load<Texture2D>("images/options_music_off");

            options_timer_on_sprite = Content.Load<Texture2D>("images/options_timer_on");
            options_timer_off_sprite = Content.Load<Texture2D>("images/options_timer_off");

            border_sprite = Content.Load<Texture2D>("images/border3");
            options_prompt_sprite = Content.Load<Texture2D>("images/options_prompt");

            trial_sprite = Content.Load<Texture2D>("images/trial");

            title_bg_sprite = title_green;

            debug_font = Content.Load<SpriteFont>("Kooten");

            audioEngine = new AudioEngine("Content/blockhead_sound.xgs");
            waveBank = new WaveBank(audioEngine, "Content/Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, "Content/Sound Bank.xsb");

            sound_category = audioEngine.GetCategory("Default");
            music_category = audioEngine.GetCategory("Music");

            sound_category.SetVolume(sound_volume);
            music_category.SetVolume(music_volume);
        }

        protected override void UnloadContent()
        {
            // On shutdown the pending difficulty and timer choices are applied first, so the saved
            // file holds the values shown in the menus.
            option_difficulty = option_difficulty_next;
            option_timer = option_timer_next;
            write_config();
        }

        void New_Game(GameTime game_time)
        {
            if (cue_bg != null)
                if (cue_bg.IsPlaying)
                {
                    cue_bg.Stop(AudioStopOptions.Immediate);
                    newsong = true;
                }

            puzzle_width = 320;
            puzzle_height = 400;

            puzzle_x = 240;
            puzzle_y = (screen_y_offset + (screen_height / 2)) - (puzzle_height / 2) + 40;

            // Difficulty and timer changes take effect only when a new game starts. Their _next
            // copies hold what the player picked during play.
            option_difficulty = option_difficulty_next;
            option_timer = option_timer_next;

            write_config();

            int i;

            for (i = 0; i <= max_blocks - 1; i++)
            {
                block[i].color = 0;
                block[i].status = 0;
                block[i].change = 0;
                block[i].frame = 0;
                block[i].dir = NONE;
                block[i].gx = 0;
                block[i].gy = 0;
                block[i].is_checked = false;
                block[i].destroy_checked = false;
                block[i].goal_block = 0;
            }

            int iy, ix;

            for (iy = 0; iy <= tiles_y - 1; iy++)
            {
                for (ix = 0; ix <= tiles_x - 1; ix++)
                {
                    num[iy, ix] = -1;
                }
            }

            goal_blocks = 0;

            int newint;

            for (iy = 0; iy <= tiles_y - 1; iy++)
            {
                for (ix = 0; ix <= tiles_x - 1; ix++)
                {
                    // Row 0 has no side walls, so the crane can travel over the whole width at
                    // that row.
                    if (ix == 0 && iy > 0) // left wall
                    {
                        grid[iy, ix] = 'W';
                    }
                    else if (ix == tiles_x - 1 && iy > 0) // right wall
                    {
                        grid[iy, ix] = 'W';
                    }
                    else if (iy == tiles_y - 1) // floor
                    {
                        grid[iy, ix] = 'W';
                    }
                    else if (iy < tiles_y - option_height - 1) // upper space
                    {
                        grid[iy, ix] = '.';
                    }
                    else // goals
                    {

                        newint = newblock(Z);

                        // If the block pool runs out, the cell is left empty instead of holding a
                        // block with no index.
                        if (newint >= 0)
                        {
                            grid[iy, ix] = 'Z';
                            block[newint].gx = ix;
                            block[newint].gy = iy;
                            block[newint].v.X = puzzle_x + (block[newint].gx * tilesize_x);
                            block[newint].v.Y = puzzle_y + (block[newint].gy * tilesize_y);

                            // Goal blocks are plain colors only. Any M, K or Q drawn by newblock
                            // is replaced with one of the six basic colors.
                            if (block[newint].color == M || block[newint].color == K || block[newint].color == Q)
                            {
                                block[newint].color = rnd.Next(0, 6);
                            }

                            num[iy, ix] = newint;

                            block[newint].goal_block = 1;
                            goal_blocks++;
                        }
                        else
                        {
                            grid[iy, ix] = '.';
                        }
                    }
                }
            }

            int need_randomizing = 1;

            int gband, gband2, gx;

            // Goal blocks are recolored until no three in a row match horizontally or vertically,
            // so the starting board never clears by itself on the first frame.
            while (need_randomizing == 1)
            {

                need_randomizing = 0;

                for (iy = 1; iy <= tiles_y - 2; iy++)
                {
                    for (ix = 1; ix <= tiles_x - 2; ix++)
                    {
                        gband = num[iy, ix];

                        if (grid[iy, ix] == 'Z' && gband >= 0)
                        {
                            // When all four neighbours exist, the reroll must differ from both the
                            // left and the upper neighbour, which breaks the horizontal and the
                            // vertical run at once.
                            if ((num[iy, ix - 1] >= 0) && (num[iy, ix + 1] >= 0) && (num[iy - 1, ix] >= 0) && (num[iy + 1, ix] >= 0))
                            {
                                if ((block[num[iy, ix - 1]].color == block[gband].color && block[num[iy, ix + 1]].color == block[gband].color) ||
                                    (block[num[iy - 1, ix]].color == block[gband].color && block[num[iy + 1, ix]].color == block[gband].color))
                                {
                                    need_randomizing = 1;
                                    while ((block[gband].color == block[num[iy, ix - 1]].color) || (block[gband].color == block[num[iy - 1, ix]].color))
                                    {
                                        block[gband].color = rnd.Next(0, 6);
                                    }
                                }
                            }

                            if ((num[iy, ix - 1] >= 0) && (num[iy, ix + 1] >= 0) && (block[num[iy, ix - 1]].color == block[gband].color && block[num[iy, ix + 1]].color == block[gband].color))
                            {
                                need_randomizing = 1;
                                while (block[gband].color == block[num[iy, ix - 1]].color)
                                {
                                    block[gband].color = rnd.Next(0, 6);
                                }
                            }

                            if ((num[iy - 1, ix] >= 0) && (num[iy + 1, ix] >= 0) && (block[num[iy - 1, ix]].color == block[gband].color && block[num[iy + 1, ix]].color == block[gband].color))
                            {
                                need_randomizing = 1;
                                while (block[gband].color == block[num[iy - 1, ix]].color)
                                {
                                    block[gband].color = rnd.Next(0, 6);
                                }
                            }
                        }
                    }
                }
            }

            // grid only gets its color letters after recoloring is done. Until then it held the
            // placeholder 'Z' that the loop above checks for.
            for (iy = 1; iy <= tiles_y - 2; iy++)
            {
                for (ix = 1; ix <= tiles_x - 2; ix++)
                {
                    gband = num[iy, ix];

                    if (gband >= 0)
                    {
                        grid[iy, ix] = color2char(block[gband].color);
                    }
                }
            }

            grabber.gx = 3;
            grabber.gy = 0;
            grabber.v.X = puzzle_x + grabber.gx * tilesize_x - 6;
            grabber.v.Y = -63;
            grabber.dir = NONE;
            grabber.wantmove = NONE;
            grabber.movespeed = 8;
            grabber.status = 1;
            grabber.block = newblock(Z);

            frame_frame = 0;
            frame_count = 0;
            frame_delay = 1.1;

            conveyor.frame = 0;
            conveyor.v1.X = puzzle_x + puzzle_width + 20;
            conveyor.v2.X = conveyor.v1.X + 66;
            conveyor.v3.X = conveyor.v1.X + 64;
            conveyor.v1.Y = puzzle_y + tilesize_y - 4;
            conveyor.v2.Y = conveyor.v1.Y;
            conveyor.v3.Y = conveyor.v2.Y;

            next1.v.X = conveyor.v1.X + 8;
            next3.v.X = screen_stretch_width - 190;
            next2.v.X = ((next3.v.X - next1.v.X) / 2) + next1.v.X;
            next1.v.Y = conveyor.v1.Y - 36;
            next2.v.Y = conveyor.v2.Y - 36;
            next3.v.Y = conveyor.v3.Y - 36;

            next1.block = newblock(Z);
            next2.block = newblock(Z);
            next3.block = newblock(Z);

            if (next1.block >= 0)
            {
                block[next1.block].v.X = next1.v.X;
                block[next1.block].v.Y = next1.v.Y;
            }

            if (next2.block >= 0)
            {
                block[next2.block].v.X = next2.v.X;
                block[next2.block].v.Y = next2.v.Y;
            }

            if (next3.block >= 0)
            {
                block[next3.block].v.X = next3.v.X;
                block[next3.block].v.Y = next3.v.Y;
            }

            chart.v.X = conveyor.v1.X;
            chart.v.Y = puzzle_y + (tilesize_y * 2);
            chart.v0.X = chart.v.X + 14;
            chart.v1.X = chart.v.X + 59;
            chart.v2.X = chart.v.X + 81;
            chart.v3.X = chart.v.X + 104;
            chart.v1.Y = chart.v.Y + 23;
            chart.v2.Y = chart.v.Y + 64;
            chart.block0 = 0;
            chart.block1a = 0;
            chart.block1b = 0;
            chart.block2a = 0;
            chart.block2b = 0;
            chart.arrow1 = 0;
            chart.arrow2 = 0;

            box.v.X = conveyor.v1.X;
            box.v.Y = puzzle_y + 200;

            box_newgame.v.X = box.v.X + 20;
            box_newgame.v.Y = box.v.Y + 10;

            box_sound.v.X = box.v.X + 10;
            box_sound.v.Y = box_newgame.v.Y + 25;

            box_sound_onoff.v.X = box_sound.v.X + 78;
            box_sound_onoff.v.Y = box_sound.v.Y + 5;

            box_music.v.X = box.v.X + 18; ;
            box_music.v.Y = box_sound.v.Y + 30;

            box_music_onoff.v.X = box_music.v.X + 65;
            box_music_onoff.v.Y = box_music.v.Y + 5;

            box_difficulty.v.X = box.v.X + 10;
            box_difficulty.v.Y = box_music.v.Y + 28;

            box_numbers.v.X = box_difficulty.v.X + 95;
            box_numbers.v.Y = box_difficulty.v.Y + 2;

            box_height.v.X = box.v.X + 35;
            box_height.v.Y = box_numbers.v.Y + 22;

            box_numbers2.v.X = box_height.v.X + 85;
            box_numbers2.v.Y = box_height.v.Y + 3;

            box_timer.v.X = box.v.X + 10;
            box_timer.v.Y = box_height.v.Y + 25;

            box_timer_onoff.v.X = box_timer.v.X + 85;
            box_timer_onoff.v.Y = box_timer.v.Y + 5;

            box_menu.v.X = box.v.X + 40;
            box_menu.v.Y = box_timer.v.Y + 30;

            options_newgame.v.X = 480;
            options_newgame.v.Y = 65;
            options_sound.v.X = options_newgame.v.X - 20;
            options_sound.v.Y = options_newgame.v.Y + 65;
            options_music.v.X = options_sound.v.X + 25;
            options_music.v.Y = options_sound.v.Y + 65;
            options_difficulty.v.X = options_music.v.X + 20;
            options_difficulty.v.Y = options_music.v.Y + 65;
            options_height.v.X = options_difficulty.v.X;
            options_height.v.Y = options_difficulty.v.Y + 65;
            options_timer.v.X = options_height.v.X - 20;
            options_timer.v.Y = options_height.v.Y + 65;
            options_menu.v.X = options_timer.v.X + 10;
            options_menu.v.Y = options_timer.v.Y + 65;

            int tempint = 0;

            // Picks a background from 1 to 6 that differs from the previous one.
            tempint = rnd.Next(1, 7);
            while (tempint == background)
            {
                tempint = rnd.Next(1, 7);
            }

            background = tempint;

            sound_new = true;
            sound_hit = false;
            sound_destroy = false;
            sound_win = false;
            sound_lose = false;
            sound_exit = false;

            youwin_bounce.bouncepop_init();
            youlose_bounce.bouncepop_init();

            Game_Active = true;
            GameState = GAME;
            game_won = false;
            game_lost = false;
            game_check_lost = false;

            timer.time = 0;
            timer.v.X = screen_x_offset + ((screen_width / 2) - (timer_0_sprite.Width * 3 / 2));
            timer.v.Y = 20;
            timer.last = current_time.Seconds;

            // The countdown allows five seconds for each goal block.
            for (i = 0; i <= max_blocks - 1; i++)
            {
                if (block[i].goal_block == 1)
                    timer.time += 5;
            }
            // Here the seconds baseline is taken from game time. The line above used current_time,
            // which can be out of date when no timed game has run yet.
            timer.last = game_time.TotalGameTime.Seconds;

            block_counter.v.X = 200;
            block_counter.v.Y = 20;

            passed_intro = true;

            if (option_music && cue_bg != null)
            {
                if (!cue_bg.IsPlaying)
                {
                    newsong = true;
                }
            }

            played_game = true;

            if (display_options)
            {
                display_options = false;
                options_fade.reset();
                options_fade.init(192, 0, 24);
            }

            fader.reset();
            fadein();
        }

        protected override void Update(GameTime game_time)
        {
            if (!Guide.IsVisible)
            {
                Keyboard_Input();
                Mouse_Input(game_time);
                Controller_Input();
            }

            if (!passed_intro)
            {
                if (wait.count < 30)
                {
                    Intro_Lightning();
                }
            }

            if (GameState == GAME && !wait.running)
            {
                Block_Counter();
                Grabber_Control();
                Chart_Control();
                Goal_Frame_Pulse();
                Conveyor_Control();
                Falling_Blocks();
                Color_Change();
                Destroy_Blocks();
                Block_Animations();

                if (option_timer)
                    if (Game_Active)
                        Timer_Control(game_time);

                if (display_options)
                    Options_Control();

                Update_Particles();

                Check_Win();
            }
            else if (GameState == MENU)
            {
                big_block_animation();
                Menu_Control();
            }

            Lightning_Control();

            Sound_Control();

            Music_Control();

            base.Update(game_time);

            audioEngine.Update();
        }

        void Block_Counter()
        {
            goal_blocks = 0;

            for (int i = 0; i <= max_blocks - 1; i++)
            {
                if (block[i].goal_block == 1)
                    goal_blocks++;
            }
        }

        void Grabber_Control()
        {
            // The wall test looks two rows below the crane row, so the crane cannot move over a
            // side-wall column.
            if (grabber.dir == NONE && grabber.wantmove == LEFT && grid[grabber.gy + 2, grabber.gx - 1] != 'W' && grabber.status == 1)
            {
                grabber.gx--;
                grabber.dir = LEFT;
            }

            if (grabber.dir == NONE && grabber.wantmove == RIGHT && grid[grabber.gy + 2, grabber.gx + 1] != 'W' && grabber.status == 1)
            {
                grabber.gx++;
                grabber.dir = RIGHT;
            }

            if (next1.block >= 0)
            {
                // status 0 means the crane has just dropped its block. It goes right to the
                // conveyor, takes next1 there, moves the queue along, and comes back at double
                // speed.
                if (grabber.status == 0 && grabber.block == -1 && grabber.dir != RIGHT)
                {
                    grabber.dir = RIGHT;
                }

                if (grabber.status == 0 && grabber.dir == RIGHT && grabber.v.X >= block[next1.block].v.X)
                {
                    grabber.dir = LEFT;

                    grabber.block = next1.block;
                    next1.block = next2.block;
                    next2.block = next3.block;

                    next3.block = newblock(Z);
                    if (next3.block >= 0)
                    {
                        block[next3.block].v.X = next3.v.X;
                        block[next3.block].v.Y = next3.v.Y;
                    }
                }
            }

            if (grabber.dir == LEFT && grabber.status == 1)
            {
                grabber.v.X -= grabber.movespeed;
            }

            if (grabber.dir == RIGHT && grabber.status == 1)
            {
                grabber.v.X += grabber.movespeed;
            }

            if (grabber.dir == LEFT && grabber.status == 0)
            {
                grabber.v.X -= grabber.movespeed * 2;
            }

            if (grabber.dir == RIGHT && grabber.status == 0)
            {
                grabber.v.X += grabber.movespeed * 2;
            }

            // The crane stops once it reaches the pixel X of its target column. The -6 matches the
            // offset used when it is placed in New_Game.
            if (grabber.dir == LEFT && grabber.block > -1 && grabber.v.X <= puzzle_x + grabber.gx * tilesize_x - 6)
            {
                grabber.dir = NONE;

                if (grabber.status == 0)
                {
                    grabber.status = 1;
                }
            }
            else if (grabber.dir == LEFT && grabber.block == -1 && next1.block == -1 && grabber.v.X <= puzzle_x + grabber.gx * tilesize_x - 6)
            {
                grabber.dir = NONE;

                if (grabber.status == 0)
                {
                    grabber.status = 1;
                }
            }

            if (grabber.dir == RIGHT && grabber.block > -1 && grabber.v.X >= puzzle_x + grabber.gx * tilesize_x - 6)
            {
                grabber.dir = NONE;

                if (grabber.status == 0)
                {
                    grabber.status = 1;
                }
            }
            else if (grabber.dir == RIGHT && grabber.block == -1 && next1.block == -1 && grabber.v.X >= puzzle_x + grabber.gx * tilesize_x - 6)
            {
                grabber.dir = NONE;

                if (grabber.status == 0)
                {
                    grabber.status = 1;
                }
            }

            // At the start of a game the crane slides down 2 pixels a frame from above the screen
            // until it sits 64 pixels above its row.
            if (grabber.v.Y < puzzle_y + grabber.gy * tilesize_y - 64)
            {
                grabber.v.Y += 2;
            }

            if (grabber.block > -1)
            {
                // A held block is drawn under the crane, moved 6 pixels right and 62 pixels down.
                block[grabber.block].v.X = grabber.v.X + 6;
                block[grabber.block].v.Y = grabber.v.Y + 62;
            }
        }

        void Chart_Control()
        {
            if (grabber.block > -1)
            {

                // The chart shows what the held color turns its neighbours into. For R, Y becomes
                // O and B becomes P, the same pairs Color_Change applies.
                chart.block0 = block[grabber.block].color;

                if (block[grabber.block].color == R)
                {
                    chart.block1a = Y;
                    chart.block1b = O;
                    chart.arrow1 = O;
                    chart.block2a = B;
                    chart.block2b = P;
                    chart.arrow2 = B;
                }
                else if (block[grabber.block].color == O)
                {
                    chart.block1a = G;
                    chart.block1b = Y;
                    chart.arrow1 = Y;
                    chart.block2a = P;
                    chart.block2b = R;
                    chart.arrow2 = P;
                }
                else if (block[grabber.block].color == Y)
                {
                    chart.block1a = R;
                    chart.block1b = O;
                    chart.arrow1 = R;
                    chart.block2a = B;
                    chart.block2b = G;
                    chart.arrow2 = G;
                }
                else if (block[grabber.block].color == G)
                {
                    chart.block1a = O;
                    chart.block1b = Y;
                    chart.arrow1 = O;
                    chart.block2a = P;
                    chart.block2b = B;
                    chart.arrow2 = B;
                }
                else if (block[grabber.block].color == B)
                {
                    chart.block1a = R;
                    chart.block1b = P;
                    chart.arrow1 = P;
                    chart.block2a = Y;
                    chart.block2b = G;
                    chart.arrow2 = Y;
                }
                else if (block[grabber.block].color == P)
                {
                    chart.block1a = O;
                    chart.block1b = R;
                    chart.arrow1 = R;
                    chart.block2a = G;
                    chart.block2b = B;
                    chart.arrow2 = G;
                }
            }
        }

        void Lightning_Control()
        {
            lightning.count++;
            if (lightning.count >= lightning.delay)
            {
                lightning.count = 0;
                lightning.frame++;
                if (lightning.frame >= 4)
                {
                    lightning.frame = 0;
                }
            }
        }

        void Frame_Glow()
        {
            frame_count++;
            if (frame_count >= frame_delay)
            {
                frame_count = 0;
                frame_frame++;
                if (frame_frame >= 32)
                {
                    frame_frame = 0;
                }
            }
        }

        void Goal_Frame_Pulse()
        {
            if (pulse_increasing)
            {
                pulse_fade += pulse_speed;
                if (pulse_fade >= 255)
                {
                    pulse_fade = 255;
                    pulse_increasing = false;
                }
            }
            else
            {
                pulse_fade -= pulse_speed;
                if (pulse_fade <= 0)
                {
                    pulse_fade = 0;
                    pulse_increasing = true;
                }
            }
        }

        void Conveyor_Control()
        {
            int dothis = 0;

            if (next1.block >= 0 && block[next1.block].v.X > next1.v.X)
            {
                block[next1.block].v.X -= 2;
                dothis = 1;
            }
            if (next2.block >= 0 && block[next2.block].v.X > next2.v.X)
            {
                block[next2.block].v.X -= 2;
                dothis = 1;
            }
            if (next3.block >= 0 && block[next3.block].v.X > next3.v.X)
            {
                block[next3.block].v.X -= 2;
                dothis = 1;
            }

            // The conveyor refills from the back. Blocks move forward one slot per frame, and each
            // one slides left 2 pixels a frame to reach its slot.
            if (next3.block == -1)
            {
                next3.block = newblock(Z);
                if (next3.block >= 0)
                {
                    block[next3.block].v.X = next3.v.X;
                    block[next3.block].v.Y = next3.v.Y;
                }
            }

            if (next3.block >= 0 && next2.block == -1)
            {
                next2.block = next3.block;
                next3.block = -1;
            }
            if (next2.block >= 0 && next1.block == -1)
            {
                next1.block = next2.block;
                next2.block = -1;
            }

            if (dothis == 1)
            {
                conveyor.frame++;
                if (conveyor.frame > 3)
                {
                    conveyor.frame = 0;
                }
            }
        }

        void Falling_Blocks()
        {
            for (int i = 0; i <= max_blocks - 1; i++)
            {
                if (block[i].status == 1 && block[i].dir == DOWN)
                {
                    block[i].v.Y += gravity;
                    // The block lands once its pixel Y reaches the top of its target row. Until
                    // then num has no entry for it, so matching and color changes skip it.
                    if ((int)block[i].v.Y >= puzzle_y + block[i].gy * tilesize_y)
                    {
                        block[i].dir = NONE;
                        grid[block[i].gy, block[i].gx] = color2char(block[i].color);
                        num[block[i].gy, block[i].gx] = i;
                        // Clearing is_checked lets Color_Change apply this block's mixing to its
                        // neighbours on the next pass.
                        block[i].is_checked = false;

                        // The hit sound plays only if the block lands on something. It stays
                        // silent if the block is about to fall again.
                        if (grid[block[i].gy + 1, block[i].gx] != '.')
                        {
                            sound_hit = true;
                        }
                    }
                }

                // A settled block with empty space below starts falling, unless it is being held
                // by the crane or waiting on the conveyor. Its grid cell is taken at once so
                // nothing else moves into it.
                if (block[i].status == 1 && block[i].dir == NONE && grid[block[i].gy + 1, block[i].gx] == '.' && i != grabber.block
                    && i != next1.block && i != next2.block && i != next3.block)
                {
                    block[i].dir = DOWN;
                    grid[block[i].gy, block[i].gx] = '.';
                    num[block[i].gy, block[i].gx] = -1;
                    block[i].gy++;
                    grid[block[i].gy, block[i].gx] = color2char(block[i].color);
                }
            }
        }

        void Color_Change()
        {
            for (int i = 0; i <= max_blocks - 1; i++)
            {
                int gy = block[i].gy;
                int gx = block[i].gx;

                // Each block mixes with its neighbours once per landing. Only the cell below and
                // the left and right cells are checked, never the cell above.
                if (block[i].status == 1 && block[i].is_checked == false && block[i].dir == NONE)
                {
                    block[i].is_checked = true;

                    if (block[i].color == R)
                    {
                        if (grid[gy + 1, gx] == 'B') changecolor(gy + 1, gx, P);
                        if (grid[gy + 1, gx] == 'Y') changecolor(gy + 1, gx, O);
                        if (grid[gy, gx - 1] == 'B') changecolor(gy, gx - 1, P);
                        if (grid[gy, gx - 1] == 'Y') changecolor(gy, gx - 1, O);
                        if (grid[gy, gx + 1] == 'B') changecolor(gy, gx + 1, P);
                        if (grid[gy, gx + 1] == 'Y') changecolor(gy, gx + 1, O);
                    }
                    else if (block[i].color == O)
                    {
                        if (grid[gy + 1, gx] == 'P') changecolor(gy + 1, gx, R);
                        if (grid[gy + 1, gx] == 'G') changecolor(gy + 1, gx, Y);
                        if (grid[gy, gx - 1] == 'P') changecolor(gy, gx - 1, R);
                        if (grid[gy, gx - 1] == 'G') changecolor(gy, gx - 1, Y);
                        if (grid[gy, gx + 1] == 'P') changecolor(gy, gx + 1, R);
                        if (grid[gy, gx + 1] == 'G') changecolor(gy, gx + 1, Y);
                    }
                    else if (block[i].color == Y)
                    {
                        if (grid[gy + 1, gx] == 'R') changecolor(gy + 1, gx, O);
                        if (grid[gy + 1, gx] == 'B') changecolor(gy + 1, gx, G);
                        if (grid[gy, gx - 1] == 'R') changecolor(gy, gx - 1, O);
                        if (grid[gy, gx - 1] == 'B') changecolor(gy, gx - 1, G);
                        if (grid[gy, gx + 1] == 'R') changecolor(gy, gx + 1, O);
                        if (grid[gy, gx + 1] == 'B') changecolor(gy, gx + 1, G);
                    }
                    else if (block[i].color == G)
                    {
                        if (grid[gy + 1, gx] == 'O') changecolor(gy + 1, gx, Y);
                        if (grid[gy + 1, gx] == 'P') changecolor(gy + 1, gx, B);
                        if (grid[gy, gx - 1] == 'O') changecolor(gy, gx - 1, Y);
                        if (grid[gy, gx - 1] == 'P') changecolor(gy, gx - 1, B);
                        if (grid[gy, gx + 1] == 'O') changecolor(gy, gx + 1, Y);
                        if (grid[gy, gx + 1] == 'P') changecolor(gy, gx + 1, B);
                    }
                    else if (block[i].color == B)
                    {
                        if (grid[gy + 1, gx] == 'R') changecolor(gy + 1, gx, P);
                        if (grid[gy + 1, gx] == 'Y') changecolor(gy + 1, gx, G);
                        if (grid[gy, gx - 1] == 'R') changecolor(gy, gx - 1, P);
                        if (grid[gy, gx - 1] == 'Y') changecolor(gy, gx - 1, G);
                        if (grid[gy, gx + 1] == 'R') changecolor(gy, gx + 1, P);
                        if (grid[gy, gx + 1] == 'Y') changecolor(gy, gx + 1, G);
                    }
                    else if (block[i].color == P)
                    {
                        if (grid[gy + 1, gx] == 'O') changecolor(gy + 1, gx, R);
                        if (grid[gy + 1, gx] == 'G') changecolor(gy + 1, gx, B);
                        if (grid[gy, gx - 1] == 'O') changecolor(gy, gx - 1, R);
                        if (grid[gy, gx - 1] == 'G') changecolor(gy, gx - 1, B);
                        if (grid[gy, gx + 1] == 'O') changecolor(gy, gx + 1, R);
                        if (grid[gy, gx + 1] == 'G') changecolor(gy, gx + 1, B);
                    }
                }
            }
        }

        void Destroy_Blocks()
        {
            for (int iy = 1; iy <= tiles_y - 2; iy++)
            {
                for (int ix = 1; ix <= tiles_x - 2; ix++)
                {
                    // A horizontal run of three settled, unchanging, basic-color blocks is marked
                    // -2, which seeds the flood fill below.
                    if (num[iy, ix] >= 0 && num[iy, ix - 1] >= 0 && num[iy, ix + 1] >= 0 && iscolor(grid[iy, ix]) && grid[iy, ix - 1] == grid[iy, ix] && grid[iy, ix + 1] == grid[iy, ix] &&
                        block[num[iy, ix - 1]].dir == NONE && block[num[iy, ix]].dir == NONE && block[num[iy, ix + 1]].dir == NONE &&
                        block[num[iy, ix - 1]].change == 0 && block[num[iy, ix]].change == 0 && block[num[iy, ix + 1]].change == 0)
                    {
                        block[num[iy, ix - 1]].change = -2;
                        block[num[iy, ix]].change = -2;
                        block[num[iy, ix + 1]].change = -2;
                        sound_destroy = true;
                        color_flasher(block[num[iy, ix]]);
                    }


                    if (num[iy, ix] >= 0 && num[iy - 1, ix] >= 0 && num[iy + 1, ix] >= 0 && iscolor(grid[iy, ix]) && grid[iy - 1, ix] == grid[iy, ix] && grid[iy + 1, ix] == grid[iy, ix] &&
                        block[num[iy - 1, ix]].dir == NONE && block[num[iy, ix]].dir == NONE && block[num[iy + 1, ix]].dir == NONE &&
                        block[num[iy - 1, ix]].change == 0 && block[num[iy, ix]].change == 0 && block[num[iy + 1, ix]].change == 0)
                    {
                        block[num[iy - 1, ix]].change = -2;
                        block[num[iy, ix]].change = -2;
                        block[num[iy + 1, ix]].change = -2;
                        sound_destroy = true;
                        color_flasher(block[num[iy, ix]]);
                    }

                    if (num[iy, ix] >= 0)
                    {
                        // A settled bomb is destroyed along with its four orthogonal neighbours.
                        // Blocks already in a positive or negative change are left out, because
                        // change <= 0 is required.
                        if (grid[iy, ix] == 'K' && block[num[iy, ix]].dir == NONE && block[num[iy, ix]].change == 0)
                        {
                            block[num[iy, ix]].change = -1;

                            particle_smoke(Convert.ToInt16(block[num[iy, ix]].v.X + (tilesize_x / 2)), Convert.ToInt16(block[num[iy, ix]].v.Y + (tilesize_y / 2)));

                            if (num[iy, ix - 1] > -1)
                                if (block[num[iy, ix - 1]].dir == NONE && block[num[iy, ix - 1]].change <= 0)
                                    block[num[iy, ix - 1]].change = -1;

                            if (num[iy, ix + 1] >= 0)
                                if (block[num[iy, ix + 1]].dir == NONE && block[num[iy, ix + 1]].change <= 0)
                                    block[num[iy, ix + 1]].change = -1;

                            if (num[iy + 1, ix] >= 0)
                                if (block[num[iy + 1, ix]].dir == NONE && block[num[iy + 1, ix]].change <= 0)
                                    block[num[iy + 1, ix]].change = -1;

                            if (num[iy - 1, ix] >= 0)
                                if (block[num[iy - 1, ix]].dir == NONE && block[num[iy - 1, ix]].change <= 0)
                                    block[num[iy - 1, ix]].change = -1;

                            sound_destroy = true;
                        }

                        if (grid[iy, ix] == 'Q' && block[num[iy, ix]].dir == NONE && block[num[iy, ix]].change == 0)
                        {
                            // A rainbow block rerolls itself and its left, right and lower
                            // neighbours over 0 to 6, so the result can include M.
                            block[num[iy, ix]].color = changecolor(iy, ix, rnd.Next(0, 7));

                            if (isblock(grid[iy, ix - 1]))
                                changecolor(iy, ix - 1, rnd.Next(0, 7));

                            if (isblock(grid[iy, ix + 1]))
                                changecolor(iy, ix + 1, rnd.Next(0, 7));

                            if (isblock(grid[iy + 1, ix]))
                                changecolor(iy + 1, ix, rnd.Next(0, 7));

                            particle_effect[free_particle()].create(color2sprite(block[num[iy, ix]].color), 150, Convert.ToInt16(block[num[iy, ix]].v.X + (tilesize_x / 2)), Convert.ToInt16(block[num[iy, ix]].v.Y + (tilesize_y / 2)), screen_width, screen_height, 0, 360, 4, 3, -0.01, 255, -1, 0);
                            particle_effect[free_particle()].create(particle_white, 75, Convert.ToInt16(block[num[iy, ix]].v.X + (tilesize_x / 2)), Convert.ToInt16(block[num[iy, ix]].v.Y + (tilesize_y / 2)), screen_width, screen_height, 0, 360, 3, 3, -0.01, 255, -1, 0);
                        }
                    }
                }
            }

            for (int i = 0; i <= max_blocks - 1; i++)
            {
                block[i].destroy_checked = false;
            }

            // This flood fill spreads -2 to same-colored settled neighbours until nothing changes.
            // Each block it visits becomes -1, which means destroy. destroy_checked stops a block
            // from being visited twice.
            int recursion_on = 1;

            while (recursion_on == 1)
            {
                recursion_on = 0;

                for (int iy = 1; iy <= tiles_y - 2; iy++)
                {
                    for (int ix = 1; ix <= tiles_x - 2; ix++)
                    {
                        if (num[iy, ix] >= 0)
                        {
                            if (block[num[iy, ix]].change == -2)
                            {
                                recursion_on = 1;

                                block[num[iy, ix]].change = -1;
                                block[num[iy, ix]].destroy_checked = true;

                                if (num[iy, ix - 1] >= 0)
                                    if (block[num[iy, ix - 1]].color == block[num[iy, ix]].color && block[num[iy, ix - 1]].change <= 0 && block[num[iy, ix - 1]].change >= -1 && block[num[iy, ix - 1]].dir == NONE && block[num[iy, ix - 1]].destroy_checked == false)
                                        block[num[iy, ix - 1]].change = -2;

                                if (num[iy, ix + 1] >= 0)
                                    if (block[num[iy, ix + 1]].color == block[num[iy, ix]].color && block[num[iy, ix + 1]].change <= 0 && block[num[iy, ix + 1]].change >= -1 && block[num[iy, ix + 1]].dir == NONE && block[num[iy, ix + 1]].destroy_checked == false)
                                        block[num[iy, ix + 1]].change = -2;

                                if (num[iy - 1, ix] >= 0)
                                    if (block[num[iy - 1, ix]].color == block[num[iy, ix]].color && block[num[iy - 1, ix]].change <= 0 && block[num[iy - 1, ix]].change >= -1 && block[num[iy - 1, ix]].dir == NONE && block[num[iy - 1, ix]].destroy_checked == false)
                                        block[num[iy - 1, ix]].change = -2;

                                if (num[iy + 1, ix] >= 0)
                                    if (block[num[iy + 1, ix]].color == block[num[iy, ix]].color && block[num[iy + 1, ix]].change <= 0 && block[num[iy + 1, ix]].change >= -1 && block[num[iy + 1, ix]].dir == NONE && block[num[iy + 1, ix]].destroy_checked == false)
                                        block[num[iy + 1, ix]].change = -2;
                            }
                        }
                    }
                }
            }
        }

        void color_flasher(Block b)
        {
            color_flash.reset();
            color_flash.init(128, 0, 10);

            if (b.color == R)
                color_flash_sprite = solid_red;
            if (b.color == O)
                color_flash_sprite = solid_orange;
            if (b.color == Y)
                color_flash_sprite = solid_yellow;
            if (b.color == G)
                color_flash_sprite = solid_green;
            if (b.color == B)
                color_flash_sprite = solid_blue;
            if (b.color == P)
                color_flash_sprite = solid_purple;
        }

        void Block_Animations()
        {
            for (int i = 0; i <= max_blocks - 1; i++)
            {
                if (block[i].status == 1)
                {
                    if (block[i].change != 0)
                    {
                        block[i].count++;
                    }

                    if (block[i].change == 0)
                    {
                        if (block[i].color < M) //regular blocks
                        {
                            if (block[i].frame == 0)
                            {
                                if (rnd.Next(0, 150) == 0)
                                {
                                    block[i].frame = 1;
                                }
                            }
                            else
                            {
                                if (rnd.Next(0, 15) == 0)
                                {
                                    block[i].frame = 0;
                                }
                            }
                        }
                        else if (block[i].color == M) //multicolor
                        {
                            block[i].frame = 0;
                        }
                        else if (block[i].color == Q) //rainbow
                        {
                            if (rnd.Next(10) == 0)
                                block[i].frame = rnd.Next(0, 6);

                            block[i].glowcount++;
                            if (block[i].glowcount >= block[i].glowdelay)
                            {
                                block[i].glowcount = 0;
                                block[i].colorframe++;
                                // The rainbow color cycles through 24 frames.
                                if (block[i].colorframe > 23)
                                {
                                    block[i].colorframe = 0;
                                }
                            }
                        }
                    }
                    else if (block[i].change == 1 && block[i].count >= block[i].delay) //positive change
                    {
                        block[i].count = 0;

                        if (block[i].frame == 0 || block[i].frame == 1)
                        {
                            block[i].frame = 2;
                        }
                        else if (block[i].frame >= 2 && block[i].frame <= 4)
                        {
                            block[i].frame++;
                        }
                        else if (block[i].frame == 5)
                        {
                            block[i].frame = 1;
                            block[i].change = 0;
                        }
                    }
                    else if (block[i].change == 2 && block[i].count >= block[i].delay) //negative change
                    {
                        block[i].count = 0;

                        if (block[i].frame == 0 || block[i].frame == 1)
                        {
                            block[i].frame = 6;
                        }
                        else if (block[i].frame >= 6 && block[i].frame <= 8)
                        {
                            block[i].frame++;
                        }
                        else if (block[i].frame == 9)
                        {
                            block[i].frame = 1;
                            block[i].change = 0;
                        }
                    }
                    else if (block[i].change == -1 && block[i].count >= block[i].delay) //destroy
                    {
                        block[i].count = 0;

                        if (block[i].color < K) //regular and multicolor blocks
                        {
                            block[i].frame = 1;

                            // The destroy animation shrinks the block by 10 pixels a tick. The
                            // 40-pixel block is gone after 4 ticks, and then height goes back to
                            // 40 so the slot can be reused.
                            block[i].height -= 10;

                            if (block[i].height <= 0)
                            {
                                block[i].status = 0;
                                block[i].change = 0;
                                block[i].frame = 0;
                                block[i].dir = NONE;
                                block[i].goal_block = 0;
                                grid[block[i].gy, block[i].gx] = '.';
                                num[block[i].gy, block[i].gx] = -1;
                                block[i].height = 40;
                            }
                        }
                        else if (block[i].color == K) //bomb
                        {
                            if (block[i].frame < 5)
                            {
                                block[i].frame = 5;
                            }
                            else if (block[i].frame < 8)
                            {
                                block[i].frame++;
                            }
                            else if (block[i].frame == 8)
                            {
                                block[i].status = 0;
                                block[i].change = 0;
                                block[i].frame = 0;
                                block[i].dir = NONE;
                                // A bomb leaves goal_block at -1, not 0. That still takes it out
                                // of the win and counter checks, which look only for 1.
                                block[i].goal_block = -1;
                                grid[block[i].gy, block[i].gx] = '.';
                                num[block[i].gy, block[i].gx] = -1;
                            }
                        }
                    }
                }
            }
        }

        void big_block_animation()
        {
            if (big_purple.frame == 0)
            {
                if (rnd.Next(0, 40) == 0)
                {
                    big_purple.frame = 1;
                }
            }
            else
            {
                if (rnd.Next(0, 30) == 0)
                {
                    big_purple.frame = 0;
                }
            }
        }

        void Timer_Control(GameTime game_time)
        {
            current_time = game_time.TotalGameTime;

            // Only whole-second changes count, so the timer drops by at most one per second
            // however many frames run in that second.
            if (timer.last != current_time.Seconds)
            {
                // The second still advances while the options overlay or the Guide is open, but no
                // time is taken off the player.
                if (!display_options && !Guide.IsVisible)
                {
                    // A smaller stored second than the current one can only mean the minute rolled
                    // over, because game time never runs backwards.
                    if (timer.last > current_time.Seconds)
                    { // minute changed
                        // Seconds wraps from 59 to 0 each minute; subtracting 60 puts
                        // last back one minute so the seconds comparison keeps working. Example:
                        // last 59, now 0, last becomes -1.
                        timer.last -= 60;
                    }

                    timer.time--;
                }

                timer.last = current_time.Seconds;
            }
        }

        void Check_Win()
        {
            if (Game_Active)
            {
                // The game is won once no live block is still marked as a goal block. Goal blocks
                // lose that mark when their destroy animation finishes.
                game_won = true;

                for (int i = 0; i <= max_blocks - 1; i++)
                {
                    if (block[i].goal_block == 1 && block[i].status == 1)
                        game_won = false;
                }

                if (game_won == true)
                {
                    Game_Active = false;
                    sound_win = true;

                    if (cue_bg != null)
                        if (cue_bg.IsPlaying)
                            cue_bg.Stop(AudioStopOptions.Immediate);
                }
                else
                {
                    game_lost = true;

                    // The loss scan starts at row 1, so the open row 0 the crane works in never
                    // counts as free space.
                    for (int iy = 1; iy <= tiles_y - 1; iy++)
                    {
                        for (int ix = 0; ix <= 7; ix++)
                        {
                            if (grid[iy, ix] == '.')
                                game_lost = false;
                        }
                    }
                    // Any block still falling or still animating a change means the board can
                    // still open up, so no loss is declared while that is going on.
                    for (int i = 0; i <= max_blocks - 1; i++)
                    {
                        if (block[i].dir != NONE || block[i].change != 0)
                            game_lost = false;
                    }

                    // When the timer is on, running out of time forces a loss even if the well
                    // still has space. It still has to pass the two-frame check below.
                    if (option_timer)
                        if (timer.time <= 0)
                            game_lost = true;

                    // A loss needs two checks in a row. The first detection only arms
                    // game_check_lost, so a board that is full for only one frame, for example
                    // while a clear is about to start, does not end the game.
                    if (game_lost)
                    {
                        if (!game_check_lost)
                        {
                            game_check_lost = true;
                            game_lost = false;
                        }
                        else if (game_check_lost)
                        {
                            Game_Active = false;
                            sound_lose = true;

                            if (cue_bg != null)
                                if (cue_bg.IsPlaying)
                                    cue_bg.Stop(AudioStopOptions.Immediate);
                        }
                    }
                    else
                        game_check_lost = false;
                }
            }
        }

        void Sound_Control()
        {
            int newsound;

            if (sound_blockhead == true)
            {
                sound_blockhead = false;

                if (option_sound)
                {
                    newsound = rnd.Next(1, 5);

                    if (newsound == 1)
                        soundBank.PlayCue("blockhead1a");
                    else if (newsound == 2)
                        soundBank.PlayCue("blockhead2a");
                    else if (newsound == 3)
                        soundBank.PlayCue("blockhead3a");
                    else if (newsound == 4)
                        soundBank.PlayCue("blockhead4a");
                    else
                        soundBank.PlayCue("blockhead1a");
                }
            }

            if (sound_new == true)
            {
                sound_new = false;

                if (option_sound)
                    soundBank.PlayCue("Gong");
            }

            if (sound_hit == true)
            {
                sound_hit = false;

                if (option_sound)
                {
                    newsound = rnd.Next(1, 22);

                    if (newsound == 1)
                        soundBank.PlayCue("pop1");
                    else if (newsound == 2)
                        soundBank.PlayCue("pop2");
                    else if (newsound == 3)
                        soundBank.PlayCue("pop3");
                    else if (newsound == 4)
                        soundBank.PlayCue("pop4");
                    else if (newsound == 5)
                        soundBank.PlayCue("pop5");
                    else if (newsound == 6)
                        soundBank.PlayCue("pop6");
                    else if (newsound == 7)
                        soundBank.PlayCue("pop7");
                    else if (newsound == 8)
                        soundBank.PlayCue("pop8");
                    else if (newsound == 9)
                        soundBank.PlayCue("pop9");
                    else if (newsound == 10)
                        soundBank.PlayCue("pop10");
                    else if (newsound == 11)
                        soundBank.PlayCue("pop11");
                    else if (newsound == 12)
                        soundBank.PlayCue("pop12");
                    else if (newsound == 13)
                        soundBank.PlayCue("pop13");
                    else if (newsound == 14)
                        soundBank.PlayCue("pop14");
                    else if (newsound == 15)
                        soundBank.PlayCue("pop15");
                    else if (newsound == 16)
                        soundBank.PlayCue("pop16");
                    else if (newsound == 17)
                        soundBank.PlayCue("pop17");
                    else if (newsound == 18)
                        soundBank.PlayCue("pop18");
                    else if (newsound == 19)
                        soundBank.PlayCue("pop19");
                    else if (newsound == 20)
                        soundBank.PlayCue("pop20");
                    else if (newsound == 21)
                        soundBank.PlayCue("pop21");
                    else
                        soundBank.PlayCue("pop1");
                }
            }

            if (sound_destroy == true)
            {
                sound_destroy = false;

                if (option_sound)
                {
                    newsound = rnd.Next(1, 15);

                    if (newsound == 1)
                        soundBank.PlayCue("wah1");
                    else if (newsound == 2)
                        soundBank.PlayCue("wah2");
                    else if (newsound == 3)
                        soundBank.PlayCue("wah3");
                    else if (newsound == 4)
                        soundBank.PlayCue("wah4");
                    else if (newsound == 5)
                        soundBank.PlayCue("wah5");
                    else if (newsound == 6)
                        soundBank.PlayCue("wah6");
                    else if (newsound == 7)
                        soundBank.PlayCue("wah7");
                    else if (newsound == 8)
                        soundBank.PlayCue("wah8");
                    else if (newsound == 9)
                        soundBank.PlayCue("wah9");
                    else if (newsound == 10)
                        soundBank.PlayCue("wah10");
                    else if (newsound == 11)
                        soundBank.PlayCue("wah11");
                    else if (newsound == 12)
                        soundBank.PlayCue("wah12");
                    else if (newsound == 13)
                        soundBank.PlayCue("wah13");
                    else if (newsound == 14)
                        soundBank.PlayCue("wah14");
                    else
                        soundBank.PlayCue("wah1");
                }
            }

            if (sound_win == true)
            {
                sound_win = false;

                if (option_sound)
                {
                    newsound = rnd.Next(1, 4);

                    if (newsound == 1)
                        soundBank.PlayCue("youwin1b");
                    else if (newsound == 2)
                        soundBank.PlayCue("youwin2a");
                    else if (newsound == 3)
                        soundBank.PlayCue("youwin3a");
                    else
                        soundBank.PlayCue("youwin1b");
                }
            }

            if (sound_lose == true)
            {
                sound_lose = false;

                if (option_sound)
                {
                    newsound = rnd.Next(1, 4);

                    if (newsound == 1)
                        soundBank.PlayCue("youlose2a");
                    else if (newsound == 2)
                        soundBank.PlayCue("youlose3a");
                    else if (newsound == 3)
                        soundBank.PlayCue("youlose5a");
                    else
                        soundBank.PlayCue("youlose2a");
                }
            }

            if (sound_click == true)
            {
                sound_click = false;

                if (option_sound)
                {
                    newsound = rnd.Next(1, 11);

                    if (newsound == 1)
                        soundBank.PlayCue("clok1");
                    else if (newsound == 2)
                        soundBank.PlayCue("clok2");
                    else if (newsound == 3)
                        soundBank.PlayCue("clok3");
                    else if (newsound == 4)
                        soundBank.PlayCue("clok4");
                    else if (newsound == 5)
                        soundBank.PlayCue("clok5");
                    else if (newsound == 6)
                        soundBank.PlayCue("clok6");
                    else if (newsound == 7)
                        soundBank.PlayCue("clok7");
                    else if (newsound == 8)
                        soundBank.PlayCue("clok8");
                    else if (newsound == 9)
                        soundBank.PlayCue("clok9");
                    else if (newsound == 10)
                        soundBank.PlayCue("clok10");
                    else
                        soundBank.PlayCue("clok1");
                }
            }

            if (sound_thunder == true)
            {
                sound_thunder = false;

                if (option_sound)
                {
                    soundBank.PlayCue("thunder1");
                }
            }

            if (sound_p == true)
            {
                sound_p = false;

                if (option_sound)
                {
                    newsound = rnd.Next(1, 11);

                    if (newsound == 1)
                        soundBank.PlayCue("p1");
                    else if (newsound == 2)
                        soundBank.PlayCue("p2");
                    else if (newsound == 3)
                        soundBank.PlayCue("p3");
                    else if (newsound == 4)
                        soundBank.PlayCue("p4");
                    else if (newsound == 5)
                        soundBank.PlayCue("p5");
                    else if (newsound == 6)
                        soundBank.PlayCue("p6");
                    else if (newsound == 7)
                        soundBank.PlayCue("p7");
                    else if (newsound == 8)
                        soundBank.PlayCue("p8");
                    else if (newsound == 9)
                        soundBank.PlayCue("p9");
                    else if (newsound == 10)
                        soundBank.PlayCue("p10");
                    else
                        soundBank.PlayCue("p1");
                }
            }
        }

        int newblock(int color)
        {
            int i = 0;

            // This is a linear scan for the first free slot. The break stops at max_blocks, so a
            // full pool returns -1 and every caller has to check for a negative result.
            while (block[i].status == 1)
            {
                i++;

                if (i >= max_blocks) break;
            }

            if (i < max_blocks)
            {
                block[i].status = 1;

                // Z means pick a random kind. About 3% of draws come up Q. Otherwise the K chance
                // is (11 - difficulty)%, and after that the M chance is (2 * difficulty)%.
                // Example: at difficulty 4, K is 7% and M is 8% of what is left.
                if (color == Z)
                {
                    if (rnd.Next(100) <= 2)
                    {
                        block[i].color = Q;
                    }

                    else if (rnd.Next(100) < (10 - option_difficulty) + 1)
                    {
                        block[i].color = K;
                    }

                    else if (rnd.Next(100) < option_difficulty * 2)
                    {
                        block[i].color = M;
                    }

                    else
                    {
                        block[i].color = rnd.Next(0, 6);
                    }
                }
                else
                {
                    block[i].color = color;
                }

                block[i].dir = NONE;
                block[i].frame = 0;
                block[i].colorframe = 0;
                // A new block starts as already checked, so Color_Change ignores it until a drop
                // clears the flag.
                block[i].is_checked = true;
                block[i].count = 0;
                block[i].delay = 1;
                block[i].change = 0;
                block[i].glowcount = 0;
                block[i].glowdelay = 3;
                block[i].goal_block = 0;
                // height is the visible height in pixels. The destroy animation shrinks it, and
                // Draw anchors the block to the bottom of its tile.
                block[i].height = tilesize_y;
                return i;
            }
            else
                return -1;
        }

        bool isblock(char ch)
        {
            if (ch == 'R')
                return true;
            if (ch == 'O')
                return true;
            if (ch == 'Y')
                return true;
            if (ch == 'G')
                return true;
            if (ch == 'B')
                return true;
            if (ch == 'P')
                return true;
            if (ch == 'M')
                return true;
            if (ch == 'K')
                return true;
            if (ch == 'Q')
                return true;
            return false;
        }

        bool iscolor(int color)
        {
            if (color == 'R')
                return true;
            if (color == 'O')
                return true;
            if (color == 'Y')
                return true;
            if (color == 'G')
                return true;
            if (color == 'B')
                return true;
            if (color == 'P')
                return true;
            return false;
        }

        int changecolor(int iy, int ix, int color)
        {
            int tempint;

            tempint = num[iy, ix];

            // A cell with no block index is left alone, and the requested color is returned
            // unchanged so callers can still use it.
            if (tempint >= 0)
            {

                // Colors form a ring R,O,Y,G,B,P numbered 0 to 5. A new color one step up, or a
                // wrap from 5 to 0, plays the positive change animation. Example: Y(2) becomes
                // G(3), or P(5) becomes R(0), which is 5 - 5.
                if (color == block[tempint].color + 1 || color == block[tempint].color - 5)
                {
                    block[tempint].change = 1;
                    block[tempint].frame = 2;
                }
                // One step down, or a wrap from 0 to 5, plays the negative change animation.
                // Example: R(0) becomes P(5), which is 0 + 5.
                if (color == block[tempint].color - 1 || color == block[tempint].color + 5)
                {
                    block[tempint].change = 2;
                    block[tempint].frame = 6;
                }

                grid[iy, ix] = color2char(color);
                block[tempint].color = color;

                // Colors two or more steps apart, and M, get neither change animation, so their
                // frame goes back to the resting face.
                if (block[tempint].frame > 1 || block[tempint].color == M)
                {
                    block[tempint].frame = 0;
                }

                return color;
            }

            return color;
        }

        char color2char(int color)
        {
            if (color == R)
                return 'R';
            if (color == O)
                return 'O';
            if (color == Y)
                return 'Y';
            if (color == G)
                return 'G';
            if (color == B)
                return 'B';
            if (color == P)
                return 'P';
            if (color == M)
                return 'M';
            if (color == K)
                return 'K';
            if (color == Q)
                return 'Q';
            if (color == Z)
                return 'Z';

            return 'E';
        }

        bool mouse_over(Vector2 v, Texture2D t)
        {
            MouseState tmp = Mouse.GetState();

            if (tmp.X >= v.X && tmp.X <= (v.X + t.Width) && tmp.Y >= v.Y && tmp.Y <= (v.Y + t.Height))
                return true;
            else
                return false;
        }

        Texture2D color2sprite(int c)
        {
            if (c == R)
                return particle_red;
            if (c == O)
                return particle_orange;
            if (c == Y)
                return particle_yellow;
            if (c == G)
                return particle_green;
            if (c == B)
                return particle_blue;
            if (c == P)
                return particle_purple;
            if (c == M)
                return particle_grey;
            if (c == K)
                return particle_black;
            return particle_white;
        }

        void fadeout()
        {
            fader.init(0, 255, 24f);
        }

        void fadein()
        {
            fader.init(255, 0, 24f);
        }

        void Mouse_Input(GameTime game_time)
        {
            MouseState mouse_last = mouse_current;
            mouse_current = Mouse.GetState();
            bool mouse_moved = mouse_current.X != mouse_last.X || mouse_current.Y != mouse_last.Y;

            if (GameState == MENU)
            {
                if (Game_Active)
                {
                    if (mouse_over(menu_resume.v, menu_resume_sprite) == true && menu_resume_expander.expand_running == false && mouse_moved == true)
                    {
                        menu_resume_expander.expand_begin(menu_resume_sprite);
                        menu_selection = 0;
                    }
                    else if (mouse_over(menu_resume.v, menu_resume_sprite) == false && menu_resume_expander.expand_running == true && menu_selection != 0)
                    {
                        menu_resume_expander.expand_end();
                        menu_resume_expander.deflate_begin(menu_resume_sprite);
                    }
                }

                if (mouse_over(menu_new.v, menu_new_sprite) == true && menu_new_expander.expand_running == false && mouse_moved == true)
                {
                    menu_new_expander.expand_begin(menu_new_sprite);
                    menu_selection = 1;
                }
                else if (mouse_over(menu_new.v, menu_new_sprite) == false && menu_new_expander.expand_running == true && menu_selection != 1)
                {
                    menu_new_expander.expand_end();
                    menu_new_expander.deflate_begin(menu_new_sprite);
                }

                if (mouse_over(menu_instruct.v, menu_instruct_sprite) == true && menu_instruct_expander.expand_running == false && mouse_moved == true)
                {
                    menu_instruct_expander.expand_begin(menu_instruct_sprite);
                    menu_selection = 2;
                }
                else if (mouse_over(menu_instruct.v, menu_instruct_sprite) == false && menu_instruct_expander.expand_running == true && menu_selection != 2)
                {
                    menu_instruct_expander.expand_end();
                    menu_instruct_expander.deflate_begin(menu_instruct_sprite);
                }

                if (mouse_over(menu_exit.v, menu_exit_sprite) == true && menu_exit_expander.expand_running == false && mouse_moved == true)
                {
                    menu_exit_expander.expand_begin(menu_exit_sprite);
                    menu_selection = 3;
                }
                else if (mouse_over(menu_exit.v, menu_exit_sprite) == false && menu_exit_expander.expand_running == true && menu_selection != 3)
                {
                    menu_exit_expander.expand_end();
                    menu_exit_expander.deflate_begin(menu_exit_sprite);
                }

                if (mouse_over(menu_credits.v, menu_credits_sprite) == true && menu_credits_expander.expand_running == false && mouse_moved == true)
                {
                    menu_credits_expander.expand_begin(menu_credits_sprite);
                    menu_selection = 4;
                }
                else if (mouse_over(menu_credits.v, menu_credits_sprite) == false && menu_credits_expander.expand_running == true && menu_selection != 4)
                {
                    menu_credits_expander.expand_end();
                    menu_credits_expander.deflate_begin(menu_credits_sprite);
                }
            }

            if (mouse_current.LeftButton == ButtonState.Pressed && mouse_left == false)
            {
                mouse_left = true;

                if (GameState == MENU)
                {
                    if (Game_Active == true)
                    {
                        if (mouse_over(menu_resume.v, menu_resume_sprite) == true)
                        {
                            if (cue_bg != null)
                                if (cue_bg.IsPaused)
                                {
                                    cue_bg.Resume();
                                }

                            fadeout();

                            if (Game_Active == true)
                            {
                                newgame = false;
                                newsong = false;
                            }

                            transition = GAME;

                            sound_click = true;
                        }
                    }

                    if (mouse_over(menu_new.v, menu_new_sprite) == true)
                    {
                        fadeout();

                        if (played_game) transition = GAME;
                        else transition = INSTRUCT1;

                        newgame = true;
                        newsong = true;
                        sound_click = true;
                        clicked_new = true;
                    }
                    else if (mouse_over(menu_instruct.v, menu_instruct_sprite) == true)
                    {
                        fadeout();
                        transition = INSTRUCT1;
                        sound_click = true;
                    }
                    else if (mouse_over(menu_exit.v, menu_exit_sprite) == true)
                    {
                        option_difficulty = option_difficulty_next;
                        option_timer = option_timer_next;
                        sound_click = true;
                        write_config();
                        if (Guide.IsTrialMode)
                            Guide.ShowMarketplace(PlayerIndex.One);
                        else
                            Exit();
                    }
                    else if (mouse_over(menu_credits.v, menu_credits_sprite) == true)
                    {
                        fadeout();
                        transition = CREDITS;
                        sound_click = true;
                    }
                }
                else if (GameState == INSTRUCT1)
                {
                    fadeout();
                    transition = INSTRUCT2;
                    sound_click = true;
                }
                else if (GameState == INSTRUCT2)
                {
                    fadeout();
                    if (!played_game && clicked_new)
                        transition = GAME;
                    else
                        transition = MENU;
                    sound_click = true;
                }
                else if (GameState == CREDITS)
                {
                    fadeout();
                    transition = MENU;
                    sound_click = true;
                }
                else if (GameState == GAME)
                {
                    if (mouse_over(box_newgame.v, box_newgame_sprite) == true)
                    {
                        New_Game(game_time);
                    }
                    else if (mouse_over(box_music.v, box_music_sprite) == true || mouse_over(box_music_onoff.v, box_off_sprite) == true)
                    {
                        if (option_music)
                            option_music = false;
                        else if (!option_music)
                            option_music = true;
                        sound_click = true;
                    }
                    else if (mouse_over(box_sound.v, box_sound_sprite) == true || mouse_over(box_sound_onoff.v, box_off_sprite) == true)
                    {
                        if (option_sound)
                            option_sound = false;
                        else if (!option_sound)
                            option_sound = true;
                        sound_click = true;
                    }
                    else if ((mouse_over(box_difficulty.v, box_difficulty_sprite) == true || mouse_over(box_numbers.v, box_10_sprite) == true) && !Guide.IsTrialMode)
                    {
                        option_difficulty_next++;

                        if (option_difficulty_next > 10) option_difficulty_next = 1;

                        sound_click = true;
                    }
                    else if ((mouse_over(box_height.v, box_height_sprite) == true || mouse_over(box_numbers2.v, box_10_sprite) == true) && !Guide.IsTrialMode)
                    {
                        option_height++;

                        if (option_height > 7) option_height = 1;

                        sound_click = true;
                    }
                    else if (mouse_over(box_timer.v, box_timer_sprite) == true || mouse_over(box_timer_onoff.v, box_off_sprite) == true)
                    {
                        if (option_timer_next)
                            option_timer_next = false;
                        else if (!option_timer_next)
                            option_timer_next = true;
                        sound_click = true;
                    }
                    else if (mouse_over(box_menu.v, box_menu_sprite) == true)
                    {
                        blockhead_bounce.bouncepop_init();

                        write_config();

                        fadeout();
                        transition = MENU;
                        title_screen_bg();
                        move_menu();

                        sound_click = true;
                    }
                }
            }

            if (mouse_current.LeftButton == ButtonState.Released)
            {
                mouse_left = false;
            }
        }

        void Keyboard_Input()
        {
            keyboard = Keyboard.GetState();

            if (keyboard.IsKeyDown(Keys.Escape) == true && key_esc == false)
            {
                key_esc = true;

                if (GameState == MENU)
                {
                    if (cue_bg != null)
                        if (cue_bg.IsPaused)
                        {
                            cue_bg.Resume();
                        }

                    fadeout();

                    if (Game_Active == true)
                    {
                        newgame = false;
                        newsong = false;
                    }

                    transition = GAME;
                }
                else if (GameState == GAME)
                {
                    if (cue_bg != null)
                        if (cue_bg.IsPlaying)
                        {
                            cue_bg.Pause();
                        }

                    fadeout();
                    transition = MENU;
                    move_menu();
                }
            }
            else if (keyboard.IsKeyDown(Keys.Escape) == false && key_esc == true)
                key_esc = false;

            if (keyboard.IsKeyDown(Keys.Space) == true && key_space == false)
            {
                key_space = true;

                if (GameState == GAME && Game_Active == true)
                {
                    // A drop is allowed only when the crane has stopped and the cell straight
                    // below its row is empty.
                    if (grabber.dir == NONE && grabber.block > -1 && grid[grabber.gy + 1, grabber.gx] == '.')
                    {
                        block[grabber.block].gx = grabber.gx;
                        block[grabber.block].gy = grabber.gy;
                        block[grabber.block].v.X = puzzle_x + block[grabber.block].gx * tilesize_x;
                        block[grabber.block].v.Y = puzzle_y + block[grabber.block].gy * tilesize_y;
                        grid[block[grabber.block].gy, block[grabber.block].gx] = color2char(block[grabber.block].color);
                        num[block[grabber.block].gy, block[grabber.block].gx] = grabber.block;
                        block[grabber.block].is_checked = false;
                        block[grabber.block].count = 0;
                        // -1 means the crane holds no block.
                        grabber.block = -1;

                        if (next1.block >= 0)
                        {
                            grabber.status = 0;
                        }
                    }
                }
            }
            else if (keyboard.IsKeyDown(Keys.Space) == false && key_space == true)
            {
                key_space = false;
            }

            if (keyboard.IsKeyDown(Keys.Left) == true && key_left == false)
            {
                key_left = true;

                if (GameState == GAME && Game_Active == true)
                {
                    grabber.wantmove = LEFT;
                }
            }
            else if (keyboard.IsKeyDown(Keys.Left) == false && key_left == true)
            {
                key_left = false;

                if (grabber.wantmove == LEFT)
                {
                    grabber.wantmove = NONE;
                }
            }

            if (keyboard.IsKeyDown(Keys.Right) == true && key_right == false)
            {
                key_right = true;

                if (GameState == GAME && Game_Active == true)
                {
                    grabber.wantmove = RIGHT;
                }
            }
            else if (keyboard.IsKeyDown(Keys.Right) == false && key_right == true)
            {
                key_right = false;

                if (grabber.wantmove == RIGHT)
                {
                    grabber.wantmove = NONE;
                }
            }

            if (keyboard.IsKeyDown(Keys.Up) == true && key_up == false)
            {
                key_up = true;

                if (GameState == GAME && Game_Active == true && cue_bg != null)
                {
                    if (cue_bg.IsPaused == false)
                    {
                        cue_bg.Pause();
                    }
                    else
                    {
                        cue_bg.Resume();
                    }
                    music_paused = cue_bg.IsPaused;
                }
            }
            else if (keyboard.IsKeyDown(Keys.Up) == false && key_up == true)
            {
                key_up = false;
            }

            if (keyboard.IsKeyDown(Keys.Down) == true && key_down == false)
            {
                key_down = true;

                if (GameState == GAME && Game_Active == true && grabber.dir == NONE && grabber.block > -1 && grid[grabber.gy + 1, grabber.gx] == '.')
                {
                    block[grabber.block].gx = grabber.gx;
                    block[grabber.block].gy = grabber.gy;
                    block[grabber.block].v.X = puzzle_x + block[grabber.block].gx * tilesize_x;
                    block[grabber.block].v.Y = puzzle_y + block[grabber.block].gy * tilesize_y;
                    grid[block[grabber.block].gy, block[grabber.block].gx] = color2char(block[grabber.block].color);
                    num[block[grabber.block].gy, block[grabber.block].gx] = grabber.block;
                    block[grabber.block].is_checked = false;
                    block[grabber.block].count = 0;
                    grabber.block = -1;

                    if (next1.block >= 0)
                    {
                        grabber.status = 0;
                    }
                }
            }
            else if (keyboard.IsKeyDown(Keys.Down) == false && key_down == true)
            {
                key_down = false;
            }
        }

        void Controller_Input()
        {
            // The most recent controller with any input becomes the active one. The loop goes from
            // index 3 down to 0, so on a tie the lowest index wins.
            GamePadState[] controllers = new GamePadState[4];

            controllers[0] = GamePad.GetState(PlayerIndex.One);
            controllers[1] = GamePad.GetState(PlayerIndex.Two);
            controllers[2] = GamePad.GetState(PlayerIndex.Three);
            controllers[3] = GamePad.GetState(PlayerIndex.Four);

            // use the last controller pressed
            for (int i = 3; i >= 0; i--)
            {
                if (controllers[i].IsConnected &&

                    (

                        controllers[i].Buttons.A == ButtonState.Pressed
                        || controllers[i].Buttons.X == ButtonState.Pressed
                        || controllers[i].Buttons.B == ButtonState.Pressed
                        || controllers[i].Buttons.Y == ButtonState.Pressed
                        || controllers[i].Buttons.LeftShoulder == ButtonState.Pressed
                        || controllers[i].Buttons.RightShoulder == ButtonState.Pressed
                        || controllers[i].DPad.Down == ButtonState.Pressed
                        || controllers[i].DPad.Up == ButtonState.Pressed
                        || controllers[i].DPad.Left == ButtonState.Pressed
                        || controllers[i].DPad.Right == ButtonState.Pressed
                        || Math.Abs(controllers[i].ThumbSticks.Left.X) > .25
                        || Math.Abs(controllers[i].ThumbSticks.Left.Y) > .25
                        || Math.Abs(controllers[i].ThumbSticks.Right.X) > .25
                        || Math.Abs(controllers[i].ThumbSticks.Right.Y) > .25
                        || controllers[i].Triggers.Right > .25
                        || controllers[i].Triggers.Left > .25
                        || controllers[i].Buttons.Start == ButtonState.Pressed
                        || controllers[i].Buttons.Back == ButtonState.Pressed

                    )
                )
                {
                    current_controller = i;
                }
            }

            controller1 = controllers[current_controller];

            //HORIZONTAL MOVEMENT

                if (controller1.ThumbSticks.Left.X < 0)
                {
                    if (GameState == GAME && Game_Active == true && !display_options)
                    {
                        grabber.wantmove = LEFT;
                    }
                }
                else if (controller1.ThumbSticks.Left.X > 0)
                {
                    if (GameState == GAME && Game_Active == true && !display_options)
                    {
                        grabber.wantmove = RIGHT;
                    }
                }
                else if (controller1.ThumbSticks.Left.X == 0 && !key_left && !key_right) // a held arrow key keeps its move
                {
                    if (GameState == GAME && Game_Active == true && !display_options)
                    {
                        grabber.wantmove = NONE;
                    }
                }

            //VERTICAL SHIFTING

            if (controller1.ThumbSticks.Left.Y > 0)
            {
                if (!left_stick1_up)
                {
                    left_stick1_up = true;
                    left_stick1_down = false;

                    if (GameState == MENU)
                    {
                        menu_selection--;
                        if (menu_selection < 0)
                            menu_selection = 4;
                        // Index 0 is Resume, and it is skipped when there is no game to resume.
                        if (menu_selection == 0 && !Game_Active)
                            menu_selection = 4;
                    }
                    else if (GameState == GAME && display_options)
                    {
                        options_selection--;
                        if (options_selection < 0)
                            options_selection = 6;
                    }
                }
            }
            else if (controller1.ThumbSticks.Left.Y < 0)
            {
                if (!left_stick1_down)
                {
                    left_stick1_down = true;
                    left_stick1_up = false;

                    if (GameState == MENU)
                    {
                        menu_selection++;
                        if (menu_selection > 4)
                            menu_selection = 0;
                        if (menu_selection == 0 && !Game_Active)
                            menu_selection = 1;
                    }
                    else if (GameState == GAME && display_options)
                    {
                        options_selection++;
                        if (options_selection > 6)
                            options_selection = 0;
                    }
                }
            }
            else if (controller1.ThumbSticks.Left.Y == 0)
            {
                if (left_stick1_down || left_stick1_up)
                {
                    left_stick1_down = false;
                    left_stick1_up = false;
                }
            }


            //BUTTON 1 - BACK BUTTON

            if (controller1.Buttons.Back == ButtonState.Pressed && button1_back == false)
            {
                button1_back = true;
            }
            if (controller1.Buttons.Back == ButtonState.Released && button1_back == true)
            {
                button1_back = false;
            }

            //BUTTON 2 - START

            if (controller1.Buttons.Start == ButtonState.Pressed && button1_start == false)
            {
                button1_start = true;

                if (GameState == MENU)
                {

                    if (cue_bg != null)
                        if (cue_bg.IsPaused)
                        {
                            cue_bg.Resume();
                        }

                    fadeout();

                    if (Game_Active == true)
                    {
                        newgame = false;
                        newsong = false;
                    }

                    transition = GAME;
                }
                else if (GameState == GAME)
                {
                    if (cue_bg != null)
                        if (cue_bg.IsPlaying)
                        {
                            cue_bg.Pause();
                        }

                    fadeout();

                    transition = MENU;

                    move_menu();
                }
            }
            if (controller1.Buttons.Start == ButtonState.Released && button1_start == true)
            {
                button1_start = false;
            }

            //BUTTON 3 - UP

            if (controller1.DPad.Up == ButtonState.Pressed && button1_up == false)
            {
                button1_up = true;

                if (GameState == MENU)
                {
                    menu_selection--;
                    if (menu_selection < 0)
                        menu_selection = 4;
                    if (menu_selection == 0 && !Game_Active)
                        menu_selection = 4;
                }
                else if (GameState == GAME && display_options)
                {
                    options_selection--;
                    // The d-pad wraps the options at 6 but the stick wraps at 7. Index 6 is Menu.
                    if (options_selection < 0)
                        options_selection = 6;
                }
            }
            if (controller1.DPad.Up == ButtonState.Released && button1_up == true)
            {
                button1_up = false;
            }

            //BUTTON 4 - DOWN

            if (controller1.DPad.Down == ButtonState.Pressed && button1_down == false)
            {
                button1_down = true;

                if (GameState == MENU)
                {
                    menu_selection++;
                    if (menu_selection > 4)
                        menu_selection = 0;
                    if (menu_selection == 0 && !Game_Active)
                        menu_selection = 1;
                }
                else if (GameState == GAME && Game_Active == true && !display_options)
                {
                    if (grabber.dir == NONE && grabber.block > -1 && grid[grabber.gy + 1, grabber.gx] == '.')
                    {
                        block[grabber.block].gx = grabber.gx;
                        block[grabber.block].gy = grabber.gy;
                        block[grabber.block].v.X = puzzle_x + block[grabber.block].gx * tilesize_x;
                        block[grabber.block].v.Y = puzzle_y + block[grabber.block].gy * tilesize_y;
                        grid[block[grabber.block].gy, block[grabber.block].gx] = color2char(block[grabber.block].color);
                        num[block[grabber.block].gy, block[grabber.block].gx] = grabber.block;
                        block[grabber.block].is_checked = false;
                        block[grabber.block].count = 0;
                        grabber.block = -1;

                        if (next1.block >= 0)
                        {
                            grabber.status = 0;
                        }
                    }
                }
                else if (GameState == GAME && display_options)
                {
                    options_selection++;
                    if (options_selection > 6)
                        options_selection = 0;
                }
            }
            if (controller1.DPad.Down == ButtonState.Released && button1_down == true)
            {
                button1_down = false;
            }

            //BUTTON 5 - BUTTON LEFT

            if (controller1.DPad.Left == ButtonState.Pressed)
            {
                if (button1_left == false)
                {
                    button1_left = true;

                    if (GameState == GAME && display_options)
                    {
                        if (options_selection == 1)
                        {
                            if (option_sound)
                            {
                                option_sound = false;
                                options_sound_expander.change_sprite(options_sound_off_sprite);
                            }
                            else
                            {
                                option_sound = true;
                                options_sound_expander.change_sprite(options_sound_on_sprite);
                            }
                            sound_click = true;
                        }
                        else if (options_selection == 2)
                        {
                            if (option_music)
                            {
                                option_music = false;
                                options_music_expander.change_sprite(options_music_off_sprite);
                            }
                            else
                            {
                                option_music = true;
                                options_music_expander.change_sprite(options_music_on_sprite);
                            }
                            sound_click = true;
                        }
                        else if (options_selection == 3 && !Guide.IsTrialMode)
                        {
                            if (option_difficulty_next > 1)
                            {
                                option_difficulty_next--;

                                if (option_difficulty_next == 1) options_difficulty_expander.change_sprite(options_difficulty_1_sprite);
                                if (option_difficulty_next == 2) options_difficulty_expander.change_sprite(options_difficulty_2_sprite);
                                if (option_difficulty_next == 3) options_difficulty_expander.change_sprite(options_difficulty_3_sprite);
                                if (option_difficulty_next == 4) options_difficulty_expander.change_sprite(options_difficulty_4_sprite);
                                if (option_difficulty_next == 5) options_difficulty_expander.change_sprite(options_difficulty_5_sprite);
                                if (option_difficulty_next == 6) options_difficulty_expander.change_sprite(options_difficulty_6_sprite);
                                if (option_difficulty_next == 7) options_difficulty_expander.change_sprite(options_difficulty_7_sprite);
                                if (option_difficulty_next == 8) options_difficulty_expander.change_sprite(options_difficulty_8_sprite);
                                if (option_difficulty_next == 9) options_difficulty_expander.change_sprite(options_difficulty_9_sprite);
                                if (option_difficulty_next == 10) options_difficulty_expander.change_sprite(options_difficulty_10_sprite);

                                sound_click = true;
                            }
                        }
                        else if (options_selection == 4 && !Guide.IsTrialMode)
                        {
                            if (option_height > 1)
                            {
                                option_height--;

                                sound_click = true;

                                if (option_height == 1) options_height_expander.change_sprite(options_height_1_sprite);
                                if (option_height == 2) options_height_expander.change_sprite(options_height_2_sprite);
                                if (option_height == 3) options_height_expander.change_sprite(options_height_3_sprite);
                                if (option_height == 4) options_height_expander.change_sprite(options_height_4_sprite);
                                if (option_height == 5) options_height_expander.change_sprite(options_height_5_sprite);
                                if (option_height == 6) options_height_expander.change_sprite(options_height_6_sprite);
                            }
                        }
                        else if (options_selection == 5)
                        {
                            if (option_timer_next)
                            {
                                option_timer_next = false;
                                options_timer_expander.change_sprite(options_timer_off_sprite);
                            }
                            else
                            {
                                option_timer_next = true;
                                options_timer_expander.change_sprite(options_timer_on_sprite);
                            }
                            sound_click = true;
                        }
                    }
                }

                if (GameState == GAME && Game_Active == true && !display_options)
                {
                    grabber.wantmove = LEFT;
                }
            }
            if (controller1.DPad.Left == ButtonState.Released && button1_left == true)
            {
                button1_left = false;

                if (grabber.wantmove == LEFT)
                {
                    grabber.wantmove = NONE;
                }
            }

            //BUTTON 5 - BUTTON RIGHT

            if (controller1.DPad.Right == ButtonState.Pressed)
            {
                if (button1_right == false)
                {
                    button1_right = true;

                    if (GameState == GAME && display_options)
                    {
                        if (options_selection == 1)
                        {
                            if (option_sound)
                            {
                                option_sound = false;
                                options_sound_expander.change_sprite(options_sound_off_sprite);
                            }
                            else
                            {
                                option_sound = true;
                                options_sound_expander.change_sprite(options_sound_on_sprite);
                            }
                            sound_click = true;
                        }
                        else if (options_selection == 2)
                        {
                            if (option_music)
                            {
                                option_music = false;
                                options_music_expander.change_sprite(options_music_off_sprite);
                            }
                            else
                            {
                                option_music = true;
                                options_music_expander.change_sprite(options_music_on_sprite);
                            }
                            sound_click = true;
                        }
                        else if (options_selection == 3 && !Guide.IsTrialMode)
                        {
                            if (option_difficulty_next < 10)
                            {
                                option_difficulty_next++;

                                if (option_difficulty_next == 1) options_difficulty_expander.change_sprite(options_difficulty_1_sprite);
                                if (option_difficulty_next == 2) options_difficulty_expander.change_sprite(options_difficulty_2_sprite);
                                if (option_difficulty_next == 3) options_difficulty_expander.change_sprite(options_difficulty_3_sprite);
                                if (option_difficulty_next == 4) options_difficulty_expander.change_sprite(options_difficulty_4_sprite);
                                if (option_difficulty_next == 5) options_difficulty_expander.change_sprite(options_difficulty_5_sprite);
                                if (option_difficulty_next == 6) options_difficulty_expander.change_sprite(options_difficulty_6_sprite);
                                if (option_difficulty_next == 7) options_difficulty_expander.change_sprite(options_difficulty_7_sprite);
                                if (option_difficulty_next == 8) options_difficulty_expander.change_sprite(options_difficulty_8_sprite);
                                if (option_difficulty_next == 9) options_difficulty_expander.change_sprite(options_difficulty_9_sprite);
                                if (option_difficulty_next == 10) options_difficulty_expander.change_sprite(options_difficulty_10_sprite);
                                
                                sound_click = true;
                            }
                        }
                        else if (options_selection == 4 && !Guide.IsTrialMode)
                        {
                            if (option_height < 7)
                            {
                                option_height++;

                                sound_click = true;

                                if (option_height == 2) options_height_expander.change_sprite(options_height_2_sprite);
                                if (option_height == 3) options_height_expander.change_sprite(options_height_3_sprite);
                                if (option_height == 4) options_height_expander.change_sprite(options_height_4_sprite);
                                if (option_height == 5) options_height_expander.change_sprite(options_height_5_sprite);
                                if (option_height == 6) options_height_expander.change_sprite(options_height_6_sprite);
                                if (option_height == 7) options_height_expander.change_sprite(options_height_7_sprite);
                            }
                        }
                        else if (options_selection == 5)
                        {
                            if (option_timer_next)
                            {
                                option_timer_next = false;
                                options_timer_expander.change_sprite(options_timer_off_sprite);
                            }
                            else
                            {
                                option_timer_next = true;
                                options_timer_expander.change_sprite(options_timer_on_sprite);
                            }
                            sound_click = true;
                        }
                    }
                }

                if (GameState == GAME && Game_Active == true && !display_options)
                {
                    grabber.wantmove = RIGHT;
                }
            }
            if (controller1.DPad.Right == ButtonState.Released && button1_right == true)
            {
                button1_right = false;

                if (grabber.wantmove == RIGHT)
                {
                    grabber.wantmove = NONE;
                }
            }

            //BUTTON 8 - BUTTON A

            if (controller1.Buttons.A == ButtonState.Pressed && button1_a == false)
            {
                button1_a = true;

                if (GameState == MENU)
                {
                    if (menu_selection == 0)
                    {
                        if (cue_bg != null)
                            if (cue_bg.IsPaused)
                            {
                                cue_bg.Resume();
                            }
                        fadeout();

                        if (Game_Active == true)
                        {
                            newgame = false;
                            newsong = false;
                        }

                        transition = GAME;

                        sound_click = true;
                    }

                    else if (menu_selection == 1)
                    {
                        fadeout();

                        if (played_game) transition = GAME;
                        else transition = INSTRUCT1;

                        newgame = true;
                        newsong = true;
                        sound_click = true;
                        clicked_new = true;
                    }
                    else if (menu_selection == 2)
                    {
                        fadeout();
                        transition = INSTRUCT1;
                        sound_click = true;
                    }
                    else if (menu_selection == 3)
                    {
                        option_difficulty = option_difficulty_next;
                        option_timer = option_timer_next;
                        sound_click = true;
                        write_config();

                        if (Guide.IsTrialMode)
                            switch (current_controller)
                            {
                                case 0:
                                    if (CanPlayerBuyGame(PlayerIndex.One))
                                        Guide.ShowMarketplace(PlayerIndex.One);
                                    else
                                        Exit();
                                    break;

                                case 1:
                                    if (CanPlayerBuyGame(PlayerIndex.Two))
                                        Guide.ShowMarketplace(PlayerIndex.Two);
                                    else
                                        Exit();
                                    break;

                                case 2:
                                    if (CanPlayerBuyGame(PlayerIndex.Three))
                                        Guide.ShowMarketplace(PlayerIndex.Three);
                                    else
                                        Exit();
                                    break;

                                case 3:
                                    if (CanPlayerBuyGame(PlayerIndex.Four))
                                        Guide.ShowMarketplace(PlayerIndex.Four);
                                    else
                                        Exit();
                                    break;
                            }
                        else
                        {
                            Exit();
                        }
                    }
                    else if (menu_selection == 4)
                    {
                        fadeout();
                        transition = CREDITS;
                        sound_click = true;
                    }
                }
                else if (GameState == INSTRUCT1)
                {
                    fadeout();
                    transition = INSTRUCT2;
                    sound_click = true;
                }
                else if (GameState == INSTRUCT2)
                {
                    fadeout();
                    if (!played_game && clicked_new)
                        transition = GAME;
                    else
                        transition = MENU;
                    sound_click = true;
                }
                else if (GameState == CREDITS)
                {
                    fadeout();
                    transition = MENU;
                    sound_click = true;
                }
                else if (GameState == GAME && Game_Active == true && !display_options)
                {
                    if (grabber.dir == NONE && grabber.block > -1 && grid[grabber.gy + 1, grabber.gx] == '.')
                    {
                        block[grabber.block].gx = grabber.gx;
                        block[grabber.block].gy = grabber.gy;
                        block[grabber.block].v.X = puzzle_x + block[grabber.block].gx * tilesize_x;
                        block[grabber.block].v.Y = puzzle_y + block[grabber.block].gy * tilesize_y;
                        grid[block[grabber.block].gy, block[grabber.block].gx] = color2char(block[grabber.block].color);
                        num[block[grabber.block].gy, block[grabber.block].gx] = grabber.block;
                        block[grabber.block].is_checked = false;
                        block[grabber.block].count = 0;
                        grabber.block = -1;

                        if (next1.block >= 0)
                        {
                            grabber.status = 0;
                        }
                    }
                }
                else if (GameState == GAME && !display_options && !Game_Active)
                {
                    fadeout();
                    transition = GAME;
                    newgame = true;
                    newsong = true;
                    sound_click = true;
                    clicked_new = true;
                }
                else if (GameState == GAME && display_options)
                {
                    if (options_selection == 0)
                    {
                        fadeout();
                        transition = GAME;
                        newgame = true;
                        newsong = true;
                        sound_click = true;
                        clicked_new = true;
                    }

                    if (options_selection == 1)
                    {
                        if (option_sound)
                        {
                            option_sound = false;
                            options_sound_expander.change_sprite(options_sound_off_sprite);
                        }
                        else
                        {
                            option_sound = true;
                            options_sound_expander.change_sprite(options_sound_on_sprite);
                        }
                        sound_click = true;
                    }
                    else if (options_selection == 2)
                    {
                        if (option_music)
                        {
                            option_music = false;
                            options_music_expander.change_sprite(options_music_off_sprite);
                        }
                        else
                        {
                            option_music = true;
                            options_music_expander.change_sprite(options_music_on_sprite);
                        }
                        sound_click = true;
                    }
                    else if (options_selection == 3 && !Guide.IsTrialMode)
                    {
                        option_difficulty_next++;
                        if (option_difficulty_next > 10) option_difficulty_next = 1;

                        if (option_difficulty_next == 1) options_difficulty_expander.change_sprite(options_difficulty_1_sprite);
                        if (option_difficulty_next == 2) options_difficulty_expander.change_sprite(options_difficulty_2_sprite);
                        if (option_difficulty_next == 3) options_difficulty_expander.change_sprite(options_difficulty_3_sprite);
                        if (option_difficulty_next == 4) options_difficulty_expander.change_sprite(options_difficulty_4_sprite);
                        if (option_difficulty_next == 5) options_difficulty_expander.change_sprite(options_difficulty_5_sprite);
                        if (option_difficulty_next == 6) options_difficulty_expander.change_sprite(options_difficulty_6_sprite);
                        if (option_difficulty_next == 7) options_difficulty_expander.change_sprite(options_difficulty_7_sprite);
                        if (option_difficulty_next == 8) options_difficulty_expander.change_sprite(options_difficulty_8_sprite);
                        if (option_difficulty_next == 9) options_difficulty_expander.change_sprite(options_difficulty_9_sprite);
                        if (option_difficulty_next == 10) options_difficulty_expander.change_sprite(options_difficulty_10_sprite);
                        
                        sound_click = true;
                    }
                    else if (options_selection == 4 && !Guide.IsTrialMode)
                    {
                        option_height++;
                        if (option_height > 7) option_height = 1;

                        if (option_height == 1) options_height_expander.change_sprite(options_height_1_sprite);
                        if (option_height == 2) options_height_expander.change_sprite(options_height_2_sprite);
                        if (option_height == 3) options_height_expander.change_sprite(options_height_3_sprite);
                        if (option_height == 4) options_height_expander.change_sprite(options_height_4_sprite);
                        if (option_height == 5) options_height_expander.change_sprite(options_height_5_sprite);
                        if (option_height == 6) options_height_expander.change_sprite(options_height_6_sprite);
                        if (option_height == 7) options_height_expander.change_sprite(options_height_7_sprite);
                        
                        sound_click = true;
                    }
                    else if (options_selection == 5)
                    {
                        if (option_timer_next)
                        {
                            option_timer_next = false;
                            options_timer_expander.change_sprite(options_timer_off_sprite);
                        }
                        else
                        {
                            option_timer_next = true;
                            options_timer_expander.change_sprite(options_timer_on_sprite);
                        }
                        sound_click = true;
                    }
                    else if (options_selection == 6)
                    {
                        blockhead_bounce.bouncepop_init();

                        write_config();

                        fadeout();
                        transition = MENU;
                        title_screen_bg();
                        move_menu();

                        sound_click = true;
                    }
                }
            }
            if (controller1.Buttons.A == ButtonState.Released && button1_a == true)
            {
                button1_a = false;
            }

            //BUTTON 9 - BUTTON B

            if (controller1.Buttons.B == ButtonState.Pressed && button1_b == false)
            {
                button1_b = true;

                if (GameState == MENU)
                {
                    if (cue_bg != null)
                        if (cue_bg.IsPaused)
                        {
                            cue_bg.Resume();
                        }

                    fadeout();

                    if (Game_Active == true)
                    {
                        newgame = false;
                        newsong = false;
                    }

                    transition = GAME;
                }
                else if (GameState == INSTRUCT1)
                {
                    fadeout();
                    transition = INSTRUCT2;
                    sound_click = true;
                }
                else if (GameState == INSTRUCT2)
                {
                    fadeout();
                    if (!played_game && clicked_new)
                        transition = GAME;
                    else
                        transition = MENU;
                    sound_click = true;
                }
                else if (GameState == CREDITS)
                {
                    fadeout();
                    transition = MENU;
                    sound_click = true;
                }
                else if (GameState == GAME && !display_options)
                {
                    if (cue_bg != null)
                        if (cue_bg.IsPlaying)
                        {
                            cue_bg.Pause();
                        }

                    fadeout();
                    transition = MENU;

                    move_menu();

                    menu_selection = 0;
                }
                else if (GameState == GAME && display_options)
                {
                    display_options = false;

                    options_fade.reset();
                    options_fade.init(192, 0, 24);
                }
            }
            if (controller1.Buttons.B == ButtonState.Released && button1_b == true)
            {
                button1_b = false;
            }

            //BUTTON 10 - BUTTON Y 

            if (controller1.Buttons.Y == ButtonState.Pressed && button1_y == false)
            {
                button1_y = true;

                if (GameState == GAME && !display_options)
                {
                    display_options = true;

                    options_fade.init(0, 192, 24);
                }
                else if (GameState == GAME && display_options)
                {
                    display_options = false;

                    options_fade.reset();
                    options_fade.init(192, 0, 24);
                }
            }
            if (controller1.Buttons.Y == ButtonState.Released && button1_y == true)
            {
                button1_y = false;
            }
        }

        public static bool CanPlayerBuyGame(PlayerIndex player)
        {
            var gamer = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[player];

            if (gamer == null)
                return false;

            return gamer.Privileges.AllowPurchaseContent;
        }


        void Menu_Control()
        {
            if (menu_selection == 0 && !Game_Active)
                menu_selection = 1;

            if (Game_Active == true)
            {
                if (menu_selection == 0 && menu_resume_expander.expand_running == false)
                {
                    menu_resume_expander.expand_begin(menu_resume_sprite);
                }
                else if (menu_selection != 0 && menu_resume_expander.expand_running == true)
                {
                    menu_resume_expander.expand_end();
                    menu_resume_expander.deflate_begin(menu_resume_sprite);
                }
            }

            if (menu_selection == 1 && menu_new_expander.expand_running == false)
            {
                menu_new_expander.expand_begin(menu_new_sprite);
            }
            else if (menu_selection != 1 && menu_new_expander.expand_running == true)
            {
                menu_new_expander.expand_end();
                menu_new_expander.deflate_begin(menu_new_sprite);
            }

            if (menu_selection == 2 && menu_instruct_expander.expand_running == false)
            {
                menu_instruct_expander.expand_begin(menu_instruct_sprite);
            }
            else if (menu_selection != 2 && menu_instruct_expander.expand_running == true)
            {
                menu_instruct_expander.expand_end();
                menu_instruct_expander.deflate_begin(menu_instruct_sprite);
            }

            if (menu_selection == 3 && menu_exit_expander.expand_running == false)
            {
                menu_exit_expander.expand_begin(menu_exit_sprite);
            }
            else if (menu_selection != 3 && menu_exit_expander.expand_running == true)
            {
                menu_exit_expander.expand_end();
                menu_exit_expander.deflate_begin(menu_exit_sprite);
            }

            if (menu_selection == 4 && menu_credits_expander.expand_running == false)
            {
                menu_credits_expander.expand_begin(menu_credits_sprite);
            }
            else if (menu_selection != 4 && menu_credits_expander.expand_running == true)
            {
                menu_credits_expander.expand_end();
                menu_credits_expander.deflate_begin(menu_credits_sprite);
            }
        }

        void Options_Control()
        {
            if (options_selection == 0 && options_newgame_expander.expand_running == false)
            {
                options_newgame_expander.expand_begin(menu_new_sprite);
            }
            else if (options_selection != 0 && options_newgame_expander.expand_running == true)
            {
                options_newgame_expander.expand_end();
                options_newgame_expander.deflate_begin(menu_new_sprite);
            }

            if (options_selection == 1 && options_sound_expander.expand_running == false)
            {
                if (option_sound)
                    options_sound_expander.expand_begin(options_sound_on_sprite);
                else
                    options_sound_expander.expand_begin(options_sound_off_sprite);
            }
            else if (options_selection != 1 && options_sound_expander.expand_running == true)
            {
                options_sound_expander.expand_end();

                if (option_sound)
                    options_sound_expander.deflate_begin(options_sound_on_sprite);
                else
                    options_sound_expander.deflate_begin(options_sound_off_sprite);
            }

            if (options_selection == 2 && options_music_expander.expand_running == false)
            {
                if (option_music)
                    options_music_expander.expand_begin(options_music_on_sprite);
                else
                    options_music_expander.expand_begin(options_music_off_sprite);
            }
            else if (options_selection != 2 && options_music_expander.expand_running == true)
            {
                options_music_expander.expand_end();

                if (option_music)
                    options_music_expander.deflate_begin(options_music_on_sprite);
                else
                    options_music_expander.deflate_begin(options_music_off_sprite);
            }

            if (options_selection == 3 && options_difficulty_expander.expand_running == false)
            {
                if (option_difficulty_next == 1)
                    options_difficulty_expander.expand_begin(options_difficulty_1_sprite);
                else if (option_difficulty_next == 2)
                    options_difficulty_expander.expand_begin(options_difficulty_2_sprite);
                else if (option_difficulty_next == 3)
                    options_difficulty_expander.expand_begin(options_difficulty_3_sprite);
                else if (option_difficulty_next == 4)
                    options_difficulty_expander.expand_begin(options_difficulty_4_sprite);
                else if (option_difficulty_next == 5)
                    options_difficulty_expander.expand_begin(options_difficulty_5_sprite);
                else if (option_difficulty_next == 6)
                    options_difficulty_expander.expand_begin(options_difficulty_6_sprite);
                else if (option_difficulty_next == 7)
                    options_difficulty_expander.expand_begin(options_difficulty_7_sprite);
                else if (option_difficulty_next == 8)
                    options_difficulty_expander.expand_begin(options_difficulty_8_sprite);
                else if (option_difficulty_next == 9)
                    options_difficulty_expander.expand_begin(options_difficulty_9_sprite);
                else
                    options_difficulty_expander.expand_begin(options_difficulty_10_sprite);
            }
            else if (options_selection != 3 && options_difficulty_expander.expand_running == true)
            {
                options_difficulty_expander.expand_end();

                if (option_difficulty_next == 1)
                    options_difficulty_expander.deflate_begin(options_difficulty_1_sprite);
                else if (option_difficulty_next == 2)
                    options_difficulty_expander.deflate_begin(options_difficulty_2_sprite);
                else if (option_difficulty_next == 3)
                    options_difficulty_expander.deflate_begin(options_difficulty_3_sprite);
                else if (option_difficulty_next == 4)
                    options_difficulty_expander.deflate_begin(options_difficulty_4_sprite);
                else if (option_difficulty_next == 5)
                    options_difficulty_expander.deflate_begin(options_difficulty_5_sprite);
                else if (option_difficulty_next == 6)
                    options_difficulty_expander.deflate_begin(options_difficulty_6_sprite);
                else if (option_difficulty_next == 7)
                    options_difficulty_expander.deflate_begin(options_difficulty_7_sprite);
                else if (option_difficulty_next == 8)
                    options_difficulty_expander.deflate_begin(options_difficulty_8_sprite);
                else if (option_difficulty_next == 9)
                    options_difficulty_expander.deflate_begin(options_difficulty_9_sprite);
                else
                    options_difficulty_expander.deflate_begin(options_difficulty_10_sprite);
            }

            if (options_selection == 4 && options_height_expander.expand_running == false)
            {
                if (option_height == 1)
                    options_height_expander.expand_begin(options_height_1_sprite);
                else if (option_height == 2)
                    options_height_expander.expand_begin(options_height_2_sprite);
                else if (option_height == 3)
                    options_height_expander.expand_begin(options_height_3_sprite);
                else if (option_height == 4)
                    options_height_expander.expand_begin(options_height_4_sprite);
                else if (option_height == 5)
                    options_height_expander.expand_begin(options_height_5_sprite);
                else if (option_height == 6)
                    options_height_expander.expand_begin(options_height_6_sprite);
                else
                    options_height_expander.expand_begin(options_height_7_sprite);
            }
            else if (options_selection != 4 && options_height_expander.expand_running == true)
            {
                options_height_expander.expand_end();

                 if (option_height == 1)
                    options_height_expander.deflate_begin(options_height_1_sprite);
                else if (option_height == 2)
                    options_height_expander.deflate_begin(options_height_2_sprite);
                else if (option_height == 3)
                    options_height_expander.deflate_begin(options_height_3_sprite);
                else if (option_height == 4)
                    options_height_expander.deflate_begin(options_height_4_sprite);
                else if (option_height == 5)
                    options_height_expander.deflate_begin(options_height_5_sprite);
                else if (option_height == 6)
                    options_height_expander.deflate_begin(options_height_6_sprite);
                else
                    options_height_expander.deflate_begin(options_height_7_sprite);
            }

            if (options_selection == 5 && options_timer_expander.expand_running == false)
            {
                if (option_timer_next)
                    options_timer_expander.expand_begin(options_timer_on_sprite);
                else 
                    options_timer_expander.expand_begin(options_timer_off_sprite);
            }
            else if (options_selection != 5 && options_timer_expander.expand_running == true)
            {
                options_timer_expander.expand_end();

                if (option_timer_next)
                    options_timer_expander.deflate_begin(options_timer_on_sprite);
                else 
                    options_timer_expander.deflate_begin(options_timer_off_sprite);
            }

            if (options_selection == 6 && options_menu_expander.expand_running == false)
            {
                options_menu_expander.expand_begin(options_menu_sprite);
            }
            else if (options_selection != 6 && options_menu_expander.expand_running == true)
            {
                options_menu_expander.expand_end();
                options_menu_expander.deflate_begin(options_menu_sprite);
            }
        }

        /// <summary>
        /// If every effect slot is busy, slot 0 is reused and the effect playing there is cut off.
        /// </summary>
        int free_particle()
        {
            int i = 0;

            while (i < Max_Effects && particle_effect[i].active == true)
                i++;

            if (i >= Max_Effects)
                i = 0;

            return i;
        }

        void Update_Particles()
        {
            for (int i = 0; i <= Max_Effects - 1; i++)
            {
                if (particle_effect[i].active == true)
                {
                    particle_effect[i].update();
                }
            }
        }

        void particle_sunburst(int color, int x, int y)
        {
            particle_effect[free_particle()].create(color2sprite(color), 100, x, y,
            screen_stretch_width, screen_stretch_height, 90, 360, 5, 3, -0.01, 255, -3, 0);
        }

        void particle_firework(int color, int x, int y)
        {
            particle_effect[free_particle()].create(color2sprite(color), 100, x, y,
            screen_stretch_width, screen_stretch_height, 90, 360, 4, 3, -0.01, 255, -2, 0.07);
        }

        void particle_smoke(int x, int y)
        {
            particle_effect[free_particle()].create(particle_smoke_sprite, 20, x - (particle_smoke_sprite.Width / 2), y - (particle_smoke_sprite.Height / 2),
            screen_stretch_width, screen_stretch_height, 90, 150, 0.4, 0.7, 0, 48, -0.15, 0);
        }

        void title_screen_bg()
        {
            int temp = rnd.Next(0, 5);

            if (temp == 0)
            {
                title_bg_sprite = title_green;
                return;
            }
            if (temp == 1)
            {
                title_bg_sprite = title_yellow;
                return;
            }
            if (temp == 2)
            {
                title_bg_sprite = title_blue;
                return;
            }
            if (temp == 3)
            {
                title_bg_sprite = title_red;
                return;
            }
            if (temp == 4)
            {
                title_bg_sprite = title_orange;
                return;
            }
            title_bg_sprite = title_green;
        }

        void Fade_Control(GameTime game_time)
        {
            if (fader.activated == true)
            {
                fader.fade(spriteBatch, solid_black, Vector2.Zero);

                // A finished fade with no transition means the intro is over. It waits 60 frames
                // and then fades out to the menu.
                if (fader.running == false && transition == NONE)
                {
                    if (GameState == INTRO)
                    {
                        wait.init(60);
                        transition = MENU;
                        fader.reset();
                        fadeout();
                    }

                    if (GameState == MENU)
                    {
                        passed_intro = true;
                    }
                }
                else if (fader.running == false && transition != NONE)
                {
                    // A transition set by a fadeout is carried out only when that fade completes.
                    // The state changes first, then a fade back in begins.
                    GameState = transition;

                    // The voice line plays only the first time the menu is reached, and New_Game
                    // runs only when a fresh game is wanted, not on resume.
                    if (transition == MENU && !passed_intro)
                        sound_blockhead = true;
                    else  if (transition == GAME &&  newgame)
                        New_Game(game_time);

                    transition = NONE;

                    fader.reset();

                    fadein();
                }
            }
        }

        void Music_Control()
        {
            if (option_music == true)
            {
                if (GameState == MENU)
                {
                    if (cue_bg != null)
                        if (cue_bg.IsPlaying)
                        {
                            cue_bg.Pause();
                        }

                    if (cue_title == null)
                    {
                        if (passed_intro == false)
                            cue_title = soundBank.GetCue("Title");
                        else
                            cue_title = soundBank.GetCue("Title 2");

                        cue_title.Play();
                    }
                    else if (cue_title.IsPlaying == false)
                    {
                        if (passed_intro == false)
                            cue_title = soundBank.GetCue("Title");
                        else
                            cue_title = soundBank.GetCue("Title 2");

                        cue_title.Play();
                    }
                    else if (cue_title.IsPaused == true)
                    {
                        cue_title.Resume();
                    }
                }

                if (GameState == GAME)
                {
                    if (cue_title != null)
                        if (cue_title.IsPlaying == true)
                        {
                            // The intro title cue is stopped for good. The other title cue is only
                            // paused, so it can resume in the menu.
                            if (cue_title.Name == "Title")
                                cue_title.Stop(AudioStopOptions.Immediate);
                            else
                                cue_title.Pause();
                        }

                    if (cue_bg == null)
                    {
                        newsong = false;

                        // The track is never the one just played. Both start at -1, so the first
                        // pass always draws a track.
                        while (track_number == last_track)
                        {
                            track_number = rnd.Next(1, 6);
                        }

                        last_track = track_number;

                        if (track_number == 1)
                            cue_bg = soundBank.GetCue("Black Pepper");
                        else if (track_number == 2)
                            cue_bg = soundBank.GetCue("Trash");
                        else if (track_number == 3)
                            cue_bg = soundBank.GetCue("Jungle Madness");
                        else if (track_number == 4)
                            cue_bg = soundBank.GetCue("Dishwasher FM");
                        else if (track_number == 5)
                            cue_bg = soundBank.GetCue("Moon");
                        else
                            cue_bg = soundBank.GetCue("Black Pepper");

                        cue_bg.Play();
                    }
                    else if (cue_bg.IsPlaying == true)
                    {
                        if (cue_bg.IsPaused == true && !music_paused) // not when paused with Up
                        {
                            cue_bg.Resume();
                        }
                    }
                    else if (cue_bg.IsPlaying == false)
                    {
                        if (newsong == true || cue_bg == null)
                        {
                            if (cue_bg != null)
                            {
                                // A paused cue is resumed before being stopped, so that stopping
                                // takes effect.
                                if (cue_bg.IsPaused == true)
                                {
                                    cue_bg.Resume();
                                    cue_bg.Stop(AudioStopOptions.Immediate);    //hack for loop problems
                                }

                                if (cue_bg.IsPlaying == true)
                                {
                                    cue_bg.Stop(AudioStopOptions.Immediate);
                                }
                            }

                            newsong = false;

                            while (track_number == last_track)
                            {
                                track_number = rnd.Next(1, 6);
                            }

                            last_track = track_number;

                            if (track_number == 1)
                                cue_bg = soundBank.GetCue("Black Pepper");
                            else if (track_number == 2)
                                cue_bg = soundBank.GetCue("Trash");
                            else if (track_number == 3)
                                cue_bg = soundBank.GetCue("Jungle Madness");
                            else if (track_number == 4)
                                cue_bg = soundBank.GetCue("Dishwasher FM");
                            else if (track_number == 5)
                                cue_bg = soundBank.GetCue("Moon");
                            else
                                cue_bg = soundBank.GetCue("Black Pepper");

                            music_paused = false;
                            cue_bg.Play();
                        }
                        else if (cue_bg.IsPaused == true)
                        {
                            cue_bg.Resume();
                        }
                    }
                }
            }
            else if (option_music == false)
            {
                if (cue_bg != null)
                    if (cue_bg.IsPlaying == true)
                    {
                        cue_bg.Pause();
                    }
            }
        }

        void move_menu()
        {
            if (Game_Active == true)
            {
                menu_new.v.Y = 340;
                menu_instruct.v.Y = 410;
                menu_exit.v.Y = 480;
            }
        }

        void Intro_Lightning()
        {
            int tempint;

            if (rnd.Next(0, 35) == 0)
            {
                for (tempint = last_zap; tempint == last_zap; )
                {
                    tempint = rnd.Next(1, 4);

                    if (tempint == 1)
                    {
                        intro_lightning_random = intro_lightning1_sprite;
                    }
                    else if (tempint == 2)
                    {
                        intro_lightning_random = intro_lightning2_sprite;
                    }
                    else if (tempint == 3)
                    {
                        intro_lightning_random = intro_lightning3_sprite;
                    }
                    else
                    {
                        intro_lightning_random = intro_lightning1_sprite;
                    }

                }

                last_zap = tempint;

                intro_lightning.v.X = screen_x_offset + rnd.Next(-40, 1);
                intro_flash_fader.init(255, 0, 30);
                intro_lightning_fader.init(255, 0, 8);

                if (did_zap == false)
                {
                    sound_thunder = true;
                    did_zap = true;
                }
            }
        }

        void read_config()
        {
            if (!saveDevice.FileExists(container_name, config_filename))
            {
                set_default_options();
            }
            else if (!saveDevice.Load(container_name, config_filename, deserialize_config))
            {
                set_default_options();
            }
            else
            {
                option_difficulty = foo_config.data_difficulty;
                option_difficulty_next = option_difficulty;
                option_height = foo_config.data_height;
                option_timer = foo_config.data_timer;
                option_timer_next = option_timer;
                option_sound = foo_config.data_sound;
                option_music = foo_config.data_music;
                played_game = foo_config.data_played;
            }

            // This state change happens only during the storage step at startup. Later reloads
            // leave the current screen alone.
            if (GameState == STORAGE)
                GameState = INTRO;           //when this function returns, go to intro 
        }

        void write_config()
        {
            // The saved values are the pending _next settings, so a choice made during a game is
            // kept even if that game never ends.
            foo_config.data_difficulty = option_difficulty_next;
            foo_config.data_height = option_height;
            foo_config.data_timer = option_timer_next;
            foo_config.data_sound = option_sound;
            foo_config.data_music = option_music;
            foo_config.data_played = played_game;

            saveDevice.Save(container_name, config_filename, serialize_config);
        }

        void set_default_options()
        {
            option_sound = true;
            option_music = true;
            option_difficulty = 4;
            option_difficulty_next = 4;
            option_height = 3;
            option_timer = true;
            option_timer_next = true;
            played_game = false;
        }

        protected override void Draw(GameTime game_time)
        {
            int ix, iy, s1;
            int i;

            Vector2 r;

            Vector2 credits_spin;
            Vector2 zero;

            Rectangle source;
            Rectangle dest;

            float opacity;

            GraphicsDevice.Clear(Color.Black);

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            if (GameState == INTRO)
            {
                intro_rect.X = Convert.ToInt16(splash.v.X) - Convert.ToInt16(intro_width / 2);
                intro_rect.Y = Convert.ToInt16(splash.v.Y) - Convert.ToInt16(intro_height / 2);
                intro_rect.Width = Convert.ToInt16(intro_width);
                intro_rect.Height = Convert.ToInt16(intro_height);

                if (intro_lightning_fader.activated == true)
                {
                    intro_lightning_fader.fade(spriteBatch, intro_lightning_random, intro_lightning.v);

                    if (intro_lightning_fader.running == false)
                    {
                        intro_lightning_fader.reset();
                    }
                }


                spriteBatch.Draw(splash_sprite, intro_rect, Color.White);

                if (intro_flash_fader.activated == true)
                {
                    intro_flash_fader.fade(spriteBatch, solid_white, Vector2.Zero);

                    if (intro_flash_fader.running == false)
                    {
                        intro_flash_fader.reset();
                    }
                }

                intro_width += intro_speed;
                intro_height += intro_speed;
            }
            else if (GameState == GAME)
            {
                r.X = screen_x_offset;
                r.Y = screen_y_offset;

                if (background == 1) spriteBatch.Draw(bg1, r, Color.White);
                else if (background == 2) spriteBatch.Draw(bg2, r, Color.White);
                else if (background == 3) spriteBatch.Draw(bg3, r, Color.White);
                else if (background == 4) spriteBatch.Draw(bg4, r, Color.White);
                else if (background == 5) spriteBatch.Draw(bg5, r, Color.White);
                else if (background == 6) spriteBatch.Draw(bg6, r, Color.White);

                if (color_flash.activated == true)
                {
                    color_flash.fade(spriteBatch, color_flash_sprite, Vector2.Zero);
                }

                spriteBatch.Draw(chart_sprite, chart.v, Color.White);

                source.Width = 20;
                source.Height = 20;

                r.X = chart.v0.X;
                r.Y = chart.v1.Y;
                source.X = 1;
                source.Y = 1 + chart.block0 * 21;

                spriteBatch.Draw(chart_stuff_sprite, r, source, Color.White);

                r.X = chart.v0.X;
                r.Y = chart.v2.Y;
                source.X = 1;
                source.Y = 1 + chart.block0 * 21;

                spriteBatch.Draw(chart_stuff_sprite, r, source, Color.White);

                if (chart.block0 < M)
                {
                    r.X = chart.v1.X;
                    r.Y = chart.v1.Y;
                    source.X = 1;
                    source.Y = 1 + chart.block1a * 21;

                    spriteBatch.Draw(chart_stuff_sprite, r, source, Color.White);

                    r.X = chart.v2.X;
                    r.Y = chart.v1.Y;
                    source.X = 22;
                    source.Y = 1 + chart.arrow1 * 21;

                    spriteBatch.Draw(chart_stuff_sprite, r, source, Color.White);

                    r.X = chart.v3.X;
                    r.Y = chart.v1.Y;
                    source.X = 1;
                    source.Y = 1 + chart.block1b * 21;

                    spriteBatch.Draw(chart_stuff_sprite, r, source, Color.White);

                    r.X = chart.v1.X;
                    r.Y = chart.v2.Y;
                    source.X = 1;
                    source.Y = 1 + chart.block2a * 21;

                    spriteBatch.Draw(chart_stuff_sprite, r, source, Color.White);

                    r.X = chart.v2.X;
                    r.Y = chart.v2.Y;
                    source.X = 22;
                    source.Y = 1 + chart.arrow2 * 21;

                    spriteBatch.Draw(chart_stuff_sprite, r, source, Color.White);

                    r.X = chart.v3.X;
                    r.Y = chart.v2.Y;
                    source.X = 1;
                    source.Y = 1 + chart.block2b * 21;

                    spriteBatch.Draw(chart_stuff_sprite, r, source, Color.White);
                }

                r.X = puzzle_x;
                r.Y = puzzle_y;

                int tempint = 0;

                for (iy = 0; iy <= tiles_y - 1; iy++)
                {
                    for (ix = 0; ix <= tiles_x - 1; ix++)
                    {
                        if (grid[iy, ix] == 'W')
                        {
                            source.Width = tilesize_x;
                            source.Height = tilesize_y;

                            // Wall tiles alternate between two sprites in a checkerboard. The
                            // parity flips at each row.
                            if (tempint == 0)
                            {
                                source.X = 1;
                                source.Y = 1;
                                spriteBatch.Draw(wall_sprite, r, source, Color.White);
                            }
                            if (tempint == 1)
                            {
                                source.X = 42;
                                source.Y = 1;
                                spriteBatch.Draw(wall_sprite, r, source, Color.White);
                            }
                        }

                        r.X += tilesize_x;

                        tempint++;

                        if (tempint >= 2)
                            tempint = 0;
                    }
                    r.X = puzzle_x;
                    r.Y += tilesize_y;

                    tempint++;

                    if (tempint >= 2)
                        tempint = 0;
                }

                source.X = 1;
                source.Y = 1 + conveyor.frame * 21;
                source.Width = 66;
                source.Height = 20;

                spriteBatch.Draw(conveyor_sprite, conveyor.v1, source, Color.White);

                r.X = conveyor.v2.X;
                r.Y = conveyor.v1.Y;
                source.X = 68;
                source.Y = 1 + conveyor.frame * 21;
                source.Width = 64;
                source.Height = 20;

                while (r.X < screen_stretch_width - 190)
                {
                    spriteBatch.Draw(conveyor_sprite, r, source, Color.White);
                    r.X += 64;
                }

                if (grabber.block > -1)
                {
                    r.X = grabber.v.X;
                    r.Y = grabber.v.Y + 48;
                    source.X = 1 + lightning.frame * 53;
                    source.Y = 1;
                    source.Width = 52;
                    source.Height = 16;

                    spriteBatch.Draw(lightning_sprite, r, source, Color.White);
                }

                dest.Width = tilesize_x;
                source.Width = tilesize_x;
                source.Height = tilesize_y;

                for (s1 = 0; s1 <= max_blocks - 1; s1++)
                {
                    if (block[s1].status == 1)
                    {
                        dest.X = Convert.ToInt16(block[s1].v.X);
                        // The block keeps its bottom edge in place while height shrinks, so a
                        // destroyed block sinks into its tile.
                        dest.Y = Convert.ToInt16(block[s1].v.Y) + tilesize_y - block[s1].height;
                        dest.Height = block[s1].height;

                        if (block[s1].goal_block == 1 && block[s1].change != -1)
                        {
                            opacity = Convert.ToSingle(pulse_fade / 255);

                            spriteBatch.Draw(frame_sprite, block[s1].v, Color.White * opacity);
                        }

                        if (block[s1].color == Q)
                        {
                            source.X = tilesize_x * block[s1].colorframe;
                            source.Y = 0;
                            spriteBatch.Draw(rainbow_sprite, block[s1].v, source, Color.White);

                            source.X = tilesize_x * block[s1].frame;
                            source.Y = tilesize_y;
                            spriteBatch.Draw(rainbow_sprite, block[s1].v, source, Color.White);
                        }
                        else
                        {
                            source.X = 0;
                            source.Y = 8 * tilesize_y;
                            opacity = Convert.ToSingle(pulse_fade / 255);

                            if (block[s1].color == K && block[s1].change != -1)
                                spriteBatch.Draw(block_sprite, block[s1].v, source, Color.White * opacity);

                            source.X = 0;
                            source.Y = tilesize_y * block[s1].color;
                            source.X += tilesize_x * block[s1].frame;

                            spriteBatch.Draw(block_sprite, dest, source, Color.White);
                        }
                    }
                }

                r.X = box.v.X;
                r.Y = 25;

                spriteBatch.Draw(options_prompt_sprite, r, Color.White);

                source.X = 1;
                source.Y = 1;
                source.Width = 52;
                source.Height = 48;

                spriteBatch.Draw(grabber_sprite, grabber.v, source, Color.White);

                r.Y = grabber.v.Y - 48;

                while (r.Y > -48)
                {
                    r.X = grabber.v.X;
                    source.X = 54;
                    source.Y = 1;
                    source.Width = 52;
                    source.Height = 48;

                    spriteBatch.Draw(grabber_sprite, r, source, Color.White);

                    r.Y -= 48;
                }

                spriteBatch.Draw(box_sprite, box.v, Color.White);
                spriteBatch.Draw(box_newgame_sprite, box_newgame.v, Color.White);

                spriteBatch.Draw(box_sound_sprite, box_sound.v, Color.White);

                if (option_sound)
                    spriteBatch.Draw(box_on_sprite, box_sound_onoff.v, Color.White);
                else if (!option_sound)
                    spriteBatch.Draw(box_off_sprite, box_sound_onoff.v, Color.White);

                spriteBatch.Draw(box_music_sprite, box_music.v, Color.White);

                if (option_music)
                    spriteBatch.Draw(box_on2_sprite, box_music_onoff.v, Color.White);
                else if (!option_music)
                    spriteBatch.Draw(box_off2_sprite, box_music_onoff.v, Color.White);

                spriteBatch.Draw(box_difficulty_sprite, box_difficulty.v, Color.White);

                if (option_difficulty_next == 1)
                    spriteBatch.Draw(box_1_sprite, box_numbers.v, Color.White);
                else if (option_difficulty_next == 2)
                    spriteBatch.Draw(box_2_sprite, box_numbers.v, Color.White);
                else if (option_difficulty_next == 3)
                    spriteBatch.Draw(box_3_sprite, box_numbers.v, Color.White);
                else if (option_difficulty_next == 4)
                    spriteBatch.Draw(box_4_sprite, box_numbers.v, Color.White);
                else if (option_difficulty_next == 5)
                    spriteBatch.Draw(box_5_sprite, box_numbers.v, Color.White);
                else if (option_difficulty_next == 6)
                    spriteBatch.Draw(box_6_sprite, box_numbers.v, Color.White);
                else if (option_difficulty_next == 7)
                    spriteBatch.Draw(box_7_sprite, box_numbers.v, Color.White);
                else if (option_difficulty_next == 8)
                    spriteBatch.Draw(box_8_sprite, box_numbers.v, Color.White);
                else if (option_difficulty_next == 9)
                    spriteBatch.Draw(box_9_sprite, box_numbers.v, Color.White);
                else if (option_difficulty_next == 10)
                    spriteBatch.Draw(box_10_sprite, box_numbers.v, Color.White);
               
                spriteBatch.Draw(box_height_sprite, box_height.v, Color.White);

                if (option_height == 1)
                    spriteBatch.Draw(box_1_sprite, box_numbers2.v, Color.White);
                else if (option_height == 2)
                    spriteBatch.Draw(box_2_sprite, box_numbers2.v, Color.White);
                else if (option_height == 3)
                    spriteBatch.Draw(box_3_sprite, box_numbers2.v, Color.White);
                else if (option_height == 4)
                    spriteBatch.Draw(box_4_sprite, box_numbers2.v, Color.White);
                else if (option_height == 5)
                    spriteBatch.Draw(box_5_sprite, box_numbers2.v, Color.White);
                else if (option_height == 6)
                    spriteBatch.Draw(box_6_sprite, box_numbers2.v, Color.White);
                else if (option_height == 7)
                    spriteBatch.Draw(box_7_sprite, box_numbers2.v, Color.White);
                else if (option_height == 8)
                    spriteBatch.Draw(box_8_sprite, box_numbers2.v, Color.White);
                else if (option_height == 9)
                    spriteBatch.Draw(box_9_sprite, box_numbers2.v, Color.White);
                else if (option_height == 10)
                    spriteBatch.Draw(box_10_sprite, box_numbers2.v, Color.White);
                
                spriteBatch.Draw(box_timer_sprite, box_timer.v, Color.White);

                if (option_timer_next)
                    spriteBatch.Draw(box_on_sprite, box_timer_onoff.v, Color.White);
                else if (!option_timer_next)
                    spriteBatch.Draw(box_off_sprite, box_timer_onoff.v, Color.White);

                spriteBatch.Draw(box_menu_sprite, box_menu.v, Color.White);

                r = block_counter.v;
                
                if (goal_blocks < 10)
                    r.X += (counter_0_sprite.Width / 2);
                
                string tempstring = goal_blocks.ToString();
                
                // The count is padded to three digits. The hundreds digit is never drawn, and the
                // tens digit is drawn only from 10 up.
                if (tempstring.Length < 2)
                    tempstring = tempstring.Insert(0, "0");
                if (tempstring.Length < 3)
                    tempstring = tempstring.Insert(0, "0");

                // Both operands are integers, so counter_opacity / 255 is exactly 1 at 255 and 0
                // for anything less.
                opacity = Convert.ToSingle(counter_opacity / 255);

                if (goal_blocks >= 10)
                {
                    if (tempstring.Substring(1, 1) == "1")
                        spriteBatch.Draw(counter_1_sprite, r, Color.White * opacity);
                    if (tempstring.Substring(1, 1) == "2")
                        spriteBatch.Draw(counter_2_sprite, r, Color.White * opacity);
                    if (tempstring.Substring(1, 1) == "3")
                        spriteBatch.Draw(counter_3_sprite, r, Color.White * opacity);
                    if (tempstring.Substring(1, 1) == "4")
                        spriteBatch.Draw(counter_4_sprite, r, Color.White * opacity);
                    if (tempstring.Substring(1, 1) == "5")
                        spriteBatch.Draw(counter_5_sprite, r, Color.White * opacity);
                    if (tempstring.Substring(1, 1) == "6")
                        spriteBatch.Draw(counter_6_sprite, r, Color.White * opacity);
                    if (tempstring.Substring(1, 1) == "7")
                        spriteBatch.Draw(counter_7_sprite, r, Color.White * opacity);
                    if (tempstring.Substring(1, 1) == "8")
                        spriteBatch.Draw(counter_8_sprite, r, Color.White * opacity);
                    if (tempstring.Substring(1, 1) == "9")
                        spriteBatch.Draw(counter_9_sprite, r, Color.White * opacity);
                    if (tempstring.Substring(1, 1) == "0")
                        spriteBatch.Draw(counter_0_sprite, r, Color.White * opacity);
                    r.X += 35;
                }

                if (tempstring.Substring(2, 1) == "1")
                    spriteBatch.Draw(counter_1_sprite, r, Color.White * opacity);
                if (tempstring.Substring(2, 1) == "2")
                    spriteBatch.Draw(counter_2_sprite, r, Color.White * opacity);
                if (tempstring.Substring(2, 1) == "3")
                    spriteBatch.Draw(counter_3_sprite, r, Color.White * opacity);
                if (tempstring.Substring(2, 1) == "4")
                    spriteBatch.Draw(counter_4_sprite, r, Color.White * opacity);
                if (tempstring.Substring(2, 1) == "5")
                    spriteBatch.Draw(counter_5_sprite, r, Color.White * opacity);
                if (tempstring.Substring(2, 1) == "6")
                    spriteBatch.Draw(counter_6_sprite, r, Color.White * opacity);
                if (tempstring.Substring(2, 1) == "7")
                    spriteBatch.Draw(counter_7_sprite, r, Color.White * opacity);
                if (tempstring.Substring(2, 1) == "8")
                    spriteBatch.Draw(counter_8_sprite, r, Color.White * opacity);
                if (tempstring.Substring(2, 1) == "9")
                    spriteBatch.Draw(counter_9_sprite, r, Color.White * opacity);
                if (tempstring.Substring(2, 1) == "0")
                    spriteBatch.Draw(counter_0_sprite, r, Color.White * opacity);

                r.X = block_counter.v.X;
                r.Y = block_counter.v.Y + (tilesize_y);

                spriteBatch.Draw(counter_label, r, Color.White * opacity);

                if (option_timer == true)
                {
                    if (timer.time < 10)
                        timer.v.X = Convert.ToSingle(screen_x_offset + ((screen_width / 2) - (timer_0_sprite.Width * 2.5)));
                    else if (timer.time < 100)
                        timer.v.X = screen_x_offset + ((screen_width / 2) - (timer_0_sprite.Width * 2));
                    else
                        timer.v.X = Convert.ToSingle(screen_x_offset + ((screen_width / 2) - (timer_0_sprite.Width * 1.5)));

                    tempstring = timer.time.ToString();

                    if (tempstring.Length < 2)
                        tempstring = tempstring.Insert(0, "0");
                    if (tempstring.Length < 3)
                        tempstring = tempstring.Insert(0, "0");

                    opacity = Convert.ToSingle(timer_opacity / 255);

                    if (timer.time >= 100)
                    {
                        if (tempstring.Substring(0, 1) == "1")
                            spriteBatch.Draw(timer_1_sprite, timer.v, Color.White * opacity);
                        if (tempstring.Substring(0, 1) == "2")
                            spriteBatch.Draw(timer_2_sprite, timer.v, Color.White * opacity);
                        if (tempstring.Substring(0, 1) == "3")
                            spriteBatch.Draw(timer_3_sprite, timer.v, Color.White * opacity);
                        if (tempstring.Substring(0, 1) == "4")
                            spriteBatch.Draw(timer_4_sprite, timer.v, Color.White * opacity);
                        if (tempstring.Substring(0, 1) == "5")
                            spriteBatch.Draw(timer_5_sprite, timer.v, Color.White * opacity);
                        if (tempstring.Substring(0, 1) == "6")
                            spriteBatch.Draw(timer_6_sprite, timer.v, Color.White * opacity);
                        if (tempstring.Substring(0, 1) == "7")
                            spriteBatch.Draw(timer_7_sprite, timer.v, Color.White * opacity);
                        if (tempstring.Substring(0, 1) == "8")
                            spriteBatch.Draw(timer_8_sprite, timer.v, Color.White * opacity);
                        if (tempstring.Substring(0, 1) == "9")
                            spriteBatch.Draw(timer_9_sprite, timer.v, Color.White * opacity);
                    }

                    if (timer.time >= 10)
                    {
                        r = timer.v;
                        r.X = timer.v.X + 40;

                        if (tempstring.Substring(1, 1) == "1")
                            spriteBatch.Draw(timer_1_sprite, r, Color.White * opacity);
                        if (tempstring.Substring(1, 1) == "2")
                            spriteBatch.Draw(timer_2_sprite, r, Color.White * opacity);
                        if (tempstring.Substring(1, 1) == "3")
                            spriteBatch.Draw(timer_3_sprite, r, Color.White * opacity);
                        if (tempstring.Substring(1, 1) == "4")
                            spriteBatch.Draw(timer_4_sprite, r, Color.White * opacity);
                        if (tempstring.Substring(1, 1) == "5")
                            spriteBatch.Draw(timer_5_sprite, r, Color.White * opacity);
                        if (tempstring.Substring(1, 1) == "6")
                            spriteBatch.Draw(timer_6_sprite, r, Color.White * opacity);
                        if (tempstring.Substring(1, 1) == "7")
                            spriteBatch.Draw(timer_7_sprite, r, Color.White * opacity);
                        if (tempstring.Substring(1, 1) == "8")
                            spriteBatch.Draw(timer_8_sprite, r, Color.White * opacity);
                        if (tempstring.Substring(1, 1) == "9")
                            spriteBatch.Draw(timer_9_sprite, r, Color.White * opacity);
                        if (tempstring.Substring(1, 1) == "0")
                            spriteBatch.Draw(timer_0_sprite, r, Color.White * opacity);
                    }

                    r = timer.v;
                    r.X = timer.v.X + 80;
                    if (tempstring.Substring(2, 1) == "1")
                        spriteBatch.Draw(timer_1_sprite, r, Color.White * opacity);
                    if (tempstring.Substring(2, 1) == "2")
                        spriteBatch.Draw(timer_2_sprite, r, Color.White * opacity);
                    if (tempstring.Substring(2, 1) == "3")
                        spriteBatch.Draw(timer_3_sprite, r, Color.White * opacity);
                    if (tempstring.Substring(2, 1) == "4")
                        spriteBatch.Draw(timer_4_sprite, r, Color.White * opacity);
                    if (tempstring.Substring(2, 1) == "5")
                        spriteBatch.Draw(timer_5_sprite, r, Color.White * opacity);
                    if (tempstring.Substring(2, 1) == "6")
                        spriteBatch.Draw(timer_6_sprite, r, Color.White * opacity);
                    if (tempstring.Substring(2, 1) == "7")
                        spriteBatch.Draw(timer_7_sprite, r, Color.White * opacity);
                    if (tempstring.Substring(2, 1) == "8")
                        spriteBatch.Draw(timer_8_sprite, r, Color.White * opacity);
                    if (tempstring.Substring(2, 1) == "9")
                        spriteBatch.Draw(timer_9_sprite, r, Color.White * opacity);
                    if (tempstring.Substring(2, 1) == "0")
                        spriteBatch.Draw(timer_0_sprite, r, Color.White * opacity);
                }

                r.X = 0;
                r.Y = -20;

                spriteBatch.Draw(border_sprite, r, Color.White);

                for (i = 0; i <= Max_Effects - 1; i++)
                {
                    if (particle_effect[i].active == true)
                    {
                        particle_effect[i].draw(spriteBatch);
                    }
                }

                if (game_won == true)
                {
                    if (rnd.Next(0, 20) <= 1) //fireworks
                    {
                        particle_firework(rnd.Next(R, M + 1), rnd.Next(screen_x_offset, screen_stretch_width - 190),
                        rnd.Next(screen_y_offset, screen_height));

                        sound_p = true;
                    }

                    youwin_bounce.bounce(spriteBatch, youwin_sprite, screen_x_offset + (screen_width / 2), screen_y_offset + (screen_height / 2), 20, 4, 5);
                }
                else if (game_lost == true)
                {
                    youlose_bounce.bounce(spriteBatch, youlose_sprite, screen_x_offset + (screen_width / 2), screen_y_offset + (screen_height / 2), 20, 4, 5);
                }

                options_fade.fade(spriteBatch, solid_black, Vector2.Zero);

                if (display_options == true)
                {
                    if (Guide.IsTrialMode)
                    {
                        r.X = screen_x_offset;
                        r.Y = (screen_height / 2) - (trial_sprite.Height / 2);
                        spriteBatch.Draw(trial_sprite, r, Color.White);
                    }

                    if (options_newgame_expander.expand_activated == true)
                        options_newgame_expander.expand(spriteBatch, Convert.ToInt32(options_newgame.v.X), Convert.ToInt32(options_newgame.v.Y), 1.2, 10, 255);
                    else if (options_newgame_expander.deflate_activated == true)
                        options_newgame_expander.deflate(spriteBatch, Convert.ToInt32(options_newgame.v.X), Convert.ToInt32(options_newgame.v.Y), 10, 255);
                    else
                    {
                        r.X = options_newgame.v.X - (menu_new_sprite.Width / 2);
                        r.Y = options_newgame.v.Y - (menu_new_sprite.Height / 2);
                        spriteBatch.Draw(menu_new_sprite, r, Color.White);
                    }

                    if (options_sound_expander.expand_activated == true)
                        options_sound_expander.expand(spriteBatch, Convert.ToInt32(options_sound.v.X), Convert.ToInt32(options_sound.v.Y), 1.2, 10, 255);
                    else if (options_sound_expander.deflate_activated == true)
                        options_sound_expander.deflate(spriteBatch, Convert.ToInt32(options_sound.v.X), Convert.ToInt32(options_sound.v.Y), 10, 255);
                    else
                    {
                        r.X = options_sound.v.X - (options_sound_off_sprite.Width / 2);
                        r.Y = options_sound.v.Y - (options_sound_off_sprite.Height / 2);
                        if (option_sound)
                            spriteBatch.Draw(options_sound_on_sprite, r, Color.White);
                        else
                            spriteBatch.Draw(options_sound_off_sprite, r, Color.White);
                    }

                    if (options_music_expander.expand_activated == true)
                        options_music_expander.expand(spriteBatch, Convert.ToInt32(options_music.v.X), Convert.ToInt32(options_music.v.Y), 1.2, 10, 255);
                    else if (options_music_expander.deflate_activated == true)
                        options_music_expander.deflate(spriteBatch, Convert.ToInt32(options_music.v.X), Convert.ToInt32(options_music.v.Y), 10, 255);
                    else
                    {
                        r.X = options_music.v.X - (options_music_off_sprite.Width / 2);
                        r.Y = options_music.v.Y - (options_music_off_sprite.Height / 2);
                        if (option_music)
                            spriteBatch.Draw(options_music_on_sprite, r, Color.White);
                        else
                            spriteBatch.Draw(options_music_off_sprite, r, Color.White);
                    }

                    if (options_difficulty_expander.expand_activated == true)
                        options_difficulty_expander.expand(spriteBatch, Convert.ToInt32(options_difficulty.v.X), Convert.ToInt32(options_difficulty.v.Y), 1.2, 10, 255);
                    else if (options_difficulty_expander.deflate_activated == true)
                        options_difficulty_expander.deflate(spriteBatch, Convert.ToInt32(options_difficulty.v.X), Convert.ToInt32(options_difficulty.v.Y), 10, 255);
                    else
                    {
                        r.X = options_difficulty.v.X - (options_difficulty_10_sprite.Width / 2);
                        r.Y = options_difficulty.v.Y - (options_difficulty_10_sprite.Height / 2);
                        if (option_difficulty_next == 1)
                            spriteBatch.Draw(options_difficulty_1_sprite, r, Color.White);
                        else if (option_difficulty_next == 2)
                            spriteBatch.Draw(options_difficulty_2_sprite, r, Color.White);
                        else if (option_difficulty_next == 3)
                            spriteBatch.Draw(options_difficulty_3_sprite, r, Color.White);
                        else if (option_difficulty_next == 4)
                            spriteBatch.Draw(options_difficulty_4_sprite, r, Color.White);
                        else if (option_difficulty_next == 5)
                            spriteBatch.Draw(options_difficulty_5_sprite, r, Color.White);
                        else if (option_difficulty_next == 6)
                            spriteBatch.Draw(options_difficulty_6_sprite, r, Color.White);
                        else if (option_difficulty_next == 7)
                            spriteBatch.Draw(options_difficulty_7_sprite, r, Color.White);
                        else if (option_difficulty_next == 8)
                            spriteBatch.Draw(options_difficulty_8_sprite, r, Color.White);
                        else if (option_difficulty_next == 9)
                            spriteBatch.Draw(options_difficulty_9_sprite, r, Color.White);
                        else if (option_difficulty_next == 10)
                            spriteBatch.Draw(options_difficulty_10_sprite, r, Color.White);
                    }

                    if (options_height_expander.expand_activated == true)
                        options_height_expander.expand(spriteBatch, Convert.ToInt32(options_height.v.X), Convert.ToInt32(options_height.v.Y), 1.2, 10, 255);
                    else if (options_height_expander.deflate_activated == true)
                        options_height_expander.deflate(spriteBatch, Convert.ToInt32(options_height.v.X), Convert.ToInt32(options_height.v.Y), 10, 255);
                    else
                    {
                        r.X = options_height.v.X - (options_height_7_sprite.Width / 2);
                        r.Y = options_height.v.Y - (options_height_7_sprite.Height / 2);
                        if (option_height == 1)
                            spriteBatch.Draw(options_height_1_sprite, r, Color.White);
                        else if (option_height == 2)
                            spriteBatch.Draw(options_height_2_sprite, r, Color.White);
                        else if (option_height == 3)
                            spriteBatch.Draw(options_height_3_sprite, r, Color.White);
                        else if (option_height == 4)
                            spriteBatch.Draw(options_height_4_sprite, r, Color.White);
                        else if (option_height == 5)
                            spriteBatch.Draw(options_height_5_sprite, r, Color.White);
                        else if (option_height == 6)
                            spriteBatch.Draw(options_height_6_sprite, r, Color.White);
                        else if (option_height == 7)
                            spriteBatch.Draw(options_height_7_sprite, r, Color.White);
                    }

                    if (options_timer_expander.expand_activated == true)
                        options_timer_expander.expand(spriteBatch, Convert.ToInt32(options_timer.v.X), Convert.ToInt32(options_timer.v.Y), 1.2, 10, 255);
                    else if (options_timer_expander.deflate_activated == true)
                        options_timer_expander.deflate(spriteBatch, Convert.ToInt32(options_timer.v.X), Convert.ToInt32(options_timer.v.Y), 10, 255);
                    else
                    {
                        r.X = options_timer.v.X - (options_timer_off_sprite.Width / 2);
                        r.Y = options_timer.v.Y - (options_timer_off_sprite.Height / 2);
                        if (option_timer_next)
                            spriteBatch.Draw(options_timer_on_sprite, r, Color.White);
                        else
                            spriteBatch.Draw(options_timer_off_sprite, r, Color.White);
                    }

                    if (options_menu_expander.expand_activated == true)
                        options_menu_expander.expand(spriteBatch, Convert.ToInt32(options_menu.v.X), Convert.ToInt32(options_menu.v.Y), 1.2, 10, 255);
                    else if (options_menu_expander.deflate_activated == true)
                        options_menu_expander.deflate(spriteBatch, Convert.ToInt32(options_menu.v.X), Convert.ToInt32(options_menu.v.Y), 10, 255);
                    else
                    {
                        r.X = options_menu.v.X - (options_menu_sprite.Width / 2);
                        r.Y = options_menu.v.Y - (options_menu_sprite.Height / 2);
                        spriteBatch.Draw(options_menu_sprite, r, Color.White);
                    }

                }
            }
            else if (GameState == MENU)
            {
                title_pingponger.pingpong(spriteBatch, title_bg_sprite, 0.35, title_box, debug_font);

                spriteBatch.Draw(title_sprite, title_screen.v, Color.White);

                r.X = 422;
                r.Y = 140;
                source.X = 1;
                source.Y = 18 + lightning.frame * 33;
                source.Width = 104;
                source.Height = 32;

                spriteBatch.Draw(lightning_sprite, r, source, Color.White);

                source.X = 80 * big_purple.frame;
                source.Y = 0;
                source.Width = 80;
                source.Height = 80;

                spriteBatch.Draw(big_purple_sprite, big_purple.v, source, Color.White);

                if (Game_Active == true)
                {
                    if (menu_resume_expander.expand_activated == true)
                        menu_resume_expander.expand(spriteBatch, 480, Convert.ToInt16(menu_resume.v.Y + (menu_resume_sprite.Height / 2)), 1.3, 10, 255);
                    else if (menu_resume_expander.deflate_activated == true)
                        menu_resume_expander.deflate(spriteBatch, 480, Convert.ToInt16(menu_resume.v.Y + (menu_resume_sprite.Height / 2)), 10, 255);
                    else
                        spriteBatch.Draw(menu_resume_sprite, menu_resume.v, Color.White);
                }

                if (menu_new_expander.expand_activated == true)
                    menu_new_expander.expand(spriteBatch, 480, Convert.ToInt16(menu_new.v.Y + (menu_new_sprite.Height / 2)), 1.3, 10, 255);
                else if (menu_new_expander.deflate_activated == true)
                    menu_new_expander.deflate(spriteBatch, 480, Convert.ToInt16(menu_new.v.Y + (menu_new_sprite.Height / 2)), 10, 255);
                else
                    spriteBatch.Draw(menu_new_sprite, menu_new.v, Color.White);

                if (menu_instruct_expander.expand_activated == true)
                    menu_instruct_expander.expand(spriteBatch, 480, Convert.ToInt16(menu_instruct.v.Y + (menu_instruct_sprite.Height / 2)), 1.3, 10, 255);
                else if (menu_instruct_expander.deflate_activated == true)
                    menu_instruct_expander.deflate(spriteBatch, 480, Convert.ToInt16(menu_instruct.v.Y + (menu_instruct_sprite.Height / 2)), 10, 255);
                else
                    spriteBatch.Draw(menu_instruct_sprite, menu_instruct.v, Color.White);

                if (menu_exit_expander.expand_activated == true)
                    menu_exit_expander.expand(spriteBatch, 480, Convert.ToInt16(menu_exit.v.Y + (menu_exit_sprite.Height / 2)), 1.3, 10, 255);
                else if (menu_exit_expander.deflate_activated == true)
                    menu_exit_expander.deflate(spriteBatch, 480, Convert.ToInt16(menu_exit.v.Y + (menu_exit_sprite.Height / 2)), 10, 255);
                else
                    spriteBatch.Draw(menu_exit_sprite, menu_exit.v, Color.White);

                if (menu_credits_expander.expand_activated == true)
                    menu_credits_expander.expand(spriteBatch, Convert.ToInt16(menu_credits.v.X + (menu_credits_sprite.Width / 2)), Convert.ToInt16(menu_credits.v.Y + (menu_credits_sprite.Height / 2)), 1.3, 10, 255);
                else if (menu_credits_expander.deflate_activated == true)
                    menu_credits_expander.deflate(spriteBatch, Convert.ToInt16(menu_credits.v.X + (menu_credits_sprite.Width / 2)), Convert.ToInt16(menu_credits.v.Y + (menu_credits_sprite.Height / 2)), 10, 255);
                else
                    spriteBatch.Draw(menu_credits_sprite, menu_credits.v, Color.White);

                spriteBatch.Draw(ng_sprite, ng.v, Color.White);
                
                blockhead_bounce.bounce(spriteBatch, blockhead_logo_sprite, Convert.ToInt16(blockhead_logo.v.X), Convert.ToInt16(blockhead_logo.v.Y), 20, 4, 4);
            }
            else if (GameState == INSTRUCT1 || GameState == INSTRUCT2)
            {
                spriteBatch.Draw(instructions_blur, Vector2.Zero, Color.White);
                if (GameState == INSTRUCT1)
                    spriteBatch.Draw(instructions1, Vector2.Zero, Color.White);
                else if (GameState == INSTRUCT2)
                    spriteBatch.Draw(instructions2, Vector2.Zero, Color.White);
            }
            else if (GameState == CREDITS)
            {
                credits_spin.X = 480;
                credits_spin.Y = 280;

                zero.X = credits_hypno.Width / 2;
                zero.Y = credits_hypno.Height / 2;

                r.X = screen_x_offset;
                r.Y = screen_y_offset;

                spriteBatch.Draw(credits_hypno, credits_spin, null, Color.White, credits_rotation, zero, 1.0f, SpriteEffects.None, 1);
                spriteBatch.Draw(credits_screen, r, Color.White);

                credits_rotation += 0.005f;

                // The rotation is in radians, so this wrap at 360 is very rare.
                if (credits_rotation >= 360)
                    credits_rotation -= 360;
            }

            // The fade, and with it any pending screen change, waits while the wait counter is
            // running.
            if (wait.running == false)
                Fade_Control(game_time);
            else
                wait.counter();

            spriteBatch.End();
        }
    }
}
