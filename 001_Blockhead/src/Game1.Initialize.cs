/*
 * Prepares the game once at startup: it reads the current display mode, picks a layout and loads
 * every texture for it, sizes the back buffer and fixes the update rate. It then registers a save
 * device whose selection triggers read_config, and places the title, menu and intro elements from
 * the chosen offsets. It finishes by resetting the grabber, lightning and big purple block state
 * and starting fadein. The order matters because the placement code reads sprite widths and
 * heights, so the textures must already be loaded. The back buffer size also comes from fields
 * that the display branch fills in.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO.IsolatedStorage;
using EasyStorage;
using System.Xml.Serialization;
 

namespace Blockhead {
    public partial class Game1 : Microsoft.Xna.Framework.Game {
        protected override void Initialize ()
        {
            // The base call runs first. Everything after it assumes the framework has already set
            // up the Content manager and the graphics device that the loads and ApplyChanges below
            // use.
            base.Initialize ();
            this.IsMouseVisible = true;

            //
            // Do an initial screen size read here
            //
            
            displayMode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            
            // The whole layout and texture set is chosen only in this branch, which matches a
            // display height of exactly 1080. On any other height, every field assigned inside
            // keeps whatever value it already had when the code below reads it.
            if (displayMode.Height == 1080) {
                // This player has a 1080-line screen
                hdmode = 2;
                
                // width and height indicate the size it wants the screen to be
                screen_width = 1120;
                screen_height = 1120;
                
                
                // stretch width and height are the back buffer size
                screen_stretch_width = 1850;
                screen_stretch_height = 1120;
                // With these values the square playfield spans x from 360 to 1480 inside the
                // 1850-wide buffer. The -10 shifts it up so it spans y from -10 to 1110 in the
                // 1120-high buffer.
                screen_x_offset = 360;
                screen_y_offset = -10;
                gravity = 8;
                
                // With 80-pixel tiles, the 1120-pixel playfield is 1120 / 80 = 14 tiles across and
                // 14 down.
                tilesize_x = 80;
                tilesize_y = 80;
            
                // Every asset in this branch comes from the images/1120 folder. Each load must
                // succeed here, because a missing asset throws from Content.Load and stops
                // Initialize before the back buffer and save device are set up.
                title_sprite = Content.Load<Texture2D> ("images/1120/title_trans");
                title_yellow = Content.Load<Texture2D> ("images/1120/title_yellow");
                title_green = Content.Load<Texture2D> ("images/1120/title_green");
                title_blue = Content.Load<Texture2D> ("images/1120/title_blue");
                title_red = Content.Load<Texture2D> ("images/1120/title_red");
                title_orange = Content.Load<Texture2D> ("images/1120/title_orange");
                menu_new_sprite = Content.Load<Texture2D> ("images/1120/menu_newgame");
                menu_instruct_sprite = Content.Load<Texture2D> ("images/1120/menu_instruct");
                menu_exit_sprite = Content.Load<Texture2D> ("images/1120/menu_exit");
                menu_resume_sprite = Content.Load<Texture2D> ("images/1120/menu_resume");
                ng_sprite = Content.Load<Texture2D> ("images/1120/ng");
                menu_credits_sprite = Content.Load<Texture2D> ("images/1120/credits_sprite2");
                bg1 = Content.Load<Texture2D> ("images/1120/bg1c");
                bg2 = Content.Load<Texture2D> ("images/1120/bg2");
                bg3 = Content.Load<Texture2D> ("images/1120/bg3");
                bg4 = Content.Load<Texture2D> ("images/1120/bg4");
                bg5 = Content.Load<Texture2D> ("images/1120/bg5");
                bg6 = Content.Load<Texture2D> ("images/1120/bg6");
                instructions1 = Content.Load<Texture2D> ("images/1120/instructions1");
                instructions2 = Content.Load<Texture2D> ("images/1120/instructions2");
                instructions_blur = Content.Load<Texture2D> ("images/1120/instructions_blur");
                credits_screen = Content.Load<Texture2D> ("images/1120/credits7");
            
                chart_sprite = Content.Load<Texture2D> ("images/1120/Chart1");
                chart_stuff_sprite = Content.Load <Texture2D> ("images/1120/Chart2");
                wall_sprite = Content.Load<Texture2D> ("images/1120/Walls");
                conveyor_sprite = Content.Load<Texture2D> ("images/1120/Conveyor");
                grabber_sprite = Content.Load<Texture2D> ("images/1120/Grabber");
                lightning_sprite = Content.Load<Texture2D> ("images/1120/Lightning");
                frame_sprite = Content.Load<Texture2D> ("images/1120/Frame3");
                block_sprite = Content.Load<Texture2D> ("images/1120/Blocks");
            big_purple_sprite = Content.Load<Texture2D> ("images/1120/bigpurple");
                rainbow_sprite = Content.Load<Texture2D> ("images/1120/Rainbow");
                box_sprite = Content.Load<Texture2D> ("images/1120/Box3");
                box_newgame_sprite = Content.Load<Texture2D> ("images/1120/box_newgame");
                box_difficulty_sprite = Content.Load<Texture2D> ("images/1120/box_difficulty");
                box_menu_sprite = Content.Load<Texture2D> ("images/1120/box_menu");
                box_sound_sprite = Content.Load<Texture2D> ("images/1120/box_sound");
                box_on_sprite = Content.Load<Texture2D> ("images/1120/box_on");
                box_off_sprite = Content.Load<Texture2D> ("images/1120/box_off");
                box_music_sprite = Content.Load<Texture2D> ("images/1120/box_music");
                box_on2_sprite = Content.Load<Texture2D> ("images/1120/box_on2");
                box_off2_sprite = Content.Load<Texture2D> ("images/1120/box_off2");
                box_1_sprite = Content.Load<Texture2D> ("images/1120/box_1");
                box_2_sprite = Content.Load<Texture2D> ("images/1120/box_2");
                box_3_sprite = Content.Load<Texture2D> ("images/1120/box_3");
                box_4_sprite = Content.Load<Texture2D> ("images/1120/box_4");
                box_5_sprite = Content.Load<Texture2D> ("images/1120/box_5");
                box_6_sprite = Content.Load<Texture2D> ("images/1120/box_6");
                box_7_sprite = Content.Load<Texture2D> ("images/1120/box_7");
                box_8_sprite = Content.Load<Texture2D> ("images/1120/box_8");
                box_9_sprite = Content.Load<Texture2D> ("images/1120/box_9");
                box_10_sprite = Content.Load<Texture2D> ("images/1120/box_10");
                box_height_sprite = Content.Load<Texture2D> ("images/1120/box_height");
                box_exit_sprite = Content.Load<Texture2D> ("images/1120/box_exit");
                box_timer_sprite = Content.Load<Texture2D> ("images/1120/box_timer");
                // The timer and counter digits are loaded as ten separate textures, 0 to 9, for
                // each display. The number drawn then depends on the fields in this group.
                timer_0_sprite = Content.Load<Texture2D> ("images/1120/timer_0");
                timer_1_sprite = Content.Load<Texture2D> ("images/1120/timer_1");
                timer_2_sprite = Content.Load<Texture2D> ("images/1120/timer_2");
                timer_3_sprite = Content.Load<Texture2D> ("images/1120/timer_3");
                timer_4_sprite = Content.Load<Texture2D> ("images/1120/timer_4");
                timer_5_sprite = Content.Load<Texture2D> ("images/1120/timer_5");
                timer_6_sprite = Content.Load<Texture2D> ("images/1120/timer_6");
                timer_7_sprite = Content.Load<Texture2D> ("images/1120/timer_7");
                timer_8_sprite = Content.Load<Texture2D> ("images/1120/timer_8");
                timer_9_sprite = Content.Load<Texture2D> ("images/1120/timer_9");
                counter_0_sprite = Content.Load<Texture2D> ("images/1120/counter_0");
                counter_1_sprite = Content.Load<Texture2D> ("images/1120/counter_1");
                counter_2_sprite = Content.Load<Texture2D> ("images/1120/counter_2");
                counter_3_sprite = Content.Load<Texture2D> ("images/1120/counter_3");
                counter_4_sprite = Content.Load<Texture2D> ("images/1120/counter_4");
                counter_5_sprite = Content.Load<Texture2D> ("images/1120/counter_5");
                counter_6_sprite = Content.Load<Texture2D> ("images/1120/counter_6");
                counter_7_sprite = Content.Load<Texture2D> ("images/1120/counter_7");
                counter_8_sprite = Content.Load<Texture2D> ("images/1120/counter_8");
                counter_9_sprite = Content.Load<Texture2D> ("images/1120/counter_9");
                counter_label = Content.Load<Texture2D> ("images/1120/blocksleft3");
                blockhead_logo_sprite = Content.Load<Texture2D> ("images/1120/blockhead3");
                youwin_sprite = Content.Load<Texture2D> ("images/1120/youwin");
                youlose_sprite = Content.Load<Texture2D> ("images/1120/youlose");
            
                particle_red = Content.Load<Texture2D> ("images/1120/particle_red");
                particle_orange = Content.Load<Texture2D> ("images/1120/particle_orange");
                particle_yellow = Content.Load<Texture2D> ("images/1120/particle_yellow");
                particle_green = Content.Load<Texture2D> ("images/1120/particle_green");
                particle_blue = Content.Load<Texture2D> ("images/1120/particle_blue");
                particle_purple = Content.Load<Texture2D> ("images/1120/particle_purple");
                particle_white = Content.Load<Texture2D> ("images/1120/particle_white");
                particle_grey = Content.Load<Texture2D> ("images/1120/particle_grey");
                particle_black = Content.Load<Texture2D> ("images/1120/particle_black");
                particle_smoke_sprite = Content.Load<Texture2D> ("images/1120/particle_smoke");
            
                solid_black = Content.Load<Texture2D> ("images/1120/solid_black");
                solid_white = Content.Load<Texture2D> ("images/1120/solid_white");
                solid_red = Content.Load<Texture2D> ("images/1120/solid_red");
                solid_orange = Content.Load<Texture2D> ("images/1120/solid_orange");
                solid_yellow = Content.Load<Texture2D> ("images/1120/solid_yellow");
                solid_green = Content.Load<Texture2D> ("images/1120/solid_green");
                solid_blue = Content.Load<Texture2D> ("images/1120/solid_blue");
                solid_purple = Content.Load<Texture2D> ("images/1120/solid_purple");
            
                // This is the same asset name as solid_white. The XNA ContentManager returns its
                // cached object for a repeated name, so both fields refer to one Texture2D.
                color_flash_sprite = Content.Load<Texture2D> ("images/1120/solid_white");
                splash_sprite = Content.Load<Texture2D> ("images/1120/splash2");
                intro_lightning1_sprite = Content.Load<Texture2D> ("images/1120/lightning1a");
                intro_lightning2_sprite = Content.Load<Texture2D> ("images/1120/lightning2");
                intro_lightning3_sprite = Content.Load<Texture2D> ("images/1120/lightning3");
                credits_hypno = Content.Load<Texture2D> ("images/1120/hypno3");
                options_menu_sprite = Content.Load<Texture2D> ("images/1120/options_menu");
                options_difficulty_1_sprite = Content.Load<Texture2D> ("images/1120/options_difficulty_1");
                options_difficulty_2_sprite = Content.Load<Texture2D> ("images/1120/options_difficulty_2");
                options_difficulty_3_sprite = Content.Load<Texture2D> ("images/1120/options_difficulty_3");
                options_difficulty_4_sprite = Content.Load<Texture2D> ("images/1120/options_difficulty_4");
                options_difficulty_5_sprite = Content.Load<Texture2D> ("images/1120/options_difficulty_5");
                options_difficulty_6_sprite = Content.Load<Texture2D> ("images/1120/options_difficulty_6");
                options_difficulty_7_sprite = Content.Load<Texture2D> ("images/1120/options_difficulty_7");
                options_difficulty_8_sprite = Content.Load<Texture2D> ("images/1120/options_difficulty_8");
                options_difficulty_9_sprite = Content.Load<Texture2D> ("images/1120/options_difficulty_9");
                options_difficulty_10_sprite = Content.Load<Texture2D> ("images/1120/options_difficulty_10");
                options_height_1_sprite = Content.Load<Texture2D> ("images/1120/options_height_1");
                options_height_2_sprite = Content.Load<Texture2D> ("images/1120/options_height_2");
                options_height_3_sprite = Content.Load<Texture2D> ("images/1120/options_height_3");
                options_height_4_sprite = Content.Load<Texture2D> ("images/1120/options_height_4");
                options_height_5_sprite = Content.Load<Texture2D> ("images/1120/options_height_5");
                options_height_6_sprite = Content.Load<Texture2D> ("images/1120/options_height_6");
                options_height_7_sprite = Content.Load<Texture2D> ("images/1120/options_height_7");
                options_sound_on_sprite = Content.Load<Texture2D> ("images/1120/options_sound_on");
                options_sound_off_sprite = Content.Load<Texture2D> ("images/1120/options_sound_off");
                options_music_on_sprite = Content.Load<Texture2D> ("images/1120/options_music_on");
                options_music_off_sprite = Content.Load<Texture2D> ("images/1120/options_music_off");
                options_timer_on_sprite = Content.Load<Texture2D> ("images/1120/options_timer_on");
                options_timer_off_sprite = Content.Load<Texture2D> ("images/1120/options_timer_off");
                border_sprite = Content.Load<Texture2D> ("images/1120/border3");
                options_prompt_sprite = Content.Load<Texture2D> ("images/1120/options_prompt");
                trial_sprite = Content.Load<Texture2D> ("images/1120/trial");

                // The title background starts as the green variant. title_bg_sprite is only a
                // reference to one of the five title colour textures loaded above.
                title_bg_sprite = title_green;
            }

            // The preferred sizes do nothing until ApplyChanges is called, because the graphics
            // device already exists at this point. That is why the call comes right after them.
            graphics.PreferredBackBufferWidth = screen_stretch_width;
            graphics.PreferredBackBufferHeight = screen_stretch_height;
            graphics.ApplyChanges ();
            IsFixedTimeStep = true;
            
            // A 33.3 ms target with a fixed time step gives about 30 updates per second. Timing
            // that counts frames, such as lightning.delay and pulse_frames, is tied to this rate.
            game_speed = TimeSpan.FromMilliseconds (33.3);
            TargetElapsedTime = game_speed;

            // The save device prompt below goes through gamer services, so this component must be
            // in place before the prompt. The constructor has added it already.
            if (!Components.OfType<GamerServicesComponent> ().Any ())
            {
                // The OfType check keeps a second GamerServicesComponent from being added if one
                // is already in Components.
                Components.Add (new GamerServicesComponent(this));
            }
            
            // Initialize a shared save device. SharedSaveDevice is in
            // the EasyStorage namespace or you can use SharedSaveDevice
            // to access device specific methods
            SharedSaveDevice saveDevice = new SharedSaveDevice();
 
            // Add the save device as a component
            Components.Add(saveDevice);
 
            // Attach the events so we can read the config once a
            // device has been selected
            saveDevice.DeviceSelected += (s, e) =>
            {
                // The config is read only after a device has been chosen, never directly from
                // Initialize. Settings loaded by read_config therefore arrive after the defaults
                // set further down in this method.
                read_config();
            };

            // Cancelling the selector and losing the device both answer Force, so the game does
            // not continue silently without a save device.
            saveDevice.DeviceSelectorCanceled += (s, e) => e.Response = SaveDeviceEventResponse.Force;

            saveDevice.DeviceDisconnected += (s, e) => e.Response = SaveDeviceEventResponse.Force;

            // Prompt the user to select a device
            saveDevice.PromptForDevice();
            // The local is stored in the field only after its events are attached and the prompt
            // is requested. Other code then reaches the same component instance that is in
            // Components.
            this.saveDevice = saveDevice;
            
            // Initialize particle stuff
            for (int i = 0; i < Max_Effects; i++) {
                // Every slot from 0 to Max_Effects - 1 gets its own ParticleEffect, so no entry in
                // particle_effect is null when the effects are used later.
                particle_effect [i] = new ParticleEffect ();
            }
            
            sound_blockhead = false;
            // With hdmode 2 the border is 200 pixels. The title box below becomes x 360 - 200 =
            // 160, y -10 - 200 = -210, and 1120 + 400 = 1520 pixels square.
            title_border = 100 * hdmode;
            
            // This centres the title texture inside the playfield: the offset plus half of the
            // space left over after the title's own width.
            title_screen.v.X = screen_x_offset + ((screen_width - title_sprite.Width) / 2);
            title_screen.v.Y = screen_y_offset;
            title_bg.v = title_screen.v;
            
            title_box.X = screen_x_offset - title_border;
            title_box.Y = screen_y_offset - title_border;
            title_box.Width = screen_width + (title_border * 2);
            title_box.Height = screen_height + (title_border * 2);
            
            blockhead_bounce.bouncepop_init ();
            blockhead_logo.v.X = screen_x_offset + (screen_width / 2);
            // The logo sits 60 * hdmode pixels below the top. Its X is the playfield
            // centre, 360 + 560 = 920.
            blockhead_logo.v.Y = screen_y_offset + (60 * hdmode);
            
            // Each menu item is centred on the playfield at 920 minus half its own width. With
            // hdmode 2, the rows sit at y = -10 + 540 = 530 for resume, 590 for new game, 740 for
            // instructions and 890 for exit.
            menu_resume.v.X = screen_x_offset + ((screen_width / 2) - (menu_resume_sprite.Width / 2));
            menu_resume.v.Y = screen_y_offset + 270*hdmode;
            
            menu_new.v.X = screen_x_offset + ((screen_width / 2) - (menu_new_sprite.Width / 2));
            menu_new.v.Y = screen_y_offset + 300*hdmode;
        
            menu_instruct.v.X = screen_x_offset + ((screen_width / 2) - (menu_instruct_sprite.Width / 2));
            menu_instruct.v.Y = screen_y_offset + 375*hdmode;
            
            menu_exit.v.X = screen_x_offset + ((screen_width / 2) - (menu_exit_sprite.Width / 2));
            menu_exit.v.Y = screen_y_offset + 450*hdmode;
            
            ng.v.X = screen_x_offset;
            // The ng element is flush with the playfield's left edge, and the credits element
            // below is flush with its right edge. Both bottoms sit 25*hdmode = 50 pixels above the
            // bottom edge, so their y is 1060 minus the sprite height.
            ng.v.Y = screen_y_offset + screen_height - ng_sprite.Height - (25*hdmode);
            
            menu_credits.v.X = screen_x_offset + screen_width - menu_credits_sprite.Width;
            menu_credits.v.Y = screen_y_offset + screen_height - menu_credits_sprite.Height - (25*hdmode);
            
            // title_screen_bg is called only after the title positions above are set, in case it
            // reads them.
            title_screen_bg ();
            
            grabber.wantmove = NONE;
            grabber.dir = NONE;
            // The game state starts at STORAGE rather than a menu, and Game_Active is false, while
            // the save device prompt requested above is still pending.
            GameState = STORAGE;
            transition = 0;
            Game_Active = false;
            
            lightning.frame = 0;
            lightning.last_frame = 0;
            lightning.count = 0;
            // The lightning animation starts at frame 0 with its counter cleared. delay is 3, in
            // units of the roughly 33 ms updates set above.
            lightning.delay = 3;
            // This is integer division when both operands are integers, so 256 is split evenly
            // across the pulse frames and any remainder is dropped.
            pulse_speed = 256 / pulse_frames;
            
            // The big purple block is placed at 360 + 470 = 830 and -10 + 336 = 326. Its grid,
            // status and check fields are all cleared so it starts with no direction and no goal.
            big_purple.v.X = screen_x_offset + (235*hdmode);
            big_purple.v.Y = screen_y_offset + (168*hdmode);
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
            
            // The splash sits at the playfield centre, (920, 550), which the intro presumably
            // treats as the middle of the splash image.
            splash.v.X = screen_x_offset + screen_width/2;
            splash.v.Y = screen_y_offset + screen_height/2;
            // A starting ratio of 1 makes the intro size equal to the splash texture's own width
            // and height. intro_speed sets how fast that size changes from there.
            intro_starting_ratio = 1;
            intro_speed = 0.001;
            
            intro_width = splash_sprite.Width * intro_starting_ratio;
            intro_height = splash_sprite.Height * intro_starting_ratio;
            intro_lightning.v.Y = 0;
            
            did_zap = false;
            
            // fadein comes last, after every position and state field is set, so the fade starts
            // from a fully initialised screen.
            fadein ();
        }
    }
}
